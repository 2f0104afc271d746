/// <summary>
/// Short names for the status effect data's enums.
/// </summary>
public static class StatusEffect
{
	public static class DisplayCategory
	{
		public const StatusEffectData.DisplayCategory Positive = StatusEffectData.DisplayCategory.Positive;
	}
}
