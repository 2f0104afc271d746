using System.Collections.Generic;

public sealed partial class PlayerManager
{
	/// <summary>
	/// Moon phases (MoonPhase values) waiting for the units to take them into their moon phase mask
	/// (CharacterState.UpdateMoonPhaseUnderstanding).
	/// </summary>
	private readonly Queue<int> pendingMoonPhaseMasks = new Queue<int>();

	public void QueueMoonPhaseMask(MoonPhase moonPhase)
	{
		pendingMoonPhaseMasks.Enqueue((int)moonPhase);
	}

	public bool TryPopupMoonPhaseMask(out IntReference moonPhase)
	{
		if (pendingMoonPhaseMasks.Count == 0)
		{
			moonPhase = null;
			return false;
		}
		moonPhase = new IntReference(pendingMoonPhaseMasks.Dequeue());
		return true;
	}
}
