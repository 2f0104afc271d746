public static class CharacterTriggerExtensions
{
	/// <summary>
	/// Triggers fired when the room's moon phase changes.
	/// </summary>
	public static bool GetIsMoonPhaseShiftTrigger(this CharacterTriggerData.Trigger trigger)
	{
		switch (trigger)
		{
			case CharacterTriggerData.Trigger.OnMoonLit:
			case CharacterTriggerData.Trigger.OnMoonShade:
			case CharacterTriggerData.Trigger.OnMoonlitLost:
			case CharacterTriggerData.Trigger.OnMoonshadeLost:
				return true;
			default:
				return false;
		}
	}
}
