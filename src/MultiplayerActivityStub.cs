/*
 * Implements IMultiplayerActivity with every member empty. No activity, intent or run type is
 * stored, and the query methods never invoke their onComplete callbacks, so a caller that waits on
 * one of those callbacks never receives a result from this class.
 */
using LansaLix.Networking;
using System;
using System.Collections.Generic;

public class MultiplayerActivityStub : IMultiplayerActivity
{
	public void SetActivity(MultiplayerActivityData activityData) { }
	public void DeleteActivity() { }
	public void SetGameIntent(RunType runType, string sharecode) { }
	public void SetActiveRunType(RunType runType) { }
	public void ClearActiveRunType() { }
	public void ReportRecentPlayersSeen(List<string> recentPlayerPlatformIDs) { }
	public void GetOnlineFriends(List<string> platformIDs, Action<bool, string[]> onComplete) { }
	public void GetGamerpicUris(string[] platformIds, Action<bool, Dictionary<string, string>> onComplete) { }
	public void GetUserDisplayNames(string[] platformIds, Action<NetworkErrorInformation?, Dictionary<string, string>> onComplete) { }
	public void GetInvalidNames(Dictionary<string, string> namesToValidate, Action<NetworkErrorInformation?, string[]> onComplete) { }
}
