/// <summary>
/// Room modifier that, for the single trigger named in its data, reports the data's int parameter
/// as the trigger count change, and returns 0 for every other trigger. Both values are fixed when
/// Initialize runs.
/// </summary>
public class RoomStateModifyTriggerCount : RoomStateModifierBase, IRoomStateTriggerCountModifier, IRoomStateModifier, ILocalizationParamInt, ILocalizationParameterContext
{
	private CharacterTriggerData.Trigger trigger;

	private int triggerCountModification;

	public int GetTriggerCountModification(CharacterTriggerData.Trigger testTrigger)
	{
		if (testTrigger == trigger)
		{
			return triggerCountModification;
		}
		return 0;
	}

	public override void Initialize(RoomModifierData setRoomModifierData, ICoreGameManagers coreGameManagers)
	{
		base.Initialize(setRoomModifierData, coreGameManagers);
		trigger = setRoomModifierData.GetParamTrigger();
		triggerCountModification = setRoomModifierData.GetParamInt();
	}
}
