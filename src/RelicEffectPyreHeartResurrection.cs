/// <summary>
/// Tracks pyre resurrection through a per-run flag in RelicPersistentState: IsResurrectionAllowed
/// is true until MarkResurrected sets that flag. The health to restore is a ParamFloat fraction
/// between 0 and 1 according to its inspector description, for example 0.5 for half.
/// </summary>
public sealed class RelicEffectPyreHeartResurrection : RelicEffectBase, IPyreDeathResurrect
{
    public float HealthResurrectionPercentage { get; private set; }
    
    public override PropDescriptions CreateEditorInspectorDescriptions()
    {
        return new PropDescriptions
        {
            [RelicEffectFieldNamesHelper.GetFieldName(RelicEffectFieldNames.ParamFloat)]
                = new PropDescription("Health Restore Percentage", "A value between 0 and 1 (0.5 is 50%)")
        };
    }
    
    public override void Initialize(RelicState relicState, RelicData srcRelicData, RelicEffectData relicEffectData)
    {
        base.Initialize(relicState, srcRelicData, relicEffectData);
        HealthResurrectionPercentage = relicEffectData.GetParamFloat();
    }

    public bool IsResurrectionAllowed(SaveManager saveManager)
    {
        return !saveManager.GetRelicPersistentState().HasPyreResurrectionTriggeredThisRun();
    }

    public void MarkResurrected(SaveManager saveManager)
    {
        saveManager.GetRelicPersistentState().SetPyreResurrectionTriggeredThisRun();
    }
}
