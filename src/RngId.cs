/// <summary>
/// Names random number sources by purpose, for example Master, spawning, card draw, battle and
/// merchant. They are numbered implicitly, with CardEffects last at 19.
/// </summary>
public enum RngId {
    Master,
    NonDeterministic,
    SetupRun,
    Spawning,
    Chatter,
    CardDraw,
    Battle,
    BossActions,
    Merchant,
    StoryEvents,
    Rewards,
    Trials,
    BossGeneration,
    BattleTest,
    AutoselectTrainPath,
    HellforgedShardEnemy,
    Preview,
    MonsterCardPlayOrder,
    SkipDraw,
    CardEffects
}
