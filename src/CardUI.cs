using DG.Tweening;
using LansaLix;
using TMPro;
using UnityEngine;

/// <summary>
/// A card on screen: it shows the card's title, cost and text, and is clicked through the button on
/// its own object, which is named after the card's title.
/// </summary>
[RequireComponent(typeof(GameUISelectableButton))]
public class CardUI : MonoBehaviour, ICardUI, IDraftableUI, IDataView<CardUI.StateParams>
{
	public enum CardUIState
	{
		Hand,
		FaceDown,
		HandDiscardCard,
		HandDuplicateCard,
	}

	public enum MasteryType
	{
		None,
		Mastered,
	}

	public enum EdgeHighlight
	{
		Off,
		Selected,
	}

	public class StateParams
	{
		public CardUIState uiState;
		public CardState cardState;
		public CardStatistics cardStats;
		public MonsterManager monsterManager;
		public HeroManager heroManager;
		public RelicManager relicManager;
		public SaveManager saveManager;
		public MasteryType masteryType;
		public int displayCount;
		public CardUpgradeData upgradeData;
	}

	[SerializeField]
	private TextMeshProUGUI titleLabel;

	[SerializeField]
	private TextMeshProUGUI costLabel;

	[SerializeField]
	private TextMeshProUGUI descriptionLabel;

	private CardState cardState;
	private CardUpgradeData cardUpgrade;
	private bool interactive = true;

	public IGameUIComponent SelectableUI => GetComponent<GameUISelectableButton>();

	/// <summary>
	/// What focusing scales: the card's own object, as nothing else is drawn.
	/// </summary>
	public Transform contentTransform => transform;

	public CardState GetCardState()
	{
		return cardState;
	}

	public CardUpgradeData GetCardUpgrade()
	{
		return cardUpgrade;
	}

	public void SetUIState(CardUIState state)
	{
	}

	public void Set(StateParams data, int index)
	{
		cardUpgrade = data.upgradeData;
		ApplyStateToUI(data.cardState, data.cardStats, data.monsterManager, data.heroManager, data.relicManager, data.saveManager, data.masteryType);
	}

	public void Clear()
	{
		cardState = null;
		cardUpgrade = null;
	}

	/// <summary>
	/// Shows the card as it is now: its title (which also names this object), its cost with every
	/// modifier, and its text.
	/// </summary>
	public void ApplyStateToUI(CardState state, CardStatistics cardStats, MonsterManager monsterManager, HeroManager heroManager, RelicManager relicManager, SaveManager saveManager, MasteryType masteryType, bool cleanupTweens = true, bool resetJuice = false)
	{
		cardState = state;
		name = state.GetTitle();
		titleLabel.SetTextSafe(state.GetTitle());
		costLabel.SetTextSafe(state.GetCost(cardStats, monsterManager, relicManager).ToString());
		descriptionLabel.SetTextSafe(state.GetCardText(cardStats, saveManager));
	}

	public void SetEdgeFxActive(EdgeHighlight highlight)
	{
	}

	public void SetTooltipSide(TooltipSide side)
	{
	}

	public void ResetFocus()
	{
	}

	public void SetCardVisibleAndInteractable(bool visible, HandUI handUI = null)
	{
		gameObject.SetActive(visible);
		EnableInteractivity(visible);
	}

	/// <summary>
	/// Played (true) or put back unplayed (false): the card leaves the hand at once, as nothing is
	/// drawn here.
	/// </summary>
	public Tween AnimatePlay(bool played)
	{
		return DOTween.Sequence();
	}

	/// <summary>
	/// The glow of an enhanced card; nothing is drawn here.
	/// </summary>
	public void ShowEnhanceFX()
	{
	}

	public bool IsCardInteractable()
	{
		return interactive;
	}

	public void EnableInteractivity(bool isInteractive = true)
	{
		interactive = isInteractive;
		GetComponent<GameUISelectableButton>().interactable = isInteractive;
	}

	public bool ShouldUseTargetingSpline()
	{
		return cardState != null && cardState.DoesAnyEffectTarget(TargetMode.DropTargetCharacter);
	}

	public Vector3 GetTargetingSplineOriginPosition()
	{
		return transform.position;
	}

	public Transform GetTransform()
	{
		return transform;
	}
}
