public static class CardPlayerActionState
{
	/// <summary>
	/// Equipment slots a unit starts with.
	/// </summary>
	public const int UNIT_EQUIPMENT_SLOTS = 1;
	public const int MAX_EQUIPMENT_ALLOWED = 3;
}
