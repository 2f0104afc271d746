using System.Collections;
using LansaLix;
using UnityEngine;

/// <summary>
/// The train's rooms on screen: which room is selected (the player moves the selection with the up
/// and down buttons, which the game screen hands on), and the units' places in each room.
/// Nothing moves on screen, so each centering is done at once.
/// </summary>
public class RoomUI : MonoBehaviour, IClient
{
	[SerializeField]
	private GameUISelectableButton roomUpButton;

	[SerializeField]
	private GameUISelectableButton roomDownButton;

	private RoomManager roomManager;
	private bool scrollingEnabled = true;

	public bool SetSelectedRoomCalled { get; private set; }

	private void Start()
	{
		DepInjector.AddClient(this);
	}

	private void OnDestroy()
	{
		DepInjector.Remove<RoomUI>(this);
	}

	public void NewProviderAvailable(IProvider newProvider)
	{
		DepInjector.MapProvider(newProvider, ref roomManager);
	}

	public void NewProviderFullyInstalled(IProvider newProvider)
	{
	}

	public void ProviderRemoved(IProvider removeProvider)
	{
		DepInjector.UnmapProvider(removeProvider, ref roomManager);
	}

	public int GetSelectedRoom()
	{
		return roomManager != null ? roomManager.GetSelectedRoom() : -1;
	}

	/// <summary>
	/// Selects the room at once; the returned coroutine is the scroll to it, which callers may wait
	/// for.
	/// </summary>
	public Coroutine SetSelectedRoom(int roomIndex, bool scroll = true)
	{
		SetSelectedRoomCalled = true;
		roomManager.SetSelectedRoom(roomIndex);
		return StartCoroutine(ScrollToSelectedRoom());
	}

	private IEnumerator ScrollToSelectedRoom()
	{
		yield break;
	}

	public void ClearSelectedRoom()
	{
		roomManager.SetSelectedRoom(-1);
	}

	public void ResetSelectedRoomCalled()
	{
		SetSelectedRoomCalled = false;
	}

	public void EnableScrolling()
	{
		scrollingEnabled = true;
	}

	public void DisableScrolling()
	{
		scrollingEnabled = false;
	}

	/// <summary>
	/// The up and down buttons move the selection one room, within the train.
	/// </summary>
	public bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
	{
		int step = roomUpButton.TryTrigger(mapping, triggeredUI, triggeredMappingID) ? 1 : roomDownButton.TryTrigger(mapping, triggeredUI, triggeredMappingID) ? -1 : 0;
		if (step == 0)
		{
			return false;
		}
		int target = GetSelectedRoom() + step;
		if (scrollingEnabled && target >= 0 && target < roomManager.GetNumRooms())
		{
			SetSelectedRoom(target, false);
		}
		return true;
	}

	public IEnumerator CenterCharacters(RoomState room, bool animate, bool instant, bool ignoreDying = false)
	{
		yield break;
	}

	public IEnumerator CenterCharactersAfterRoomCombatDone(RoomState room)
	{
		yield break;
	}

	public void SetRoomIsDestroyed(bool destroyed, RoomState room)
	{
	}

	public IEnumerator ShowRoomAttachmentTriggeredVFX(RoomState room, VfxAtLoc vfx)
	{
		yield break;
	}
}
