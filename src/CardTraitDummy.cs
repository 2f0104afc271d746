/// <summary>
/// Holds the place of a trait an upgrade took away, so that trait positions stay aligned with
/// the card data. It has no text and no effect.
/// </summary>
public sealed class CardTraitDummy : CardTraitState
{
	public override string GetCardText()
	{
		return string.Empty;
	}

	public override string GetCurrentEffectText(CardStatistics cardStatistics, SaveManager saveManager, RelicManager relicManager)
	{
		return string.Empty;
	}

	public override string GetCardSupplementalText()
	{
		return string.Empty;
	}

	public override bool GetEffectTextSuppressed()
	{
		return true;
	}
}
