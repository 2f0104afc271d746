using LansaLix;
using UnityEngine;

/// <summary>
/// A place a speaker stands at in a dialogue (left, centre, right): the portrait goes under its
/// character root, and the speaker's name label moves to its label anchor.
/// </summary>
public class CharacterDialogueCharacter : MonoBehaviour
{
	[SerializeField]
	private DialogueSide dialogueSide;

	[SerializeField]
	private Transform characterRoot;

	[SerializeField]
	private Transform speakerLabelAnchor;

	public DialogueSide GetDialogueSide()
	{
		return dialogueSide;
	}

	public RectTransform GetRectTransform()
	{
		return (RectTransform)transform;
	}

	public void SetCharacterRectTransform(RectTransform characterRect)
	{
		characterRect.SetParent(characterRoot, false);
		characterRect.localPosition = Vector3.zero;
	}

	public void SetSpeakerLabelPosition(RectTransform speakerLabel)
	{
		speakerLabel.position = speakerLabelAnchor.position;
	}
}
