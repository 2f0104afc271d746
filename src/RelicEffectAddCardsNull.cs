/// <summary>
/// Card-adding relic effect that only exposes a card pool in the editor; its pool feeds just the
/// inherited tooltip lists.
/// </summary>
[RelicEffectGroup(RelicEffectFieldGroup.CardAddGiveRemove)]
public sealed class RelicEffectAddCardsNull : RelicEffectAddCardBase {
    #region Public API ~

    public override PropDescriptions CreateEditorInspectorDescriptions() {
        var builder = new PropDescriptionBuilder();
        builder.Add(RelicEffectFieldNames.ParamCardPool, "Card Pool");
        return builder.Build();
    }

    #endregion
}
