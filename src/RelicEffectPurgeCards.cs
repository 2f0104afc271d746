/// <summary>
/// On acquisition, removes a configured number of random cards from the deck through the save
/// manager, and formats that count into its activated description.
/// </summary>
public sealed class RelicEffectPurgeCards : RelicEffectBase, IRelicAcquireRelicEffect
{
    private int _cardCount;
    
    public override PropDescriptions CreateEditorInspectorDescriptions()
    {
        return new PropDescriptions
        {
            [RelicEffectFieldNamesHelper.GetFieldName(RelicEffectFieldNames.ParamInt)]
                = new PropDescription("Num Cards To Purge")
        };
    }
    
    public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
    {
        base.Initialize(relicState, relicData, relicEffectData);
        _cardCount = relicEffectData.GetParamInt();
    }

    public override string GetActivatedDescription()
    {
        string key = _srcRelicData.GetRelicActivatedKey();
        // Returns an empty string when the activated key has no translation. Otherwise the count
        // fills the localized text's {0} slot, for example 2.
        if (!key.HasTranslation())
        {
            return string.Empty;
        }
        return string.Format(key.Localize(), _cardCount);
    }

    public void OnRelicAcquired(RelicEffectParams relicEffectParams)
    {
        if (relicEffectParams.saveManager != null)
        {
            relicEffectParams.saveManager.RemoveRandomCardsFromDeck(_cardCount, RngId.Battle, true);
        }
    }

    public void OnRelicRemoved(RelicEffectParams relicEffectParams) {}
}
