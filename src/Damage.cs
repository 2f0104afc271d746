/// <summary>
/// Classifies damage types for trigger rules. Every type except Poison and Spikes fires on-attacked
/// statuses, while only DirectAttack, Splash and Trample are compatible with on-attacking triggers.
/// </summary>
public static class Damage
{
    public static bool CheckTypeTriggersOnAttackedStatuses(Damage.Type damageType)
    {
        return damageType != Damage.Type.Poison && damageType != Damage.Type.Spikes;
    }

    public static bool CheckTypeCompatibleWithOnAttackingTrigger(Damage.Type damageType)
    {
        return damageType == Damage.Type.DirectAttack || damageType == Damage.Type.Splash || damageType == Damage.Type.Trample;
    }

    public enum Type
    {
        Default,
        Spikes,
        Poison,
        TowerHeart,
        DirectAttack,
        Splash,
        Trample,
        CorruptPoison,
        Decay,
        Corruption,
        SpellOverflow
    }
}
