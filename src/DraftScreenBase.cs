/*
 * Gets saveManager, cardManager and soundManager from providers and unmaps the same fields when a
 * provider is removed. A subclass builds its items, hands them to FinishSetup, and supplies the
 * skip gold and the floating reward. Input goes to the skip button first, then to the item whose
 * selectable was triggered: a pointer entering it records focus, a click runs ApplyDraft and then
 * CreateFloatingReward with Close as its callback. canSkip decides both whether the skip button
 * shows and whether it responds.
 */
using System;
using System.Collections.Generic;
using LansaLix;
using TMPro;
using UnityEngine;

/// <summary>
/// A screen that offers a few items and lets the player draft one or skip. Drafting applies the
/// item, shows its floating reward, then closes the screen; skipping pays gold when the draft
/// allows it.
/// </summary>
public abstract class DraftScreenBase : UIScreen
{
	[Serializable]
	public sealed class Timing
	{
		public float mixAnimateInDurationMultiplier = 1f;
		public float mixNewInfusionGenerationTimeScale = 1f;
		public float mixInfusionUpgradeTimeScale = 1f;
	}

	[SerializeField]
	protected Timing timing = new Timing();

	[SerializeField]
	protected TMP_Text headerLabel;

	[SerializeField]
	protected LayoutGroupReplacementElement itemLayout;

	[SerializeField]
	protected GameUISelectableButton skipButton;

	protected readonly List<IGameUIComponent> selectablesCollection = new List<IGameUIComponent>();
	protected readonly List<IDraftableUI> draftItems = new List<IDraftableUI>();
	protected IDraftableUI previouslyFocusedItem;
	/// <summary>
	/// Read by Initialize, FinishSetup and ApplyScreenInput, so a change shows up at the next
	/// setup.
	/// </summary>
	protected bool canSkip = true;

	protected SaveManager saveManager;
	protected CardManager cardManager;

	protected virtual float animateInDurationMultiplier => 1f;

	public override void NewProviderAvailable(IProvider newProvider)
	{
		base.NewProviderAvailable(newProvider);
		// SkipDraft reads saveManager, so it must be mapped before a skip is handled.
		DepInjector.MapProvider(newProvider, ref saveManager);
		DepInjector.MapProvider(newProvider, ref cardManager);
		DepInjector.MapProvider(newProvider, ref soundManager);
	}

	public override void ProviderRemoved(IProvider removeProvider)
	{
		base.ProviderRemoved(removeProvider);
		DepInjector.UnmapProvider(removeProvider, ref saveManager);
		DepInjector.UnmapProvider(removeProvider, ref cardManager);
		DepInjector.UnmapProvider(removeProvider, ref soundManager);
	}

	protected override void Initialize()
	{
		base.Initialize();
		skipButton.gameObject.SetActive(canSkip);
	}

	/// <summary>
	/// The items that the player can draft now, in their order on screen.
	/// </summary>
	protected void FinishSetup(List<IDraftableUI> items)
	{
		draftItems.Clear();
		draftItems.AddRange(items);
		previouslyFocusedItem = null;
		// Set again here because canSkip may have changed since Initialize.
		skipButton.gameObject.SetActive(canSkip);
	}

	protected virtual void ApplyDraft(IDraftableUI draftedItem)
	{
		// The base only clears the focused item; subclasses apply the item itself.
		ResetFocusedItem();
	}

	protected virtual void SkipDraft()
	{
		ResetFocusedItem();
		// A result of 0 or less leaves gold as it is; for example 0 makes no AdjustGold call.
		int gold = GetGoldForSkipping(saveManager.GetBalanceData().GetGoldForSkippingRewards());
		if (gold > 0)
		{
			saveManager.AdjustGold(gold);
		}
	}

	protected abstract int GetGoldForSkipping(BalanceData.GoldForSkippingRewardsData data);

	/// <summary>
	/// A relic that changes what skipping a draft gives sets the gold instead.
	/// </summary>
	protected int GetGoldForSkippingOverride(int gold)
	{
		// Any effect found replaces the gold outright, even with 0: gold 25 with an effect giving
		// 0 returns 0, and SkipDraft then adds nothing.
		IModifyDraftSkipRelicEffect skipEffect = allGameManagers.GetRelicManager().GetRelicEffect<IModifyDraftSkipRelicEffect>();
		return skipEffect != null ? skipEffect.GoldForSkipping : gold;
	}

	/// <summary>
	/// ApplyScreenInput passes Close as the callback, so the screen stays open until the subclass
	/// invokes it.
	/// </summary>
	protected abstract void CreateFloatingReward(IDraftableUI draftedItem, Action callback);

	protected virtual void UpdateFocusedItem(IDraftableUI item)
	{
		previouslyFocusedItem = item;
	}

	protected virtual void ResetFocusedItem()
	{
		previouslyFocusedItem = null;
	}

	public override bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
	{
		// Skipping pays out before Close, and only while canSkip is true.
		if (canSkip && skipButton.TryTrigger(mapping, triggeredUI, triggeredMappingID))
		{
			SkipDraft();
			Close();
			return true;
		}
		if (triggeredUI == null)
		{
			return false;
		}
		foreach (IDraftableUI item in draftItems)
		{
			// Only the item owning the triggered selectable reacts; any other control on it ends
			// in false.
			if (item.SelectableUI != triggeredUI)
			{
				continue;
			}
			// Hovering only records focus and drafts nothing.
			if (triggeredMappingID == InputManager.Controls.PointerEnter)
			{
				UpdateFocusedItem(item);
				return true;
			}
			if (InputHelper.IsClickInput(triggeredMappingID, mapping))
			{
				ApplyDraft(item);
				CreateFloatingReward(item, Close);
				return true;
			}
		}
		return false;
	}

	public override IGameUIComponent GetDefaultGameUISelectable()
	{
		// Falls back to the skip button when no items are set.
		return draftItems.Count > 0 ? draftItems[0].SelectableUI : skipButton;
	}
}
