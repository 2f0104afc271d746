/// <summary>
/// What a card trigger hands to its trigger effects.
/// </summary>
public sealed class CardTriggerEventParams
{
	public CardState playedCard;
}
