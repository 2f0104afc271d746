/*
 * Purges starter deck cards that match either of two card filters, both captured from the effect
 * data at initialization.
 */
using LansaLix.Logging;

public sealed class RelicEffectPurgeStarterDeckMatchingFilter : RelicEffectBase, IPurgeDeckRelicEffect
{
    private CardUpgradeMaskData _cardFilter;
    private CardUpgradeMaskData _cardFilterSecondary;
    
    public override PropDescriptions CreateEditorInspectorDescriptions()
    {
        return new PropDescriptions
        {
            [RelicEffectFieldNamesHelper.GetFieldName(RelicEffectFieldNames.ParamCardFilter)]
                = new PropDescription("Cards To Purge"),
            [RelicEffectFieldNamesHelper.GetFieldName(RelicEffectFieldNames.ParamCardFilterSecondary)]
                = new PropDescription("Cards To Purge 2", "If a card matches either filter, it will be purged")
        };
    }

    public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
    {
        base.Initialize(relicState, relicData, relicEffectData);
        _cardFilter = relicEffectData.GetParamCardFilter();
        _cardFilterSecondary = relicEffectData.GetParamCardFilterSecondary();
    }

    public void PurgeStarterDeck(RelicEffectParams relicEffectParams)
    {
        // The primary filter is required: without it an assertion is logged and no card is
        // removed, even when a secondary filter is set.
        Log.Assert(_cardFilter != null, LogGroups.Gameplay, "Must set Cards To Filter on RelicEffectPurgeStarterDeckMatchingFilter");
        if (_cardFilter != null)
        {
            RelicManager relicManager = relicEffectParams.relicManager;
            // A card is removed if the primary filter matches or the secondary one does. A null
            // secondary filter counts as no match, so only the primary applies. The relic manager
            // is read once and shared by every filter call.
            relicEffectParams.saveManager.GetDeckState().RemoveAll(cardState =>
                _cardFilter.FilterCard(cardState, relicManager) ||
                (_cardFilterSecondary?.FilterCard(cardState, relicManager) ?? false)
            );
        }
    }
}
