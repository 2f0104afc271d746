/// <summary>
/// The unit's other status effects count double: those shown as a buff or a debuff, not the
/// persistent or hidden ones, nor duality itself.
/// </summary>
public sealed class StatusEffectDualityState : StatusEffectState
{
	public const string StatusEffectId = "duality";

	public static bool IsStatusEffectedByDuality(string statusId, StatusEffectManager statusEffectManager)
	{
		if (statusId == StatusEffectId || statusEffectManager == null)
		{
			return false;
		}
		StatusEffectData data = statusEffectManager.GetStatusEffectDataById(statusId, true);
		return data != null && data.IsStackable() && !data.IsHidden() && data.GetDisplayCategory() != StatusEffectData.DisplayCategory.Persistent;
	}
}
