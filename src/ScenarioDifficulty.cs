/// <summary>
/// Scenario difficulty tiers: Normal is 0, Hard 1 and Boss 2.
/// </summary>
public enum ScenarioDifficulty {
    Normal,
    Hard,
    Boss
}
