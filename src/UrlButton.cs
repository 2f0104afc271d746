using LansaLix.Logging;
using UnityEngine;

/// <summary>
/// A link on the main menu. There is no browser here: activating it writes the link to the log.
/// </summary>
[RequireComponent(typeof(GameUISelectableButton))]
public class UrlButton : MonoBehaviour
{
	[SerializeField]
	private string url;

	public void Activate()
	{
		Log.Info(LogGroups.UI, $"UrlButton: {url}");
	}
}
