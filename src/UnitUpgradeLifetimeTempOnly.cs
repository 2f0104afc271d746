/// <summary>
/// Subset of upgrade lifetimes that are temporary only, with the same values 0 and 1 as
/// UnitUpgradeLifetime's first two members.
/// </summary>
public enum UnitUpgradeLifetimeTempOnly {
    TemporaryUntilEndOfBattle,
    TemporaryUntilUnitDeath
}
