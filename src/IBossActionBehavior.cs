/*
 * Boss action contract: it is set up from action data, checks whether it can execute, and picks a
 * room using the visited room record.
 */
using System.Collections.Generic;

public interface IBossActionBehavior
{
	void Setup(BossActionData actionData);

	bool CanExecute(RoomManager roomManager);

	int SelectRoom(RoomManager roomManager, List<int> visitedRoomRecord, bool firstSelection, int currentRoomIndex);
}
