using UnityEngine;

namespace LansaLix
{
	/// <summary>
	/// A UI component that the player can select and trigger; the input manager hands it to the screens
	/// with each input that lands on it.
	/// </summary>
	public interface IGameUIComponent
	{
		GameObject gameObject { get; }

		bool IsGameUIComponent(Component component);

		T GetUISubComponent<T>() where T : Component;

		SoundManager.ButtonAudioType GetButtonHighlightedAudioType();

		SoundManager.ButtonAudioType GetButtonSelectedAudioType();

		string GetButtonSelectedCustomTrigger();
	}
}
