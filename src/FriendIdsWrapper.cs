/*
 * Wraps an array of friend ids for Unity serialization; a null array becomes empty.
 */
using System;
using UnityEngine;

[Serializable]
public sealed class FriendIdsWrapper
{
	[SerializeField]
	private string[] friendIds;

	public string[] FriendIds => friendIds;

	public FriendIdsWrapper(string[] ids = null)
	{
		friendIds = ids ?? new string[0];
	}
}
