using System;
using LansaLix.Networking;
using LansaLix.Platform;

namespace LansaLix
{
	/// <summary>
	/// What the platform the game runs on offers: the signed-in player, its features, DLC, authentication and
	/// multiplayer presence. It is also a provider, so managers receive it through DepInjector.
	/// </summary>
	public interface IPlatformServices : IProvider
	{
		event Action PlayerIDChanged;

		event Action PlayerIDInitialized;

		PlatformSaveDir SaveDir { get; }

		IMultiplayerActivity MultiplayerActivity { get; }

		bool PlatformHasEverTriedToInitialize();

		bool HasPlayerID();

		bool IsPlayerIDNeededForPlay();

		string GetPlayerUniquePlatformID();

		string GetPlayerDisplayName();

		/// <summary>
		/// Lets the player sign in (or switch user) where the platform allows it; onDone runs when the dialog closes.
		/// </summary>
		void ShowAcquirePlayerIdDialog(ScreenManager screenManager, Action onDone);

		bool SupportsFeature(PlatformFeature feature);

		bool IsDlcInstalled(DLC dlc);

		string GetDlcRuntimePath(DLC dlc);

		string GetAuthorizationPlatformName();

		/// <summary>
		/// Asks the platform for a session ticket; calls onSuccess with it encoded, or onFailure with the reason.
		/// </summary>
		void GetAuthSessionTicket(Action<string> onSuccess, Action<string> onFailure);

		bool ShouldSendAnalytics();
	}
}
