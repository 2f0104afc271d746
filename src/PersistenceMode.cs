using System;

/// <summary>
/// Serialized by Unity as an integer, so order matters.
/// </summary>
[Serializable]
public enum PersistenceMode
{
    SingleRun,
    SingleBattle
}
