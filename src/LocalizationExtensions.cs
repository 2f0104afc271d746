using System.Text.RegularExpressions;
using I2.Loc;

public static class LocalizationExtensions
{
	/// <summary>
	/// A parameter in a translation: "Deal {[effect0.power]} damage".
	/// </summary>
	private static readonly Regex ParamRegex = new Regex(@"\{\[(?<param>[^\]]+)\]\}", RegexOptions.CultureInvariant);

	/// <summary>
	/// The translation of the key in the current language, its parameters filled from the context;
	/// the key itself when it has no translation. A parameter the context can't fill stays as
	/// written.
	/// </summary>
	public static string Localize(this string key, ILocalizationParameterContext context = null)
	{
		if (string.IsNullOrEmpty(key))
		{
			return string.Empty;
		}
		string text = LocalizationManager.GetTranslation(key);
		if (context == null || text.IndexOf("{[") < 0)
		{
			return text;
		}
		return ParamRegex.Replace(text, match =>
		{
			TranslationToken token = context.ParseLocalizationParameter(match.Groups["param"].Value);
			if (token == null)
			{
				return match.Value;
			}
			return context.GetLocalizationParameterValue(token) ?? string.Empty;
		});
	}

	/// <summary>
	/// A line of the story: a key, or text of its own, with its inserted parameters filled.
	/// </summary>
	public static string LocalizeInk(this string text, ILocalizationParameterContext context)
	{
		return text.Localize(context);
	}

	/// <summary>
	/// The translation in English, whatever the current language.
	/// </summary>
	public static string LocalizeEnglish(this string key)
	{
		string language = LocalizationManager.CurrentLanguage;
		LocalizationManager.CurrentLanguage = "English";
		try
		{
			return key.Localize();
		}
		finally
		{
			LocalizationManager.CurrentLanguage = language;
		}
	}

	public static bool HasTranslation(this string key)
	{
		return !string.IsNullOrEmpty(key) && LocalizationManager.GetTranslation(key) != key;
	}
}
