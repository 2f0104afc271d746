/*
 * Holds a magic power multiplier, read from the effect's ParamInt at initialization and returned
 * by GetMagicPowerMultiplier, and reports itself as applying only to monster spells.
 */
using LansaLix.Logging;

public sealed class RelicEffectMultiplyMagicPower : RelicEffectBase, ICardModifierRelicEffect, IMultiplyMagicPowerRelicEffect
{
    private int powerModifier;

    public override bool CanApplyInPreviewMode => true;

    public override PropDescriptions CreateEditorInspectorDescriptions()
    {
        return new PropDescriptions
        {
            [RelicEffectFieldNamesHelper.GetFieldName(RelicEffectFieldNames.ParamInt)]
                = new PropDescription("Power Multiplier")
        };
    }

    public override void Initialize(RelicState relicState, RelicData srcRelicData, RelicEffectData relicEffectData)
    {
        base.Initialize(relicState, srcRelicData, relicEffectData);
        powerModifier = relicEffectData.GetParamInt();
    }

    public int GetMagicPowerMultiplier()
    {
        return powerModifier;
    }

    /// <summary>
    /// Changes nothing on the card; it returns true for monster spells and false for every other
    /// card type.
    /// </summary>
    public bool ApplyCardStateModifiers(CardState cardState, RelicManager relicManager, SaveManager saveManager, CardManager cardManager)
    {
        if (cardState.GetCardType() == CardType.MonsterSpell)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Supplies no tooltip: both strings are empty and the result is false.
    /// </summary>
    public bool GetTooltip(out string title, out string body)
    {
        title = string.Empty;
        body = string.Empty;
        return false;
    }
}
