using LansaLix;
using UnityEngine;

/// <summary>
/// What the platform shows the player's friends about where the player is in the game.
/// </summary>
public sealed class RichPresenceManager : MonoBehaviour, IProvider
{
	public string CurrentState { get; private set; } = string.Empty;

	public void SetMainMenuState()
	{
		CurrentState = "MainMenu";
		LansaLix.Logging.Log.Info(LansaLix.Logging.LogGroups.Engine, "RichPresenceManager: main menu");
	}

	private void Start()
	{
		DepInjector.AddProvider(this);
	}

	private void OnDestroy()
	{
		DepInjector.Remove<RichPresenceManager>(this);
	}
}
