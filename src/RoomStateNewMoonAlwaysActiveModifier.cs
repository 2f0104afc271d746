/*
 * Room modifier that exposes a fixed extra moon-phase mask of 1. If its data names a support card,
 * it builds a CardState for that card at Initialize. That card is then queued with the combat
 * manager whenever room selection changes or any character's spawn point changes.
 */
using LansaLix;
using LansaLix.Logging;
using UnityEngine;

public class RoomStateNewMoonAlwaysActiveModifier : RoomStateModifierBase, IRoomStateMoonPhaseOverrideModifier, IRoomStateModifier, ILocalizationParamInt, ILocalizationParameterContext, IRoomStateRoomSelectedModifier, IRoomStateSpawnPointsChangedModifier
{
	private int additionalMoonPhaseMask;

	private CardData supportCardData;

	private CardState supportCardState;

	public int AdditionalPhaseMask => additionalMoonPhaseMask;

	public bool CanApplyInPreviewMode => false;

	public override void Initialize(RoomModifierData setRoomModifierData, ICoreGameManagers coreGameManagers)
	{
		base.Initialize(setRoomModifierData, coreGameManagers);
		additionalMoonPhaseMask = 1;
		supportCardData = setRoomModifierData.GetParamCardData();
		// Unity's bool conversion treats a missing asset as false, which leaves supportCardState
		// null so PlaySupportCard does nothing.
		if ((bool)supportCardData)
		{
			supportCardState = new CardState();
			supportCardState.Setup(supportCardData, coreGameManagers.GetSaveManager());
		}
	}

	public void RoomSelectionChanged(bool roomSelected, ICoreGameManagers coreGameManagers)
	{
		// Queues the card on every change, whether the room is being selected or deselected.
		PlaySupportCard(coreGameManagers);
	}

	public void SpawnPointChanged(CharacterState characterState, SpawnPoint prevPoint, SpawnPoint newPoint, ICoreGameManagers coreGameManagers)
	{
		PlaySupportCard(coreGameManagers);
	}

	private void PlaySupportCard(ICoreGameManagers coreGameManagers)
	{
		if (supportCardState != null)
		{
			coreGameManagers.GetCombatManager().QueueEffect(supportCardState);
		}
	}
}
