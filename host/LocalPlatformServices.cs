using System;
using LansaLix;
using LansaLix.Networking;
using LansaLix.Platform;

/// <summary>
/// Stand-in for the platform the game ships on (its sign-in, store and presence services), which is
/// not rebuilt: the player is the local one, named by the settings GAME_PLAYER_ID and
/// GAME_PLAYER_NAME; no DLC is installed (nothing is bought); there is no sign-in dialog and no
/// session ticket.
/// </summary>
public sealed class LocalPlatformServices : IPlatformServices
{
	private readonly string playerId = Environment.GetEnvironmentVariable("GAME_PLAYER_ID") ?? "local-player";
	private readonly string playerName = Environment.GetEnvironmentVariable("GAME_PLAYER_NAME") ?? "Player";

	public event Action PlayerIDChanged;

	public event Action PlayerIDInitialized;

	public PlatformSaveDir SaveDir { get; } = new PlatformSaveDir();

	public IMultiplayerActivity MultiplayerActivity { get; } = new MultiplayerActivityStub();

	public bool PlatformHasEverTriedToInitialize()
	{
		return true;
	}

	public bool HasPlayerID()
	{
		return true;
	}

	public bool IsPlayerIDNeededForPlay()
	{
		return false;
	}

	public string GetPlayerUniquePlatformID()
	{
		return playerId;
	}

	public string GetPlayerDisplayName()
	{
		return playerName;
	}

	public void ShowAcquirePlayerIdDialog(ScreenManager screenManager, Action onDone)
	{
		onDone?.Invoke();
	}

	public bool SupportsFeature(PlatformFeature feature)
	{
		return false;
	}

	public bool IsDlcInstalled(DLC dlc)
	{
		return false;
	}

	public string GetDlcRuntimePath(DLC dlc)
	{
		return null;
	}

	public string GetAuthorizationPlatformName()
	{
		return "local";
	}

	public void GetAuthSessionTicket(Action<string> onSuccess, Action<string> onFailure)
	{
		onFailure?.Invoke("This platform gives no session tickets.");
	}

	public bool ShouldSendAnalytics()
	{
		return true;
	}
}
