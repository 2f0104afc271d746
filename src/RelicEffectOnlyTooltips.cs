/*
 * Supplies a character for tooltips, taken from the effect's ParamCharacters list, which is
 * captured at initialization.
 */
using System.Collections.Generic;

public sealed class RelicEffectOnlyTooltips : RelicEffectBase,
    ICharacterGeneratingRelicEffect
{
    private List<CharacterData> paramCharacters;

    public override PropDescriptions CreateEditorInspectorDescriptions()
    {
        return new PropDescriptions
        {
            [RelicEffectFieldNamesHelper.GetFieldName(RelicEffectFieldNames.ParamCharacters)]
                = new PropDescription("Tooltip Character")
        };
    }
    
    public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
    {
        base.Initialize(relicState, relicData, relicEffectData);
        paramCharacters = relicEffectData.GetParamCharacters();
    }

    /// <summary>
    /// Asks for the entry at index 0 through GetValueOrDefault; any further configured characters
    /// are not used.
    /// </summary>
    public CharacterData GetGeneratedCharacterDataForTooltip()
    {
        return paramCharacters.GetValueOrDefault(0);
    }
}
