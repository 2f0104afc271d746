/*
 * While its room is selected, puts a temporary upgrade on each hand card that can scale with magic
 * power, raising attack damage and healing by MagicPower times the relic multiplier, plus trait
 * bonuses. Room selection, unit moves, draws, discards and card updates all route into the nested
 * tracker. The tracker maps each card to the upgrade it added, so that upgrade can be removed
 * later and no card is boosted twice. Deselecting the room, or a unit leaving it or dying, strips
 * every tracked upgrade, and preview copies carry a tracker that changes nothing.
 */
using System;
using System.Collections.Generic;
using LansaLix;
using LansaLix.Logging;
using UnityEngine;


public sealed partial class RoomStateConduitModifier : RoomStateModifierBase, IRoomStateRoomSelectedModifier, 
    IRoomStateSpawnPointsChangedModifier, IRoomStateCardManagerModifier, IRoomStateDamageModifier
{
    /// <summary>
    /// CopyForPreview replaces this with a preview-mode tracker; this one is live and edits cards.
    /// </summary>
    private ModifiedCardTracker _cardsWeHaveModified = new ModifiedCardTracker(false);
    
    public bool CanApplyInPreviewMode { get { return false; } }
    public int MagicPower { get; set; }
    public CardUpgradeData CardUpgradeData { get; set; }
    public bool IsPreviewModeCopy { get; set; }

    private class ModifiedCardTracker
    {
        /// <summary>
        /// A fresh GUID per tracker, stamped as the upgrade data id on every upgrade it creates so
        /// that upgrade can be found on the card again.
        /// </summary>
        private string trackerId = Guid.NewGuid().ToString();
        
        private bool _isPreviewModeCopy;
        private Dictionary<CardState, CardUpgradeState> _modifiedCardMagicPower = new Dictionary<CardState, CardUpgradeState>(20);
        /// <summary>
        /// Holds the cards whose trait multiplier has already been folded in. It is cleared
        /// together with the dictionary, so the multiplier is applied at most once per tracked
        /// stint.
        /// </summary>
        private HashSet<CardState> _appliedMagicPowerMultiplier = new HashSet<CardState>(20);

        public ModifiedCardTracker(bool isPreviewModeCopy)
        {
            _isPreviewModeCopy = isPreviewModeCopy;
        }

        public void AddUpgradeToCard(CardState cardState, CardUpgradeData cardUpgradeData, int magicPower, CardManager cardManager, RelicManager relicManager)
        {
            // Preview copies and null upgrade data leave the card untouched, without even a text
            // refresh.
            if (cardUpgradeData == null || _isPreviewModeCopy)
            {
                return;
            }

            int relicMagicPowerMultiplier = relicManager.GetRelicMagicPowerMultiplier();
            
            magicPower = magicPower * relicMagicPowerMultiplier;
            
            // Cards that are already tracked skip to the text refresh below, so repeat calls never
            // stack a second upgrade.
            if (!HaveWeAddedMagicPowerToThisCardAlready(cardState) && cardState.CanScaleWithMagicPower())
            {
                CardUpgradeState cardUpgradeState = null;
                // see if the card has one from a previous instance of the modifier
                foreach (CardUpgradeState state in cardState.GetTemporaryCardStateModifiers().GetCardUpgrades())
                {
                    if (state.GetCardUpgradeDataId() == trackerId)
                    {
                        cardUpgradeState = state;
                        break;
                    }
                }
                
                // A new upgrade starts at the scaled value, e.g. MagicPower 2 with a relic
                // multiplier of 2 gives 4. With a trait multiplier above 1 that value is
                // overwritten, e.g. 4 times 3 gives 12, for both damage and heal.
                if (cardUpgradeState == null)
                {
                    cardUpgradeState = new CardUpgradeState();
                    cardUpgradeState.Setup(cardUpgradeData, false, false);
                    cardUpgradeState.SetAttackDamage(magicPower);
                    cardUpgradeState.SetAdditionalHeal(magicPower);
                    cardUpgradeState.SetCardUpgradeDataId(trackerId);
                    
                    int magicPowerMultiplier = cardState.GetMagicPowerMultiplierFromTraits();
                    
                    if (magicPowerMultiplier > 1 && !_appliedMagicPowerMultiplier.Contains(cardState))
                    {
                        cardUpgradeState.SetAttackDamage(magicPower * magicPowerMultiplier);
                        cardUpgradeState.SetAdditionalHeal(magicPower * magicPowerMultiplier);

                        _appliedMagicPowerMultiplier.Add(cardState);
                    }
                    
                    cardState.GetTemporaryCardStateModifiers().AddUpgrade(cardUpgradeState, null);
                }

                _modifiedCardMagicPower.Add(cardState, cardUpgradeState);
                
                int magicPowerFromTraits = cardState.GetMagicPowerAdditiveFromTraits(cardManager);
                if (magicPowerFromTraits > 0)
                {
                    // Trait bonus is scaled by the relic multiplier and added to the stored value,
                    // e.g. 4 + 1*2 = 6.
                    cardUpgradeState.SetAttackDamage(cardUpgradeState.GetAttackDamage() + magicPowerFromTraits * relicMagicPowerMultiplier);
                    cardUpgradeState.SetAdditionalHeal(cardUpgradeState.GetAdditionalHeal() + magicPowerFromTraits * relicMagicPowerMultiplier);
                }
            }

            cardState.UpdateDamageText();
            cardState.UpdateCardBodyText();
        }
        
        /// <summary>
        /// Removes every tracked upgrade from its card and refreshes that card's texts, then
        /// empties both sets so the next application starts over.
        /// </summary>
        public void ClearTrackingAndResetAllMagicPower()
        {
            if (_isPreviewModeCopy)
            {
                return;
            }
            
            foreach (KeyValuePair<CardState, CardUpgradeState> data in _modifiedCardMagicPower)
            {
                CardState cardState = data.Key;
                cardState.GetTemporaryCardStateModifiers().RemoveUpgrade(data.Value);
                cardState.UpdateDamageText();
                cardState.UpdateCardBodyText();
            }
            _modifiedCardMagicPower.Clear();
            
            _appliedMagicPowerMultiplier.Clear();
        }

        /// <summary>
        /// Does nothing for untracked cards. A tracked card loses its upgrade and its multiplier
        /// mark, so a later AddUpgradeToCard rebuilds both.
        /// </summary>
        public void ClearMagicPower(CardState cardState)
        {
            if (_isPreviewModeCopy)
            {
                return;
            }
            
            if (_modifiedCardMagicPower.ContainsKey(cardState))
            {
                cardState.GetTemporaryCardStateModifiers().RemoveUpgrade(_modifiedCardMagicPower[cardState]);
                cardState.UpdateDamageText();
                cardState.UpdateCardBodyText();
                _modifiedCardMagicPower.Remove(cardState);
                
                _appliedMagicPowerMultiplier.Remove(cardState);
            }
        }

        public bool HaveWeAddedMagicPowerToThisCardAlready(CardState card)
        {
            return _modifiedCardMagicPower.ContainsKey(card);
        }

        /// <summary>
        /// Returns null for preview copies and for cards this tracker has not upgraded.
        /// </summary>
        public CardUpgradeState GetCardUpgradeState(CardState card)
        {
            if (_isPreviewModeCopy)
            {
                return null;
            }

            if (_modifiedCardMagicPower.ContainsKey(card))
            {
                return _modifiedCardMagicPower[card];
            }

            return null;
        }

    }

    /// <summary>
    /// Copies the base state, MagicPower and CardUpgradeData into a new instance flagged as a
    /// preview copy with a preview tracker. The copy can therefore answer queries without touching
    /// real cards. Copying a copy only logs a warning and still proceeds.
    /// </summary>
    public RoomStateConduitModifier CopyForPreview()
    {
        Log.AssertWarning(!IsPreviewModeCopy, LogGroups.Gameplay, "RoomStateConduitModifier is being copied from a preview instance");
        
        RoomStateConduitModifier newCopy = new RoomStateConduitModifier();
        
        // Pass to parent class
        CopyBaseStateForPreview(newCopy);
        
        // This modifier specific settings
        newCopy.MagicPower = this.MagicPower;
        newCopy.CardUpgradeData = this.CardUpgradeData;
        
        // The copy pertains to the preview mode
        newCopy.IsPreviewModeCopy = true;
        newCopy._cardsWeHaveModified = new ModifiedCardTracker(true);
        
        return newCopy;
    }


    #region IRoomStateRoomSelectedModifier
    /// <summary>
    /// Selecting the room upgrades the current hand; deselecting it removes every upgrade this
    /// modifier added.
    /// </summary>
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
    #endregion // IRoomStateRoomSelectedModifier

    #region IRoomStateSpawnPointsChangedModifier
    public void SpawnPointChanged(CharacterState characterState, SpawnPoint prevPoint, SpawnPoint newPoint, ICoreGameManagers coreGameManagers)
    {
        // A missing spawn point or room owner counts as not selected.
        bool wasSelected = prevPoint != null && GameObjectUtil.OrNull(prevPoint.GetRoomOwner())?.GetSelected() == true;
        bool isSelected = newPoint != null && GameObjectUtil.OrNull(newPoint.GetRoomOwner())?.GetSelected() == true;

        // Moving into a selected room applies the upgrades. Otherwise, leaving a selected room, or
        // a dead character, clears them all. For example, a unit moving from a selected room to an
        // unselected one gives wasSelected true and isSelected false, so the upgrades are removed.
        if (isSelected)
        {
            AddMagicPowerModifierToCardsInHand(coreGameManagers.GetCardManager(), coreGameManagers.GetRelicManager());
        }
        else if (wasSelected || characterState?.IsDead == true)
        {
            _cardsWeHaveModified.ClearTrackingAndResetAllMagicPower();
        }
    }
    #endregion // IRoomStateSpawnPointsChangedModifier

    #region IRoomStateCardManagerModifier
    public void CardDiscarded(CardState cardState, CardManager cardManager)
    {
        _cardsWeHaveModified.ClearMagicPower(cardState);
    }

    public void CardDrawn(CardState cardState, CardManager cardManager, RelicManager relicManager)
    {
        ApplyMagicPower(cardState, cardManager, relicManager);
    }

    /// <summary>
    /// Clearing first lets ApplyMagicPower rebuild the upgrade from current traits and relics,
    /// instead of skipping the card as already tracked.
    /// </summary>
    public void CardUpdated(CardState cardState, CardManager cardManager, RelicManager relicManager)
    {
        _cardsWeHaveModified.ClearMagicPower(cardState);
        ApplyMagicPower(cardState, cardManager, relicManager);
    }

    /// <summary>
    /// ClearTracking strips all tracked upgrades, and ReapplyTracking runs the same hand pass as
    /// selecting the room.
    /// </summary>
    public void ClearTracking(ICoreGameManagers coreGameManagers)
    {
        _cardsWeHaveModified.ClearTrackingAndResetAllMagicPower();
    }

    public void ReapplyTracking(ICoreGameManagers coreGameManagers)
    {
        AddMagicPowerModifierToCardsInHand(coreGameManagers.GetCardManager(), coreGameManagers.GetRelicManager());
    }
    #endregion // IRoomStateCardManagerModifier

    /// <summary>
    /// Only untracked hand cards are processed and refreshed, so repeated calls do not stack
    /// upgrades.
    /// </summary>
    private void AddMagicPowerModifierToCardsInHand(CardManager cardManager, RelicManager relicManager)
    {
        if (cardManager == null)
        {
            return;
        }

        if (IsPreviewModeCopy)
        {
            return;
        }
        
        foreach (CardState card in cardManager.GetHand())
        {
            if (!_cardsWeHaveModified.HaveWeAddedMagicPowerToThisCardAlready(card))
            {
                ApplyMagicPower(card, cardManager, relicManager);
                
                // We know this uses in own temp modifiers so this will call to UpdateCardBodyText()
                // so it's safe to call this without first using the damage/cardstate eval boolean
                cardManager.RefreshCardInHand(card, true, false, false); 
            }
        }
    }

   

    /// <summary>
    /// Skips cards that cannot scale and a null CardUpgradeData before reaching the tracker, which
    /// checks both again itself.
    /// </summary>
    private void ApplyMagicPower(CardState cardState, CardManager cardManager, RelicManager relicManager)
    {
        if (cardState.CanScaleWithMagicPower())
        {
            CardUpgradeData upgradeData = CardUpgradeData;
            if (upgradeData != null)
            {
                // Store the card upgrade state on the card state so that we know the card has been modified
                _cardsWeHaveModified.AddUpgradeToCard(cardState, upgradeData, MagicPower, cardManager, relicManager);
            }
        }
    }
    #region IRoomStateDamageModifier
    /// <summary>
    /// Reports MagicPower without the relic multiplier, unlike the card upgrades; the attack damage
    /// below is always 0.
    /// </summary>
    public int GetModifiedMagicPowerDamage(ICoreGameManagers coreGameManagers)
    {
        return MagicPower;
    }

    public int GetModifiedAttackDamage(Damage.Type damageType, CharacterState attacker, bool requestingForCharacterStats, ICoreGameManagers coreGameManagers)
    {
        return 0;
    }
    #endregion // IRoomStateDamageModifier

    public override bool GetShowTooltip()
    {
        // We do handle tooltip codes in the responsive CardUpgradeData
        return false;
    }
}
