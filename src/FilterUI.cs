using LansaLix;
using UnityEngine;

/// <summary>
/// The view of one logbook filter; it tells its listeners when the player changes the filter.
/// </summary>
public abstract class FilterUI : MonoBehaviour
{
	public Signal FilterChangedSignal { get; } = new Signal();

	public Filter Filter { get; protected set; }

	public abstract bool IsActive { get; }

	public abstract IGameUIComponent GetDefaultGameUISelectable();

	public virtual bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
	{
		return false;
	}

	public virtual void Clear()
	{
		FilterChangedSignal.Dispatch();
	}
}
