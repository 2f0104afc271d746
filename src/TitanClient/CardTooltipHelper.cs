namespace TitanClient.Scripts.Data.Code.Tooltips
{
	/// <summary>
	/// Tooltip text for a card that an effect creates: its name, then its body text, read from the
	/// card state when there is one so that upgrades show.
	/// </summary>
	public static class CardTooltipHelper
	{
		public static string GetTooltipContentForGeneratedCard(CardData cardData, CardState cardState, SaveManager saveManager, bool includeName)
		{
			if (cardData == null)
			{
				return string.Empty;
			}
			string body = cardState != null ? cardState.GetCardText(null, saveManager) : string.Empty;
			if (!includeName)
			{
				return body;
			}
			string title = cardState != null ? cardState.GetTitle() : cardData.GetName();
			return string.IsNullOrEmpty(body) ? title : $"{title}: {body}";
		}
	}
}
