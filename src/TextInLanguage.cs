/// <summary>
/// A text to be written in one of the supported languages.
/// </summary>
public sealed class TextInLanguage
{
	public readonly string language;

	public TextInLanguage(LanguageManager.SupportedLanguage supportedLanguage)
	{
		language = supportedLanguage.language;
	}
}
