/// <summary>
/// Scoring events by battle tier and result; wins split by damage or no damage, and NONE is -1.
/// </summary>
public enum ScoreEvent {
    NONE = -1,
    NormalBattleWithDamage = 0,
    NormalBattleNoDamage = 1,
    HardBattleWithDamage = 2,
    HardBattleNoDamage = 3,
    BossBattleWithDamage = 4,
    BossBattleNoDamage = 5,
    Victory = 6,
    NormalBattleLoss = 7,
    HardBattleLoss = 8,
    BossBattleLoss = 9
}
