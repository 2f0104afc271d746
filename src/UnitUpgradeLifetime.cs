/// <summary>
/// How long a unit upgrade lasts: until the battle ends, until the unit dies, or permanently.
/// </summary>
public enum UnitUpgradeLifetime {
    TemporaryUntilEndOfBattle,
    TemporaryUntilUnitDeath,
    Permanent
}
