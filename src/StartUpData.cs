/*
 * Read-only view of serialized start-up data: whether multiplayer is allowed, and the reason given
 * when it is not.
 */
using System;

[Serializable]
public sealed class StartUpData
{
	[UnityEngine.SerializeField]
	bool isMultiplayerAllowed;

	[UnityEngine.SerializeField]
	string multiplayerDeniedReason;

	public bool IsMultiplayerAllowed => isMultiplayerAllowed;
	public string MultiplayerDeniedReason => multiplayerDeniedReason;
}
