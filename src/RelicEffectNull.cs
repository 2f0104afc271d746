/// <summary>
/// Effect with no behavior; its only member returns PropDescriptions.DisplayNone for the inspector.
/// </summary>
public sealed class RelicEffectNull : RelicEffectBase {
    public override PropDescriptions CreateEditorInspectorDescriptions()
    {
        return PropDescriptions.DisplayNone;
    }
}
