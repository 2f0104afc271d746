using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// How status effects and unit triggers are announced: the text key shown when a trigger fires.
/// </summary>
[CreateAssetMenu(fileName = "StatusEffectsDisplayData", menuName = "Hades/StatusEffectsDisplayData", order = 2403)]
public sealed class StatusEffectsDisplayData : GameData
{
	[Serializable]
	public sealed class TriggerNotification
	{
		public CharacterTriggerData.Trigger trigger;

		[LocalizedTextKey(false, true)]
		public string notificationKey;
	}

	[SerializeField]
	private List<TriggerNotification> triggerNotifications = new List<TriggerNotification>();

	/// <summary>
	/// The authored key for the trigger, or one named after it when none is authored.
	/// </summary>
	public string GetNotificationTriggeredKey(CharacterTriggerData.Trigger trigger)
	{
		foreach (TriggerNotification notification in triggerNotifications)
		{
			if (notification.trigger == trigger)
			{
				return notification.notificationKey;
			}
		}
		return "Trigger_" + trigger + "_Triggered";
	}
}
