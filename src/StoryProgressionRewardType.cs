/// <summary>
/// Rewards for story progress: unlocking challenge runs, crew, the true final boss or cosmetics.
/// </summary>
public enum StoryProgressionRewardType
{
    None,
    UnlockChallengeRuns,
    UnlockCrew,
    UnlockTrueFinalBoss,
    UnlockCosmetic
}
