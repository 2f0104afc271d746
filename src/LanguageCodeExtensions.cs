/// <summary>
/// Languages list in LanguageCode value order, so en (0) comes first.
/// </summary>
public static class LanguageCodeExtensions
{
	public static int GetDisplayOrder(this LanguageManager.LanguageCode languageCode)
	{
		return (int)languageCode;
	}
}
