using LansaLix;
using LansaLix.Logging;
using UnityEngine;

/// <summary>
/// Shows the short notices that pop up over units and the pyre. Without rendering, a notice is
/// logged.
/// </summary>
public abstract class PopupNotificationManagerBase : MonoBehaviour, IProvider
{
	protected virtual void Start()
	{
		DepInjector.AddProvider(this);
	}

	protected virtual void OnDestroy()
	{
		DepInjector.Remove(this);
	}

	public void ShowNotification(PopupNotificationUI.NotificationData data, CharacterUI source)
	{
		if (string.IsNullOrEmpty(data.text))
		{
			return;
		}
		Record($"{data.source}: {data.text}");
	}

	public void ShowPyreNotification(float delay, CharacterUI target)
	{
		Record("Pyre");
	}

	private void Record(string notification)
	{
		Log.Info(LogGroups.UI, $"{GetType().Name}: {notification}");
	}
}
