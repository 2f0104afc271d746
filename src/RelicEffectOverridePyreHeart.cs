/*
 * Stores a replacement pyre heart character taken from the effect's ParamCharacters and hands it
 * out through a try-get accessor.
 */
using System.Collections.Generic;

public sealed class RelicEffectOverridePyreHeart : RelicEffectBase
{
    private CharacterData _pyreHeartCharacterData;

    public override PropDescriptions CreateEditorInspectorDescriptions()
    {
        return new PropDescriptions
        {
            [RelicEffectFieldNamesHelper.GetFieldName(RelicEffectFieldNames.ParamCharacters)]
                = new PropDescription("Replacement pyre heart")
        };
    }

    public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
    {
        base.Initialize(relicState, relicData, relicEffectData);
        List<CharacterData> paramCharacters = relicEffectData.GetParamCharacters();
        // Only the first listed character is used; an empty list leaves the field null.
        _pyreHeartCharacterData = paramCharacters.Count > 0 ? paramCharacters[0] : null;
    }

    /// <summary>
    /// Returns true only when a character was configured; value is null when false.
    /// </summary>
    public bool TryGetCharacterData(out CharacterData value) {
        bool result = _pyreHeartCharacterData != null;
        value = _pyreHeartCharacterData;
        return result;
    }
}
