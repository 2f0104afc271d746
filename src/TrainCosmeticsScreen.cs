/*
 * Builds buttons at runtime for the train floors and the unlocked room cosmetics, then routes
 * input to them. Initialize rebuilds both sets from the save once the save manager is mapped, and
 * subscribes to the save's equip signal until the screen goes inactive. A floor press selects the
 * floor and refreshes the labels. A room press writes the room for the selected floor into the
 * metagame save without refreshing; the labels update when HandleCosmeticEquipped runs on that
 * signal.
 */
using System.Collections.Generic;
using System.Linq;
using LansaLix;
using TMPro;
using UnityEngine;

/// <summary>
/// The train's rooms: each floor with the room it wears, and the rooms the player has unlocked. A
/// floor's button (floor1...) chooses the floor, and a room's button, named after the room, puts that
/// room on it; the metagame save keeps the choice.
/// </summary>
public class TrainCosmeticsScreen : UIScreen
{
	[SerializeField]
	private Transform floorRoot;

	[SerializeField]
	private Transform roomRoot;

	[SerializeField]
	private GameUISelectableButton backButton;

	private SaveManager saveManager;

	private readonly List<GameUISelectableButton> floorButtons = new List<GameUISelectableButton>();

	/// <summary>
	/// Maps each room button to the room it equips; its keys are destroyed and the map cleared on
	/// every Initialize.
	/// </summary>
	private readonly Dictionary<GameUISelectableButton, RoomData> roomButtons = new Dictionary<GameUISelectableButton, RoomData>();

	/// <summary>
	/// Index into floorButtons of the floor that a room press applies to; reset to 0 by Initialize.
	/// </summary>
	private int selectedFloor;

	public override ScreenName GetScreenName()
	{
		return ScreenName.TrainCosmetics;
	}

	public override Hud.State GetHudState()
	{
		return Hud.State.Hidden;
	}

	public override void NewProviderAvailable(IProvider newProvider)
	{
		base.NewProviderAvailable(newProvider);
		DepInjector.MapProvider(newProvider, ref saveManager);
	}

	public override void ProviderRemoved(IProvider removeProvider)
	{
		base.ProviderRemoved(removeProvider);
		DepInjector.UnmapProvider(removeProvider, ref saveManager);
	}

	protected override bool CanInitialize()
	{
		// Initialize reads the save at once, so it must wait until the save manager is mapped.
		return base.CanInitialize() && saveManager != null;
	}

	/// <summary>
	/// The rooms unlocked since the screen last opened are listed too.
	/// </summary>
	protected override void Initialize()
	{
		MetagameSaveData metagameSave = saveManager.GetMetagameSave();
		metagameSave.TrainCosmeticEquippedSignal.AddListener(HandleCosmeticEquipped);
		// Buttons from an earlier opening are destroyed first, so reopening the screen does not
		// duplicate them.
		foreach (GameUISelectableButton button in floorButtons)
		{
			Destroy(button.gameObject);
		}
		floorButtons.Clear();
		foreach (GameUISelectableButton button in roomButtons.Keys)
		{
			Destroy(button.gameObject);
		}
		roomButtons.Clear();
		for (int floorIndex = 0; floorIndex < SaveManager.NumTrainFloors; floorIndex++)
		{
			// Names run from floor1 up; with NumTrainFloors at 3 this makes floor1, floor2 and
			// floor3.
			floorButtons.Add(AddButton(floorRoot, $"floor{floorIndex + 1}"));
		}
		foreach (RoomData roomData in saveManager.GetAllGameData().GetAllRoomData())
		{
			if (metagameSave.HasUnlockedRoomCosmetic(roomData.GetID()))
			{
				GameUISelectableButton button = AddButton(roomRoot, roomData.name);
				button.GetComponent<TextMeshProUGUI>().SetTextSafe(roomData.GetNameKey().Localize());
				roomButtons[button] = roomData;
			}
		}
		selectedFloor = 0;
		Refresh();
	}

	public override void SetScreenActive(bool active)
	{
		// The listener is only removed when Initialize has run and added it.
		if (!active && initialized)
		{
			saveManager.GetMetagameSave().TrainCosmeticEquippedSignal.RemoveListener(HandleCosmeticEquipped);
		}
		base.SetScreenActive(active);
	}

	private static GameUISelectableButton AddButton(Transform parent, string name)
	{
		GameObject buttonObject = new GameObject(name);
		// Passing false keeps the new object's local transform instead of preserving its world
		// placement under the parent.
		buttonObject.transform.SetParent(parent, false);
		buttonObject.AddComponent<TextMeshProUGUI>();
		return buttonObject.AddComponent<GameUISelectableButton>();
	}

	/// <summary>
	/// A floor that wears no cosmetic shows the default room.
	/// </summary>
	private void Refresh()
	{
		for (int floorIndex = 0; floorIndex < floorButtons.Count; floorIndex++)
		{
			string roomDataId = saveManager.GetMetagameSave().GetEquippedRoomCosmetic(floorIndex);
			// An equipped ID that matches no room, including an empty one, falls back to the
			// default room; the ?. on the next line covers that being null too.
			RoomData roomData = saveManager.GetAllGameData().GetAllRoomData().FirstOrDefault(room => room.GetID() == roomDataId) ?? saveManager.GetDefaultRoomData();
			floorButtons[floorIndex].GetComponent<TextMeshProUGUI>().SetTextSafe(roomData?.GetNameKey().Localize());
			// The selected floor is drawn Activated and every other floor Enabled.
			floorButtons[floorIndex].SetState(floorIndex == selectedFloor ? GameUISelectableButton.State.Activated : GameUISelectableButton.State.Enabled);
		}
	}

	private void HandleCosmeticEquipped(string roomDataId)
	{
		Refresh();
	}

	public override IGameUIComponent GetDefaultGameUISelectable()
	{
		return backButton;
	}

	public override bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
	{
		// Floor buttons are checked first, then room buttons, then back or close input; the first
		// match consumes the input.
		for (int floorIndex = 0; floorIndex < floorButtons.Count; floorIndex++)
		{
			if (floorButtons[floorIndex].TryTrigger(mapping, triggeredUI, triggeredMappingID))
			{
				selectedFloor = floorIndex;
				Refresh();
				return true;
			}
		}
		foreach (KeyValuePair<GameUISelectableButton, RoomData> roomButton in roomButtons)
		{
			if (roomButton.Key.TryTrigger(mapping, triggeredUI, triggeredMappingID))
			{
				saveManager.GetMetagameSave().SetEquippedGlobalRoomCosmetic(selectedFloor, roomButton.Value.GetID());
				return true;
			}
		}
		// A close input leaves for the main menu even when the back button itself was not
		// triggered.
		if (backButton.TryTrigger(mapping, triggeredUI, triggeredMappingID) || InputHelper.IsCloseInput(triggeredMappingID))
		{
			screenManager.ReturnToMainMenu();
			return true;
		}
		return false;
	}
}
