/// <summary>
/// Effect whose only member returns PropDescriptions.DisplayNone for the editor inspector.
/// </summary>
public sealed class RelicEffectNoRespiteWaves : RelicEffectBase, INoRespiteRelicEffect
{
    public override PropDescriptions CreateEditorInspectorDescriptions()
    {
        return PropDescriptions.DisplayNone;
    }
}
