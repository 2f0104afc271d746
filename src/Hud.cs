/*
 * Shows the run's gold, pyre health and ember in labels that listeners on the save manager's and
 * player manager's signals keep up to date. The listeners are added when those managers arrive as
 * providers and removed before their fields are unmapped. SetHudState refreshes gold and pyre
 * health from the save manager before it asks the screen manager to show the hud. A deck button
 * input opens the deck screen, and each game sequence change shows the ember label in battle or
 * hides it.
 */
using LansaLix;
using TMPro;
using UnityEngine;

/// <summary>
/// The run's heads-up display: gold, pyre health, ember (energy), the deck button that opens the deck
/// screen, and the covenant and hoard panels that some runs turn on. It shows or hides itself as the
/// screen on top asks.
/// </summary>
public class Hud : UIScreen
{
	public enum State
	{
		NONE,
		Hidden,
		Visible
	}

	[SerializeField]
	private TextMeshProUGUI goldLabel;

	[SerializeField]
	private TextMeshProUGUI pyreHealthLabel;

	[SerializeField]
	private TextMeshProUGUI energyLabel;

	[SerializeField]
	private GameUISelectableButton deckButton;

	[SerializeField]
	private GameObject lunaCovenUI;

	[SerializeField]
	private GameObject dragonsHoardUI;

	private SaveManager saveManager;
	private PlayerManager playerManager;
	/// <summary>
	/// Starts as Hidden, so SetHudState(Hidden) before any Visible returns early and never calls
	/// SetScreenActive.
	/// </summary>
	private State hudState = State.Hidden;

	public override ScreenName GetScreenName()
	{
		return ScreenName.Hud;
	}

	public override ScreenManager.ScreenPriority GetScreenPriority()
	{
		return ScreenManager.ScreenPriority.Hud;
	}

	public override bool DoesBlockInteractions()
	{
		return false;
	}

	public override bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
	{
		// Only the deck button is handled here; true reports the input as used and every other
		// input returns false.
		if (deckButton.TryTrigger(mapping, triggeredUI, triggeredMappingID))
		{
			screenManager.ShowScreen(ScreenName.Deck, null);
			return true;
		}
		return false;
	}

	public override void NewProviderAvailable(IProvider newProvider)
	{
		base.NewProviderAvailable(newProvider);
		if (DepInjector.MapProvider(newProvider, ref saveManager))
		{
			saveManager.goldChangedSignal.AddListener(OnGoldChanged);
			saveManager.pyreHPChangedSignal.AddListener(OnPyreHPChanged);
			saveManager.gameSequenceChangedSignal.AddListener(OnGameSequenceChanged);
			// Called once at mapping time so the ember label matches the current sequence without
			// waiting for the next change signal.
			OnGameSequenceChanged(saveManager.GetGameSequence());
		}
		if (DepInjector.MapProvider(newProvider, ref playerManager))
		{
			playerManager.energyChangedSignal.AddListener(OnEnergyChanged);
		}
	}

	public override void ProviderRemoved(IProvider removeProvider)
	{
		base.ProviderRemoved(removeProvider);
		// Listeners are removed here while the fields still hold the managers, before the unmap
		// calls below.
		if (removeProvider == (IProvider)saveManager)
		{
			saveManager.goldChangedSignal.RemoveListener(OnGoldChanged);
			saveManager.pyreHPChangedSignal.RemoveListener(OnPyreHPChanged);
			saveManager.gameSequenceChangedSignal.RemoveListener(OnGameSequenceChanged);
		}
		if (removeProvider == (IProvider)playerManager)
		{
			playerManager.energyChangedSignal.RemoveListener(OnEnergyChanged);
		}
		DepInjector.UnmapProvider(removeProvider, ref saveManager);
		DepInjector.UnmapProvider(removeProvider, ref playerManager);
	}

	/// <summary>
	/// Visible shows the hud; Hidden hides it; NONE leaves it as it is.
	/// </summary>
	public void SetHudState(State state)
	{
		// NONE and the current state both return early, so labels are not refreshed and the screen
		// manager is not called again.
		if (state == State.NONE || state == hudState)
		{
			return;
		}
		hudState = state;
		if (state == State.Visible)
		{
			RefreshLabels();
		}
		screenManager.SetScreenActive(ScreenName.Hud, state == State.Visible);
	}

	public void ActivateLunaCovenUI()
	{
		lunaCovenUI.SetActive(true);
	}

	public void ActivateDragonsHoardUI()
	{
		dragonsHoardUI.SetActive(true);
	}

	private void RefreshLabels()
	{
		// Guards against a call before the save manager is mapped or has its main class; in that
		// case the labels keep their last text.
		if (saveManager != null && saveManager.HasMainClass())
		{
			goldLabel.SetTextSafe(saveManager.GetGold().ToString());
			pyreHealthLabel.SetTextSafe($"{saveManager.GetTowerHP()}/{saveManager.GetMaxTowerHP()}");
		}
	}

	private void OnGoldChanged(SaveManager.GoldChangedSignalData data)
	{
		goldLabel.SetTextSafe(data.newGold.ToString());
	}

	private void OnPyreHPChanged(SaveManager.PyreHPChangedSignalData data)
	{
		// The signal data carries only the new HP, so the max is read from saveManager on each
		// call: newHP 12 with max 20 shows "12/20".
		pyreHealthLabel.SetTextSafe($"{data.newHP}/{saveManager.GetMaxTowerHP()}");
	}

	/// <summary>
	/// The ember is the player's only in battle: its label shows then alone.
	/// </summary>
	private void OnGameSequenceChanged(SaveData.GameSequence previous)
	{
		energyLabel.gameObject.SetActive(saveManager.IsInBattle());
	}

	private void OnEnergyChanged(int energy)
	{
		energyLabel.SetTextSafe(energy.ToString());
	}
}
