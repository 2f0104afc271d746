using UnityEngine;

public class DeckScreen : UIScreen
{
	public override ScreenName GetScreenName()
	{
		return ScreenName.Deck;
	}

	public enum Mode
	{
		Default,
		SpellMergeSelection,
	}

	public class AdditionalUpgrade
	{
		public CardUpgradeData upgradeData;
	}

	public class CardInfo
	{
		public CardState cardState;
	}
}
