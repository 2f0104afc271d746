/*
 * Declares the calls a platform's presence service answers: setting and clearing the player's
 * activity, reporting players met, and looking up friends, pictures and names, the lookups
 * answering through onComplete callbacks rather than return values.
 */
using System;
using System.Collections.Generic;

namespace LansaLix.Networking
{
	/// <summary>
	/// The platform's multiplayer presence: what the player is doing, friends, names and pictures.
	/// </summary>
	public interface IMultiplayerActivity
	{
		void SetActivity(MultiplayerActivityData activityData);

		void DeleteActivity();

		void SetGameIntent(RunType runType, string sharecode);

		void SetActiveRunType(RunType runType);

		void ClearActiveRunType();

		void ReportRecentPlayersSeen(List<string> recentPlayerPlatformIDs);

		void GetOnlineFriends(List<string> platformIDs, Action<bool, string[]> onComplete);

		void GetGamerpicUris(string[] platformIds, Action<bool, Dictionary<string, string>> onComplete);

		/// <summary>
		/// The error argument here is nullable, where the friend lookup reports a plain bool.
		/// </summary>
		void GetUserDisplayNames(string[] platformIds, Action<NetworkErrorInformation?, Dictionary<string, string>> onComplete);

		void GetInvalidNames(Dictionary<string, string> namesToValidate, Action<NetworkErrorInformation?, string[]> onComplete);
	}
}
