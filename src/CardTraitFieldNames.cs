/// <summary>
/// Sixteen names of card trait parameter fields, numbered 0 to 15 in declared order.
/// </summary>
public enum CardTraitFieldNames
{
	ParamStr,
	ParamInt,
	ParamInt2,
	ParamInt3,
	ParamFloat,
	ParamSubtype,
	ParamStatusEffects,
	ParamUseScalingParams,
	ParamTrackedValue,
	ParamCardType,
	ParamEntryDuration,
	ParamCardUpgradeData,
	ParamTeamType,
	ParamBool,
	ParamDescription,
	paramCardData
}
