/// <summary>
/// Names of relic effect parameter fields. Each trailing comment records the member's implicit
/// integer value, from 0 to 45.
/// </summary>
public enum RelicEffectFieldNames
{
    ParamSourceTeam, // 0
    ParamUseIntRange, // 1
    ParamInt, // 2
    ParamInt2, // 3
    ParamFloat, // 4
    ParamMinInt, // 5
    ParamMaxInt, // 6
    ParamString, // 7
    ParamBool, // 8
    ParamBool2, // 9
    ParamBool3, // 10
    ParamCardType, // 11
    ParamCardPool, // 12
    ParamRandomChampionPool, // 13
    ParamTrigger, // 14
    ParamTargetMode, // 15
    ParamCharacterSubtype, // 16
	/// <summary>
	/// The value comes from declaration order, so inserting a name anywhere but the end shifts
	/// every later value and makes its trailing comment wrong.
	/// </summary>
	ParamExcludeCharacterSubtypes, // 17
    ParamRelic, // 18 
    ParamCardUpgradeData, // 19
    ParamCardFilter, // 20
    ParamCardFilterSecondary, // 21
    ParamEnhancerPool, // 22
    ParamCardSetBuilder, // 23
    ParamCharacters, // 24
    ParamCharacterSubstitution, // 25
    /// <summary>
    /// ParamStatusEffects is 26 only because it sits in the 27th position; it has no explicit
    /// number.
    /// </summary>
    ParamStatusEffects, //26
    Triggers, // 27
    CardTriggers, // 28
    ParamCardEffects, // 29
    Traits, // 30
    ExcludedTraits, //31
    ParamSpecialCharacterType, //32
    ParamRoomData, // 33
    ParamReward, //34
    ParamReward2, // 35
    ParamGrantableReward, //36
    ParamRarityTicketType, // 37
    ParamRarityMultipliers, // 38
    SourceCardTraitParam, // 39
    TargetCardTraitParam, // 40
    AppliedVfx, // 41
    RelicScalingCount, // 42
    ParamCardRarityType, // 43
    ParamMerchantList, // 44
	/// <summary>
	/// ParamCovenant is last at 45; new names added after it keep all existing values unchanged.
	/// </summary>
	ParamCovenant // 45
}
