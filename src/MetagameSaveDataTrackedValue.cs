public static class MetagameSaveDataTrackedValue
{
    public static readonly EnumValuesCache<MetagameSaveData.TrackedValue> EnumValues = new EnumValuesCache<MetagameSaveData.TrackedValue>();

    /// <summary>
    /// None and the true final boss milestone never show progress; every other tracked value does
    /// by default.
    /// </summary>
    public static bool ShouldDisplayProgress(this MetagameSaveData.TrackedValue trackedValue)
    {
        switch (trackedValue)
        {
            case MetagameSaveData.TrackedValue.None:
            case MetagameSaveData.TrackedValue.DefeatedTrueFinalBoss:
                return false;
        }
        return true;
    }

    /// <summary>
    /// Every tracked value but None is capped during the first-time tutorial; new values are
    /// capped unless listed here.
    /// </summary>
    public static bool ShouldFtueCapProgress(this MetagameSaveData.TrackedValue trackedValue)
    {
        switch (trackedValue)
        {
            case MetagameSaveData.TrackedValue.None:
                return false;
        }
        return true;
    }
}
