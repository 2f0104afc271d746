/*
 * Per-battle and per-turn counters for card and resource stats, read back through GetStatValue and
 * GetNumCardsPlayedThisTurnOfType. On Start the component registers itself with DepInjector as a
 * provider, and it unregisters on destroy; as a client it picks up the SaveManager when one
 * appears and drops it when that provider goes away. IncrementStat feeds both dictionaries.
 * UpdateStatsForFirstTurn clears the battle totals and then the turn data. UpdateStatsForNextTurn
 * clears only the turn data, and ResetAllStats also clears recorded played costs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LansaLix;
using LansaLix.Logging;
using UnityEngine;

/// <summary>
/// Counts what the player did with cards and resources, per turn and per battle, for the effects,
/// traits and room modifiers that scale with them.
/// </summary>
public sealed class CardStatistics : MonoBehaviour, IProvider, IClient
{
	/// <summary>
	/// Gold is never counted here: GetStatValue reads it from the SaveManager, and every other
	/// member is a key into statsThisBattle.
	/// </summary>
	public enum TrackedValueType
	{
		TimesDrawn,
		TimesPlayed,
		TimesExhausted,
		TimesDiscarded,
		AnyStatusEffectStacksAdded,
		AnyStatusEffectStacksRemoved,
		DragonsHoardAmount,
		MoonPhase,
		Gold
	}

	/// <summary>
	/// Serializable so that the value to read can be stored in authored data and passed to
	/// GetStatValue.
	/// </summary>
	[Serializable]
	public class StatValueData
	{
		public TrackedValueType trackedValue;
	}

	/// <summary>
	/// Null until a SaveManager provider is mapped; while null, the preview check is skipped and
	/// Gold reads as 0.
	/// </summary>
	private SaveManager saveManager;

	/// <summary>
	/// A key exists only after its first increment, and readers treat a missing key as 0.
	/// </summary>
	private readonly Dictionary<TrackedValueType, int> statsThisBattle = new Dictionary<TrackedValueType, int>();
	private readonly Dictionary<CardType, int> cardsPlayedThisTurnByType = new Dictionary<CardType, int>();
	/// <summary>
	/// Holds one cost per card: UpdateCardPlayedCost overwrites it, ClearCardPlayedCost removes it
	/// and ResetAllStats empties it.
	/// </summary>
	private readonly Dictionary<CardState, int> cardPlayedCosts = new Dictionary<CardState, int>();
	private int attackDamageDealt;

	private void Start()
	{
		DepInjector.AddProvider(this);
	}

	private void OnDestroy()
	{
		DepInjector.Remove<CardStatistics>(this);
	}

	public void NewProviderAvailable(IProvider newProvider)
	{
		DepInjector.MapProvider(newProvider, ref saveManager);
	}

	public void NewProviderFullyInstalled(IProvider newProvider)
	{
	}

	public void ProviderRemoved(IProvider removeProvider)
	{
		DepInjector.UnmapProvider(removeProvider, ref saveManager);
	}

	/// <summary>
	/// Example: a card played twice adds 2 to TimesPlayed and 2 to its card type's count; with a
	/// null card only the battle total grows.
	/// </summary>
	public void IncrementStat(CardState cardState, TrackedValueType trackedValue, int amount = 1)
	{
		// In preview mode nothing is counted, so showing a preview leaves the totals unchanged.
		if (saveManager != null && saveManager.PreviewMode)
		{
			return;
		}

		Add(statsThisBattle, trackedValue, amount);
		if (trackedValue == TrackedValueType.TimesPlayed && cardState != null)
		{
			Add(cardsPlayedThisTurnByType, cardState.GetCardType(), amount);
		}
	}

	public int GetNumCardsPlayedThisTurnOfType(CardType cardType)
	{
		return cardsPlayedThisTurnByType.TryGetValue(cardType, out int count) ? count : 0;
	}

	/// <summary>
	/// Gold is read from the run; counted values give the total for this battle.
	/// </summary>
	public int GetStatValue(StatValueData statValueData)
	{
		switch (statValueData.trackedValue)
		{
			case TrackedValueType.Gold:
				return saveManager != null ? saveManager.GetGold() : 0;
			default:
				return statsThisBattle.TryGetValue(statValueData.trackedValue, out int value) ? value : 0;
		}
	}

	/// <summary>
	/// A card whose traits follow a player resource brings them up to date; the moon phase reaches
	/// only the moon-phase traits. The card's text follows.
	/// </summary>
	public IEnumerator OnPlayerResourceChanged(CardState cardState, CharacterState character, TrackedValueType trackedValue)
	{
		if (cardState == null)
		{
			yield break;
		}

		ICoreGameManagers coreGameManagers = AllGameManagers.Instance != null ? AllGameManagers.Instance.GetCoreManagers() : null;
		// Loops over a snapshot, so a change to the card's trait list while a yielded update runs
		// cannot break this enumeration.
		foreach (CardTraitState trait in new List<CardTraitState>(cardState.GetTraitStates()))
		{
			if (trackedValue != TrackedValueType.MoonPhase || trait is IMoonPhaseCardTrait)
			{
				yield return trait.OnTraitUpdatedForPlayerResource(cardState, character, coreGameManagers);
			}
		}
		// Runs once, after every matching trait has finished updating, so the text shows the final
		// values.
		cardState.UpdateCardBodyText(saveManager);
	}

	public void UpdateCardPlayedCost(CardState cardState, int cost)
	{
		cardPlayedCosts[cardState] = cost;
	}

	public void ClearCardPlayedCost(CardState cardState)
	{
		cardPlayedCosts.Remove(cardState);
	}

	public void SetAttackDamageDealt(int damage)
	{
		attackDamageDealt = damage;
	}

	public void UpdateStatsForFirstTurn()
	{
		statsThisBattle.Clear();
		UpdateStatsForNextTurn();
	}

	public void UpdateStatsForNextTurn()
	{
		cardsPlayedThisTurnByType.Clear();
		attackDamageDealt = 0;
	}

	public void ResetAllStats()
	{
		Log.Info(LogGroups.Gameplay, "CardStatistics: all stats reset");
		statsThisBattle.Clear();
		cardPlayedCosts.Clear();
		UpdateStatsForNextTurn();
	}

	/// <summary>
	/// TryGetValue leaves value at 0 for a missing key. Example: the first add of 1 stores 1, and a
	/// later add of 3 stores 4.
	/// </summary>
	private static void Add<T>(Dictionary<T, int> stats, T key, int amount)
	{
		stats.TryGetValue(key, out int value);
		stats[key] = value + amount;
	}
}
