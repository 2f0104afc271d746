/// <summary>
/// Localizes a one-time message under the key "OneTimeMessage_" plus its string form.
/// </summary>
public static class OneTimeMessageUtil
{
	public static string GetLocalizedText(OneTimeMessage message)
	{
		return ("OneTimeMessage_" + message).Localize();
	}
}
