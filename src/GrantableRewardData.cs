using System;
using System.Collections.Generic;
using LansaLix;
using UnityEngine;

/// <summary>
/// Base of every reward the run can hand out (cards, relics, upgrades, services...). A reward is
/// granted through GrantReward; rewards that need the player to pick something open a screen
/// through DoUIScreenConfirmationFlow.
/// </summary>
public abstract class GrantableRewardData : GameData
{
	public enum InteractionType
	{
		Instant,
		Draft,
		Targeted
	}

	public enum Source
	{
		None,
		Battle,
		Merchant,
		Event,
		Trial,
		StartOfRun,
		Relic,
		Cheat
	}

	/// <summary>
	/// What a grant needs: the managers, where the reward came from, the run's record of it and
	/// the callbacks to report back through.
	/// </summary>
	public sealed class GrantParams
	{
		public ICoreGameManagers coreGameManagers;
		public ISystemManagers systemManagers;
		public Source source;
		public RewardState correspondingReward;
		public int displayedCost;
		public Action<GrantResult> rewardGrantedCallback;
		public Action interactionCompleteCallback;
	}

	[SerializeField, LocalizedTextKey] protected string _rewardTitleKey = string.Empty;
	[SerializeField] protected int[] costs = Array.Empty<int>();
	[SerializeField] private bool isServiceMerchantReward;
	[SerializeField] private bool showRewardAnimationInEvent = true;

	[NonSerialized] protected SaveManager saveManager;

	public virtual InteractionType interactionType => InteractionType.Instant;

	public virtual bool IsCompendiumAccesible => true;

	public virtual int NumUses => 1;

	public virtual int[] Costs => costs;

	public bool IsSerivceMerchantReward => isServiceMerchantReward;

	public bool ShowRewardAnimationInEvent => showRewardAnimationInEvent;

	public virtual RewardType DraftCostType => RewardType.Generic;

	public void SetSaveManager(SaveManager setSaveManager)
	{
		saveManager = setSaveManager;
	}

	/// <summary>
	/// Fills this reward from an entry drawn from a pool; a costs override replaces the authored
	/// costs.
	/// </summary>
	public virtual void SetDataFromPool<T>(T poolData, Sprite poolSprite, int[] costsOverride)
	{
		if (costsOverride != null)
		{
			costs = costsOverride;
		}
	}

	/// <summary>
	/// The ID of the pool entry this reward hands out, for excluding repeats; a reward that is not
	/// drawn from a pool is its own entry.
	/// </summary>
	public virtual string GetPoolDataID()
	{
		return GetID();
	}

	public virtual string GetReplayDataID()
	{
		return GetID();
	}

	public virtual string GetRngDeterminismID()
	{
		return GetID();
	}

	public virtual bool CanBeGranted(SaveManager saveManager)
	{
		return true;
	}

	public virtual FloatingRewardUI.Data GetFloatingReward()
	{
		return null;
	}

	public virtual void MarkDiscoveredWhenVisible(MetagameSaveData metagameSave)
	{
	}

	/// <summary>
	/// Adds the rewards this entry stands for; a pool adds what it draws, a plain reward adds
	/// itself unless it is excluded.
	/// </summary>
	public virtual void GatherGrantableRewards(ICollection<GrantableRewardData> rewardsList, SaveManager saveManager, PregeneratedRewardID pregenId, ICollection<GrantableRewardData> excludeList = null, bool fromReroll = false)
	{
		if (excludeList == null || !excludeList.Contains(this))
		{
			SetSaveManager(saveManager);
			rewardsList.Add(this);
		}
	}

	public virtual void GatherAllPossibleRewards(ICollection<GrantableRewardData> rewardsList)
	{
		rewardsList.Add(this);
	}

	public abstract void GrantReward(GrantParams grantParams);

	/// <summary>
	/// Shows the screen and lets setupScreen fill it. setupScreen is handed the delegate the
	/// screen calls with the player's pick: with OnItemChosen the grant is reported right then,
	/// otherwise when the interaction ends. interactionCompleteCallback runs once the screen is
	/// done, picked or cancelled.
	/// </summary>
	protected void DoUIScreenConfirmationFlow(ScreenName screenName, GrantParams grantParams, Action<IScreen, ScreenSetupConfirmationDelegate> setupScreen, RewardGrantedCallbackTiming timing)
	{
		saveManager ??= grantParams.coreGameManagers.GetSaveManager();
		GrantResult pendingResult = null;
		ScreenManager screenManager = grantParams.systemManagers.GetScreenManager();
		screenManager.ShowScreen(screenName, screen =>
		{
			setupScreen(screen, result =>
			{
				if (timing == RewardGrantedCallbackTiming.OnItemChosen)
				{
					grantParams.rewardGrantedCallback?.Invoke(result);
				}
				else
				{
					pendingResult = result;
				}
			});
			screenManager.OnScreenCompleted(screenName, completedScreen =>
			{
				if (pendingResult != null)
				{
					grantParams.rewardGrantedCallback?.Invoke(pendingResult);
				}
				grantParams.interactionCompleteCallback?.Invoke();
			});
		});
	}
}
