/*
 * Data of one popup notice; the notification manager drops notices with empty text and logs the
 * rest with their source.
 */
using UnityEngine;

public class PopupNotificationUI : MonoBehaviour
{
	public enum Source
	{
		General,
		Relic,
		Trigger,
	}

	public class NotificationData
	{
		public string text;
		public ColorDisplayData.ColorType colorType;
		public Source source;
		public Sprite sprite;
		public bool forceUseCountLabel;
		public bool outerTrainBoss;
	}
}
