/*
 * Coroutine run for the room after combat, with the core managers.
 */
using System.Collections;

public interface IRoomStatePostCombatModifier : IRoomStateModifier
{
	IEnumerator PostCombat(RoomState room, ICoreGameManagers coreGameManagers);
}
