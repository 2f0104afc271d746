/// <summary>
/// The actions a boss takes during its attack phases.
/// </summary>
public sealed class BossActionData : GameData
{
}
