/// <summary>
/// Localizes the text of a card, an upgrade, a trigger or a room modifier: its parameters take the
/// values of its effects as they stand in the current run and on the given character and card.
/// </summary>
public sealed class CardEffectLocalizationContext : ILocalizationParameterContext
{
	private readonly ILocalizationEffectPower effectPower;
	private readonly CharacterState characterContext;
	private readonly CardState cardContext;

	public CardEffectLocalizationContext(ILocalizationEffectPower effectPower, CharacterState characterContext, CardState cardContext)
	{
		this.effectPower = effectPower;
		this.characterContext = characterContext;
		this.cardContext = cardContext;
	}

	public TranslationToken ParseLocalizationParameter(string param)
	{
		return effectPower?.ParseLocalizationParameter(param);
	}

	public string GetLocalizationParameterValue(TranslationToken token)
	{
		AllGameManagers managers = AllGameManagers.Instance;
		return effectPower.GetLocalizationParameterValue(token, managers?.GetRelicManager(), managers?.GetSaveManager(), characterContext, cardContext);
	}

	public int? GetLocalizationParameterPluralAmount(TranslationToken token)
	{
		AllGameManagers managers = AllGameManagers.Instance;
		return effectPower.GetLocalizationParameterPluralAmount(token, managers?.GetRelicManager(), managers?.GetSaveManager(), characterContext, cardContext);
	}
}
