/*
 * Runs the compendium's checklist section: it fills the main page, covenant rank meter, win
 * streaks, endless record and challenge progress from save data. Changes passed to SetChanges
 * before initialization are held, then applied once InitializeImpl runs; later calls apply at
 * once. ApplyChanges routes covenant-rank and win-streak changes to their widgets, passes the
 * whole list to the main page, then empties the pending list. AnimateChangesCoroutine plays win
 * streaks, covenant rank, then the main page, and each applied change fires a cycling sound and
 * particles at its position.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LansaLix;
using UnityEngine;
using UnityEngine.UI;

public sealed class CompendiumSectionChecklist : CompendiumSection
{
	[SerializeField]
	[AssertNotNull]
	private ChecklistPage mainChecklistPage;

	[Space]
	[SerializeField]
	[AssertNotNull]
	private CovenantRankMeter covenantRankMeter;

	[SerializeField]
	[AssertNotNull]
	private GameObject winStreakSection;

	[SerializeField]
	[AssertNotNull]
	private LayoutGroup winStreakLayout;

	[SerializeField]
	[AssertNotNull]
	private GameObject endlessRecordSection;

	[SerializeField]
	[AssertNotNull]
	private ChecklistEndlessUI endlessUI;

	[SerializeField]
	[AssertNotNull]
	private SpChallengeProgressUI spChallengeProgressUI;

	[SerializeField]
	[AssertNotNull]
	private ParticleSystem particles;

	private ChecklistPage currentPage;

	private List<ChecklistWinStreakUI> winstreakUIs = new List<ChecklistWinStreakUI>();

	/// <summary>
	/// Pending changes; an empty array means nothing is waiting, and ApplyChanges resets it to one.
	/// </summary>
	private IReadOnlyList<ChecklistChangeData> changeDatas = Array.Empty<ChecklistChangeData>();

	private bool initialized;

	private int sfxIndex;

	public override IGameUIComponent GetDefaultGameUISelectable()
	{
		return currentPage?.GetDefaultGameUISelectable();
	}

	protected override void InitializeImpl()
	{
		// Without a save manager nothing is built and initialized stays false, so pending changes
		// keep waiting.
		if (!(saveManager == null))
		{
			mainChecklistPage.Initialize(saveManager);
			spChallengeProgressUI.Initialize(saveManager.GetMetagameSave());
			InitializeCovenantRankMeter();
			InitializeWinStreaks();
			InitializeEndlessRecord();
			SetPage(mainChecklistPage);
			if (!changeDatas.IsNullOrEmpty())
			{
				ApplyChanges();
			}
			initialized = true;
		}
	}

	public override void RemoveListeners()
	{
		base.RemoveListeners();
		AppManager.PlayerStatsManager?.AllStatsDownloadedSignal.RemoveListener(HandleAllStatsDownloaded);
		AppManager.PlayerStatsManager?.AvatarDownloaded.RemoveListener(HandleAvatarDownloaded);
	}

	private void SetPage(ChecklistPage setPage)
	{
		// Selecting the page already shown plays no sound and does not reselect.
		if (!(currentPage == setPage))
		{
			currentPage = setPage;
			if (soundManager != null)
			{
				soundManager.PlaySfx("UI_Logbook_PageTurn", LansaLix.Audio.AudioSfxPriority.Normal);
			}
			RefreshPage();
			mainNavLayer.SetDefaultGameSelectable(currentPage.GetDefaultGameUISelectable());
			if (compendiumScreen != null && compendiumScreen.IsLayerNavigatable(mainNavLayer))
			{
				InputManager.Inst.SelectGameUIComponent(currentPage.GetDefaultGameUISelectable());
			}
		}
	}

	private void RefreshPage()
	{
		mainChecklistPage.Toggle(currentPage == mainChecklistPage);
	}

	private void InitializeCovenantRankMeter()
	{
		if (!(saveManager == null))
		{
			// The object is activated only for this setup, and its earlier active state is
			// restored at the end.
			bool activeSelf = base.gameObject.activeSelf;
			base.gameObject.SetActive(value: true);
			int maxAscensionLevel = saveManager.GetMetagameSave().GetMaxAscensionLevel();
			covenantRankMeter.Initialize(maxAscensionLevel, 10, saveManager.GetPlatformUserId());
			if (AppManager.PlayerStatsManager.cachedPlayerAvatar != null)
			{
				covenantRankMeter.UpdatePlayerAvatar(AppManager.PlayerStatsManager.cachedPlayerAvatar);
			}
			// If stats are already downloaded, friends are shown now; otherwise the handler runs
			// on the signal.
			if (AppManager.PlayerStatsManager.AllStatsDownloaded)
			{
				HandleAllStatsDownloaded();
			}
			else
			{
				AppManager.PlayerStatsManager.AllStatsDownloadedSignal.AddListener(HandleAllStatsDownloaded);
			}
			base.gameObject.SetActive(activeSelf);
		}
	}

	private void HandleAllStatsDownloaded()
	{
		// The handler unsubscribes itself, so friends are shown once per subscription; avatar
		// updates are listened for from then on.
		AppManager.PlayerStatsManager.AllStatsDownloadedSignal.RemoveListener(HandleAllStatsDownloaded);
		AppManager.PlayerStatsManager.AvatarDownloaded.AddListener(HandleAvatarDownloaded);
		covenantRankMeter.ShowFriends(AppManager.PlayerStatsManager.GetFriendsPlayerStats(new PlayerStatFocus
		{
			StatType = PlayerStatFocus.PlayerStatType.AscensionLevel
		}));
	}

	private void HandleAvatarDownloaded(PlayerStats stats)
	{
		covenantRankMeter.UpdateAvatar(stats);
	}

	private void InitializeWinStreaks()
	{
		if (metagameSave == null)
		{
			return;
		}
		using (GenericPools.GetList<WinStreak>(out var pooled))
		{
			// One best streak per bucket start level, kept in bucket order for the view list.
			List<int> wINSTREAK_BUCKET_START_LEVELS = MetagameSaveData.WINSTREAK_BUCKET_START_LEVELS;
			foreach (int startLevel in wINSTREAK_BUCKET_START_LEVELS)
			{
				WinStreak bestWinStreakForLevel = metagameSave.GetBestWinStreakForLevel(startLevel);
				pooled.Add(bestWinStreakForLevel);
			}
			// Streaks show only once the player has any ascension level above zero.
			bool hasAscension = metagameSave.GetMaxAscensionLevel() > 0;
			winStreakSection.SetActive(hasAscension);
			if (hasAscension)
			{
				winstreakUIs = GameObjectUtil.PopulateViewList<WinStreak, ChecklistWinStreakUI>(winStreakLayout, pooled, isStatic: true);
			}
		}
	}

	private void InitializeEndlessRecord()
	{
		if (!(metagameSave == null))
		{
			// A record of zero battles hides the endless section entirely.
			bool hasEndlessRecord = metagameSave.GetMaxEndlessBattlesWonOverall() > 0;
			int maxEndlessBattlesWonOverall = metagameSave.GetMaxEndlessBattlesWonOverall();
			endlessRecordSection.SetActive(hasEndlessRecord);
			if (hasEndlessRecord)
			{
				endlessUI.Set(maxEndlessBattlesWonOverall);
			}
		}
	}

	public void SetChanges(IReadOnlyList<ChecklistChangeData> changes)
	{
		changeDatas = changes;
		if (initialized)
		{
			ApplyChanges();
		}
	}

	private void ApplyChanges()
	{
		using (IEnumerator<ChecklistChangeData> enumerator = changeDatas.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				ChecklistChangeData change = enumerator.Current;
				// Only these two features are routed here; every change, these included, also goes
				// to the main page below.
				if (change.feature == ChecklistFeature.CovenantRank)
				{
					covenantRankMeter.SetChangeData(change);
				}
				else if (change.feature == ChecklistFeature.BestWinStreak)
				{
					winstreakUIs.ForEach(delegate(ChecklistWinStreakUI ui)
					{
						ui.SetChangeData(change);
					});
				}
			}
		}
		mainChecklistPage.ApplyChanges(changeDatas);
		// Clearing keeps a later initialization from applying the same changes twice.
		changeDatas = Array.Empty<ChecklistChangeData>();
	}

	public IEnumerator AnimateChangesCoroutine()
	{
		if (saveManager == null)
		{
			yield break;
		}
		BalanceData.ChecklistChangeAnimationTiming timing = saveManager.GetBalanceData().GetChecklistAnimationTimingData();
		// Each animation run restarts the sound cycle at its first sound.
		sfxIndex = 0;
		if (!winstreakUIs.IsNullOrEmpty())
		{
			foreach (ChecklistWinStreakUI winstreakUI in winstreakUIs)
			{
				yield return winstreakUI.AnimateChangeCoroutine(timing, HandleChangeApplied);
			}
		}
		yield return covenantRankMeter.AnimateChangeCoroutine(timing, HandleChangeApplied);
		// The page is turned and animated only when the main page accepted changes.
		if (mainChecklistPage.HasChanges)
		{
			yield return TurnPageIfNeededCoroutine(mainChecklistPage, timing);
			yield return mainChecklistPage.AnimateChangesCoroutine(timing, HandleChangeApplied);
		}
	}

	private IEnumerator TurnPageIfNeededCoroutine(ChecklistPage setPage, BalanceData.ChecklistChangeAnimationTiming timing)
	{
		// The page turn is framed by two spacing pauses and skipped when the page is already
		// shown.
		if (!(currentPage == setPage))
		{
			yield return new WaitForSeconds(timing.changeAnimationSpacing);
			SetPage(setPage);
			yield return new WaitForSeconds(timing.changeAnimationSpacing);
		}
	}

	private void HandleChangeApplied(Vector3 pos)
	{
		// The index cycles through three sounds: 0, 1, 2, 3 give Upgrade_Stat_1, 2, 3, then 1
		// again.
		string eventName = $"Upgrade_Stat_{(sfxIndex++ % 3) + 1}";
		SoundManager.PlaySfxSignal.Dispatch(eventName);
		particles.transform.position = pos;
		particles.gameObject.SetActive(value: true);
		particles.Play();
	}

	public override bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
	{
		// Only the covenant rank meter consumes screen input here; everything else is reported as
		// unhandled.
		if (covenantRankMeter.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID))
		{
			return true;
		}
		return false;
	}
}
