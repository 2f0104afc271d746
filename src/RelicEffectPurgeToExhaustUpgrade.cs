/// <summary>
/// Effect with no behavior of its own; its only member returns PropDescriptions.DisplayNone.
/// </summary>
public class RelicEffectPurgeToExhaustUpgrade : RelicEffectBase
{
    public override PropDescriptions CreateEditorInspectorDescriptions()
    {
        return PropDescriptions.DisplayNone;
    }
}
