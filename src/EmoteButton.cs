/*
 * Holds an inspector-set emote and input control for a selectable button, exposed as read-only
 * properties.
 */
using LansaLix;
using UnityEngine;

[RequireComponent(typeof(GameUISelectableButton))]
public sealed class EmoteButton : MonoBehaviour, IGameUISubComponent
{
	[SerializeField] Emote associatedEmote;
	public Emote AssociatedEmote => this.associatedEmote;

	[SerializeField] InputManager.Controls input;
	public InputManager.Controls Input => this.input;

	public void CloseEmoteOptions()
	{
	}
}
