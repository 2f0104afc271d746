/*
 * Removes every attachment from the selected room. Each attachment first takes back what it gave
 * the units, and only then leaves the room.
 */
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Takes the attachments off the selected room; its units lose what the attachments gave them.
/// </summary>
public sealed class CardEffectRemoveTrainRoomAttachment : CardEffectBase
{
	public override PropDescriptions CreateEditorInspectorDescriptions()
	{
		return PropDescriptions.DisplayNone;
	}

	public override bool TestEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams, ICoreGameManagers coreGameManagers)
	{
		RoomState room = cardEffectParams.GetSelectedRoom(coreGameManagers.GetRoomManager());
		// The test fails when the room has no attachments, not only when no room is selected.
		return room != null && room.GetTrainRoomAttachments().Count > 0;
	}

	public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams, ICoreGameManagers coreGameManagers, ISystemManagers sysManagers)
	{
		RoomState room = cardEffectParams.GetSelectedRoom(coreGameManagers.GetRoomManager());
		if (room == null)
		{
			yield break;
		}
		// The loop runs over a copy because each pass removes an attachment from the room.
		foreach (TrainRoomAttachmentState attachment in new List<TrainRoomAttachmentState>(room.GetTrainRoomAttachments()))
		{
			// The removal from the units is awaited before the attachment leaves the room's list.
			yield return attachment.RemoveFromAll();
			room.RemoveTrainRoomAttachment(attachment);
		}
	}
}
