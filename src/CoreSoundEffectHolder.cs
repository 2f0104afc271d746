using UnityEngine;

/// <summary>
/// Gives a card art prefab or a unit prefab its sounds.
/// </summary>
public sealed class CoreSoundEffectHolder : MonoBehaviour
{
	[SerializeField]
	private CoreSoundEffectData soundEffectData;

	public CoreSoundEffectData SoundEffectData => soundEffectData;
}
