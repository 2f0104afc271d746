/// <summary>
/// Room modifier returning a count change for the trigger it is asked about.
/// </summary>
public interface IRoomStateTriggerCountModifier : IRoomStateModifier
{
	int GetTriggerCountModification(CharacterTriggerData.Trigger testTrigger);
}
