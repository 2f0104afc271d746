/*
 * Wraps a CharacterSubstitution read from the effect data at initialization, answering
 * substitution lookups through it and offering it to collectors of substitutions.
 */
using System.Collections.Generic;

public sealed class RelicEffectOnSpawnHeroSubstitution : RelicEffectBase {
    private CharacterSubstitution _characterSubstitution;

    public override PropDescriptions CreateEditorInspectorDescriptions()
    {
        return new PropDescriptions
        {
            [RelicEffectFieldNamesHelper.GetFieldName(RelicEffectFieldNames.ParamCharacterSubstitution)]
                = new PropDescription("Substitution")
        };
    }

    public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
    {
        base.Initialize(relicState, relicData, relicEffectData);
        _characterSubstitution = relicEffectData.GetParamCharacterSubstitution();
    }

    /// <summary>
    /// Without a configured substitution this returns false with value null; otherwise the result
    /// and value come from the substitution's own lookup.
    /// </summary>
    public bool TryGetSubstitution(CharacterData characterToSubstitute, out CharacterData value) {
        value = null;
        return _characterSubstitution?.TryGetSubstitution(characterToSubstitute, out value) ?? false;
    }

    /// <summary>
    /// Adds nothing when no substitution is configured, so collectors never receive null from this
    /// effect.
    /// </summary>
    public override void CollectCharacterSubstitutions(ICollection<CharacterSubstitution> collected) {
        if (_characterSubstitution != null) {
            collected.Add(_characterSubstitution);
        }
    }
}
