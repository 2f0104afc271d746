/// <summary>
/// Listener told which relic state, and which of its effects, triggered.
/// </summary>
public interface IRelicNotifications
{
	void RelicTriggeredNotification(RelicState relicState, IRelicEffect relicEffect);
}
