/// <summary>
/// Mastery criterion that reports its unlock state, its instructions, and its progress toward a
/// target count.
/// </summary>
public interface IUnlockedMasteryCriteria {
    bool IsUnlocked();
    string GetUnlockInstructions();
    string GetProgressString();
    int GetTargetUnlockCount();
    int GetCurrentCount();
}
