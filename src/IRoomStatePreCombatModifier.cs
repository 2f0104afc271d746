/*
 * Coroutine run before combat; a flag says whether previews also run it.
 */
using System.Collections;

public interface IRoomStatePreCombatModifier : IRoomStateModifier
{
	bool CanApplyInPreviewMode { get; }

	IEnumerator PreCombat(RoomState room, ICoreGameManagers coreGameManagers);
}
