/*
 * Room modifier that adds an upgrade, built from its configured upgrade data, to cards in hand
 * that scale with magic power. It adds the upgrade while its room is selected or a character
 * enters a selected room. It strips the upgrades when the room is deselected, when a character
 * leaves the selected room or dies, or when a card is discarded. A private tracker maps each card
 * to the upgrade it received, so removals are exact. Drawn cards get the bonus, and updated cards
 * are cleared and reapplied. The upgrade's bonus damage is also reported as attack damage, and
 * bonus plus trait additives as magic power damage.
 */
using System;
using System.Collections.Generic;
using LansaLix;
using LansaLix.Logging;

public sealed class RoomStateMagicalPowerModifier : RoomStateModifierBase, IRoomStateRoomSelectedModifier, IRoomStateSpawnPointsChangedModifier, IRoomStateCardManagerModifier, IRoomStateDamageModifier
{
	/// <summary>
	/// Owns the card-to-upgrade map. Each upgrade it creates or reuses is recorded here, so it can
	/// later be removed from exactly that card.
	/// </summary>
	private class ModifiedCardTracker
	{
		private Dictionary<CardState, CardUpgradeState> _modifiedCardMagicPower = new Dictionary<CardState, CardUpgradeState>(20);

		/// <summary>
		/// Each tracker has its own GUID, which is stored as the upgrade's data id. The search
		/// below therefore only finds upgrades that this tracker made.
		/// </summary>
		private string trackerId = Guid.NewGuid().ToString();

		public void AddUpgradeToCard(CardState cardState, CardUpgradeData cardUpgradeData, CardManager cardManager, RelicManager relicManager)
		{
			if (cardUpgradeData == null)
			{
				return;
			}
			// A card that is already tracked skips the whole build, so repeated calls don't stack
			// bonuses. Damage and body text are refreshed either way.
			if (!HaveWeAddedMagicPowerToThisCardAlready(cardState) && cardState.CanScaleWithMagicPower())
			{
				CardUpgradeState cardUpgradeState = null;
				foreach (CardUpgradeState cardUpgrade in cardState.GetTemporaryCardStateModifiers().GetCardUpgrades())
				{
					if (cardUpgrade.GetCardUpgradeDataId() == trackerId)
					{
						cardUpgradeState = cardUpgrade;
						break;
					}
				}
				if (cardUpgradeState == null)
				{
					cardUpgradeState = new CardUpgradeState();
					cardUpgradeState.Setup(cardUpgradeData);
					cardUpgradeState.SetCardUpgradeDataId(trackerId);
					int magicPowerMultiplierFromTraits = cardState.GetMagicPowerMultiplierFromTraits();
					// The trait multiplier only touches a freshly built upgrade whose attack still
					// equals the data's bonus damage. For example, bonus 3 with multiplier 2 gives
					// attack 6, and the additional heal is doubled as well.
					if (magicPowerMultiplierFromTraits > 1 && cardUpgradeData.GetBonusDamage() == cardUpgradeState.GetAttackDamage())
					{
						cardUpgradeState.SetAttackDamage(cardUpgradeState.GetAttackDamage() * magicPowerMultiplierFromTraits);
						cardUpgradeState.SetAdditionalHeal(cardUpgradeState.GetAdditionalHeal() * magicPowerMultiplierFromTraits);
					}
					cardState.GetTemporaryCardStateModifiers().AddUpgrade(cardUpgradeState);
				}
				// Dictionary.Add throws on a duplicate key; the already-tracked check above keeps
				// each card to one entry.
				_modifiedCardMagicPower.Add(cardState, cardUpgradeState);
				// Order matters: the additive is applied first, then the relic multiplier, which
				// affects attack only. For example, attack 6, additive 1 and relic multiplier 2
				// give (6+1)*2 = 14, while heal gains only the 1.
				int magicPowerAdditiveFromTraits = cardState.GetMagicPowerAdditiveFromTraits(cardManager);
				if (magicPowerAdditiveFromTraits > 0)
				{
					cardUpgradeState.SetAttackDamage(cardUpgradeState.GetAttackDamage() + magicPowerAdditiveFromTraits);
					cardUpgradeState.SetAdditionalHeal(cardUpgradeState.GetAdditionalHeal() + magicPowerAdditiveFromTraits);
				}
				int relicMagicPowerMultiplier = relicManager.GetRelicMagicPowerMultiplier();
				int attackDamage = cardUpgradeState.GetAttackDamage();
				cardUpgradeState.SetAttackDamage(attackDamage * relicMagicPowerMultiplier);
			}
			cardState.UpdateDamageText();
			cardState.UpdateCardBodyText();
		}

		public void ClearTrackingAndResetAllMagicPower()
		{
			// Removes every tracked upgrade from its card and refreshes the card's text. The map
			// is then emptied so later adds start fresh.
			foreach (KeyValuePair<CardState, CardUpgradeState> entry in _modifiedCardMagicPower)
			{
				CardState cardState = entry.Key;
				cardState.GetTemporaryCardStateModifiers().RemoveUpgrade(entry.Value);
				cardState.UpdateDamageText();
				cardState.UpdateCardBodyText();
			}
			_modifiedCardMagicPower.Clear();
		}

		public void ClearMagicPower(CardState cardState)
		{
			// Cards that aren't tracked are ignored, so this can be called for any discarded or
			// updated card.
			if (_modifiedCardMagicPower.ContainsKey(cardState))
			{
				cardState.GetTemporaryCardStateModifiers().RemoveUpgrade(_modifiedCardMagicPower[cardState]);
				cardState.UpdateDamageText();
				cardState.UpdateCardBodyText();
				_modifiedCardMagicPower.Remove(cardState);
			}
		}

		public bool HaveWeAddedMagicPowerToThisCardAlready(CardState card)
		{
			return _modifiedCardMagicPower.ContainsKey(card);
		}

		public CardUpgradeState GetCardUpgradeState(CardState card)
		{
			if (_modifiedCardMagicPower.ContainsKey(card))
			{
				return _modifiedCardMagicPower[card];
			}
			return null;
		}
	}

	private ModifiedCardTracker _cardsWeHaveModified = new ModifiedCardTracker();

	public bool CanApplyInPreviewMode => false;

	public void RoomSelectionChanged(bool roomSelected, ICoreGameManagers coreGameManagers)
	{
		if (roomSelected)
		{
			AddMagicPowerModifierToCardsInHand(coreGameManagers.GetCardManager(), coreGameManagers.GetRelicManager());
		}
		else
		{
			_cardsWeHaveModified.ClearTrackingAndResetAllMagicPower();
		}
	}

	public void SpawnPointChanged(CharacterState characterState, SpawnPoint prevPoint, SpawnPoint newPoint, ICoreGameManagers coreGameManagers)
	{
		// A null point, or a point whose room owner is missing, counts as not being in a selected
		// room.
		bool wasInSelectedRoom = prevPoint != null && (GameObjectUtil.OrNull(prevPoint.GetRoomOwner())?.GetSelected() ?? false);
		// Entering a selected room takes priority. Otherwise, leaving a selected room or dying
		// clears every tracked bonus, not just this character's.
		if (newPoint != null && (GameObjectUtil.OrNull(newPoint.GetRoomOwner())?.GetSelected() ?? false))
		{
			AddMagicPowerModifierToCardsInHand(coreGameManagers.GetCardManager(), coreGameManagers.GetRelicManager());
		}
		else if (wasInSelectedRoom || characterState?.IsDead == true)
		{
			_cardsWeHaveModified.ClearTrackingAndResetAllMagicPower();
		}
	}

	public void CardDiscarded(CardState cardState, CardManager cardManager)
	{
		_cardsWeHaveModified.ClearMagicPower(cardState);
	}

	public void CardDrawn(CardState cardState, CardManager cardManager, RelicManager relicManager)
	{
		ApplyMagicPower(cardState, cardManager, relicManager);
	}

	public void CardUpdated(CardState cardState, CardManager cardManager, RelicManager relicManager)
	{
		// Clearing first makes the upgrade get rebuilt from the current traits and relics instead
		// of being skipped as already tracked.
		_cardsWeHaveModified.ClearMagicPower(cardState);
		ApplyMagicPower(cardState, cardManager, relicManager);
	}

	private void AddMagicPowerModifierToCardsInHand(CardManager cardManager, RelicManager relicManager)
	{
		if (cardManager == null)
		{
			return;
		}
		foreach (CardState cardState in cardManager.GetHand())
		{
			// Only untracked cards receive the upgrade and a hand refresh.
			if (!_cardsWeHaveModified.HaveWeAddedMagicPowerToThisCardAlready(cardState))
			{
				ApplyMagicPower(cardState, cardManager, relicManager);
				cardManager.RefreshCardInHand(cardState);
			}
		}
	}

	private void ApplyMagicPower(CardState cardState, CardManager cardManager, RelicManager relicManager)
	{
		// Checked here as well, so cards that can't scale never reach the tracker.
		if (!cardState.CanScaleWithMagicPower())
		{
			return;
		}
		CardUpgradeData paramCardUpgradeData = GetParamCardUpgradeData();
		if (paramCardUpgradeData != null)
		{
			_cardsWeHaveModified.AddUpgradeToCard(cardState, paramCardUpgradeData, cardManager, relicManager);
		}
	}

	public int GetModifiedMagicPowerDamage(ICoreGameManagers coreGameManagers)
	{
		CardUpgradeData paramCardUpgradeData = GetParamCardUpgradeData();
		if (paramCardUpgradeData == null)
		{
			return 0;
		}
		int damage = paramCardUpgradeData.GetBonusDamage();
		List<CardTraitData> traitDataUpgrades = paramCardUpgradeData.GetTraitDataUpgrades();
		for (int i = 0; i < traitDataUpgrades.Count; i++)
		{
			// Each trait upgrade is instantiated by type name and set up against CardState.None,
			// just to read its magic power additive. For example, bonus 2 plus traits adding 1 and
			// 3 returns 6.
			CardTraitState cardTraitState = (CardTraitState)Activator.CreateInstance(TypeNameCache.GetType(traitDataUpgrades[i].GetTraitStateName()));
			cardTraitState.Setup(traitDataUpgrades[i], CardState.None);
			damage += cardTraitState.GetMagicPowerAdditive(coreGameManagers.GetCardManager());
		}
		return damage;
	}

	public int GetModifiedAttackDamage(Damage.Type damageType, CharacterState attacker, bool requestingForCharacterStats, ICoreGameManagers coreGameManagers)
	{
		CardUpgradeData paramCardUpgradeData = GetParamCardUpgradeData();
		if (paramCardUpgradeData != null)
		{
			// The bonus is reported whatever the damage type, attacker or request kind.
			return paramCardUpgradeData.GetBonusDamage();
		}
		return 0;
	}
}
