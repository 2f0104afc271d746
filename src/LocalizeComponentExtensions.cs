using TMPro;

public static class LocalizeComponentExtensions
{
	/// <summary>
	/// The label's LocalizeComponent, added on first use.
	/// </summary>
	public static LocalizeComponent GetLocalizeComponent(this TMP_Text label)
	{
		return label.TryGetComponent(out LocalizeComponent component) ? component : label.gameObject.AddComponent<LocalizeComponent>();
	}
}
