/// <summary>
/// What the boss outside the train will do on its next action: the room it moves to.
/// </summary>
public class BossActionState
{
	private readonly int targetRoomIndex;

	public BossActionState(int targetRoomIndex)
	{
		this.targetRoomIndex = targetRoomIndex;
	}

	public int GetTargetRoomIndex()
	{
		return targetRoomIndex;
	}
}
