/*
 * Collects achievement receivers as providers register with the dependency injector, and fires an
 * achievement to every receiver known at that moment when a game event meets its condition. Each
 * achievement fires at most once per manager instance. The manager registers itself in Start and
 * removes itself in OnDestroy. Receivers that appear or go away later are tracked through the
 * provider callbacks.
 */
using System.Collections.Generic;
using LansaLix;
using LansaLix.Logging;
using UnityEngine;

/// <summary>
/// Watches for what earns an achievement and hands each one earned to the platform's receivers.
/// </summary>
public sealed class AchievementManager : MonoBehaviour, IProvider, IClient
{
	public enum AchievementPlatformKey
	{
		MoveAnEnemy
	}

	private readonly List<IAchievementReceiver> receivers = new List<IAchievementReceiver>();
	/// <summary>
	/// Keys fired so far. Add returns false for a repeat, which is how Fire makes each achievement
	/// go out at most once.
	/// </summary>
	private readonly HashSet<AchievementPlatformKey> fired = new HashSet<AchievementPlatformKey>();

	private void Start()
	{
		DepInjector.AddProvider(this);
	}

	private void OnDestroy()
	{
		DepInjector.Remove<AchievementManager>(this);
	}

	public void NewProviderAvailable(IProvider newProvider)
	{
		// The Contains check keeps a receiver from being added twice if the injector announces it
		// again.
		if (newProvider is IAchievementReceiver receiver && !receivers.Contains(receiver))
		{
			receivers.Add(receiver);
		}
	}

	public void NewProviderFullyInstalled(IProvider newProvider)
	{
	}

	public void ProviderRemoved(IProvider removeProvider)
	{
		if (removeProvider is IAchievementReceiver receiver)
		{
			receivers.Remove(receiver);
		}
	}

	/// <summary>
	/// An enemy moved to another floor outside of a preview.
	/// </summary>
	public void CharacterBumped(CharacterState character)
	{
		// Only Heroes-team characters count, and preview characters are skipped, so a move planned
		// on a preview board earns nothing.
		if (character != null && character.GetTeamType() == Team.Type.Heroes && !character.PreviewMode)
		{
			Fire(AchievementPlatformKey.MoveAnEnemy);
		}
	}

	private void Fire(AchievementPlatformKey key)
	{
		if (!fired.Add(key))
		{
			return;
		}

		Log.Info(LogGroups.Gameplay, $"AchievementManager: {key} earned");
		foreach (IAchievementReceiver receiver in receivers)
		{
			receiver.FireAchievement(key);
		}
	}
}
