using DG.Tweening;
using LansaLix;
using UnityEngine;

/// <summary>
/// One upgrade offered for a champion: the champion's card as the upgrade leaves it, named after the
/// upgrade and clicked to choose it. A choice made for the list at run time shows its card on its own
/// object.
/// </summary>
[RequireComponent(typeof(CardUI))]
public class UpgradeCardChoiceItem : MonoBehaviour, IDataView<ChampionUpgradeScreen.UpgradeData>
{
	public CardUI cardUI;

	[System.NonSerialized]
	public ChampionUpgradeScreen.UpgradeData upgradeData;

	private bool focused;

	private void Awake()
	{
		if (cardUI == null)
		{
			cardUI = GetComponent<CardUI>();
		}
	}

	public IGameUIComponent SelectableUI => cardUI.SelectableUI;

	public bool interactable
	{
		get => cardUI.IsCardInteractable();
		set => cardUI.EnableInteractivity(value);
	}

	public void Set(ChampionUpgradeScreen.UpgradeData data, int index)
	{
		upgradeData = data;
		cardUI.gameObject.SetActive(true);
		cardUI.Set(new CardUI.StateParams
		{
			uiState = CardUI.CardUIState.Hand,
			cardState = data.postCardState,
			saveManager = data.saveManager,
		}, index);
		cardUI.name = data.upgradeState.GetAssetName();
		cardUI.EnableInteractivity(true);
	}

	public void Clear()
	{
		upgradeData = null;
		cardUI.Clear();
		cardUI.gameObject.SetActive(false);
	}

	public bool WasCardTriggered(IGameUIComponent triggeredUI)
	{
		return triggeredUI != null && upgradeData != null && triggeredUI.IsGameUIComponent(cardUI);
	}

	public void SetFocused(bool focused)
	{
		this.focused = focused;
		cardUI.SetEdgeFxActive(focused ? CardUI.EdgeHighlight.Selected : CardUI.EdgeHighlight.Off);
	}

	/// <summary>
	/// The glow over the card as the upgrade lands; nothing is drawn here.
	/// </summary>
	public Tween GetUpgradeVFXSequence()
	{
		return DOTween.Sequence();
	}
}
