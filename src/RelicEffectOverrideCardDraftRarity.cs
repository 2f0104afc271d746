/// <summary>
/// Forces a configured card rarity on drafts, reading ParamCardRarityType from the source effect
/// data on every call instead of caching it at initialization.
/// </summary>
public sealed class RelicEffectOverrideCardDraftRarity : RelicEffectBase, IOverrideDraftRarityRelicEffect
{
    public override PropDescriptions CreateEditorInspectorDescriptions()
    {
        return new PropDescriptions
        {
            [RelicEffectFieldNamesHelper.GetFieldName(RelicEffectFieldNames.ParamCardRarityType)]
                = new PropDescription("Rarity Override", "The rarity level to force on drafts")
        };
    }

    public CollectableRarity GetRarityOverride()
    {
        return SourceRelicEffectData.GetParamCardRarityType();
    }
}
