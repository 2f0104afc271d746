/// <summary>
/// Mastery frame styles; None is -1, below Default at 0, and Prismatic is 4.
/// </summary>
public enum MasteryFrameType : int {
    None = -1,
    Default = 0,
    Metallic = 1,
    Pyre = 2,
    HeavenThrone = 3,
    Prismatic = 4
}
