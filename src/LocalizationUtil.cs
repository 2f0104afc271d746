using System.Collections.Generic;
using System.Globalization;
using System.Text;
using I2.Loc;

public static class LocalizationUtil
{
	private const string CardTextSectionLineBreakKey = "CardText_SectionLineBreak";
	private const string ListSeparatorKey = "TextFormat_ListSeparator";
	private const string ListLastSeparatorKey = "TextFormat_ListLastSeparator";
	private const string ListLastAndSeparatorKey = "TextFormat_ListLastAndSeparator";

	public static string CurrentLanguage
	{
		get
		{
			return LocalizationManager.CurrentLanguage;
		}
	}

	/// <summary>
	/// Text put together in code is shown as it is only while no language is loaded, so that
	/// untranslated content can still be read.
	/// </summary>
	public static bool ShouldShowGeneratedText()
	{
		return CurrentLanguage == null;
	}

	/// <summary>
	/// Languages that want the sections of a card's text kept apart give the break in this key.
	/// </summary>
	public static bool TryGetLanguageDependentLineBreakForCardTextSections(out string lineBreak)
	{
		if (CardTextSectionLineBreakKey.HasTranslation())
		{
			lineBreak = CardTextSectionLineBreakKey.Localize();
			return true;
		}
		lineBreak = null;
		return false;
	}

	/// <summary>
	/// Text made of several localized pieces starts with a capital letter: "apply 2 frostbite"
	/// becomes "Apply 2 frostbite". Markup at the start is skipped.
	/// </summary>
	public static string ProcessGeneratedText(string text)
	{
		if (string.IsNullOrEmpty(text))
		{
			return text;
		}
		int i = 0;
		while (i < text.Length && text[i] == '<')
		{
			int close = text.IndexOf('>', i);
			if (close < 0)
			{
				break;
			}
			i = close + 1;
		}
		if (i >= text.Length || !char.IsLower(text[i]))
		{
			return text;
		}
		return text.Substring(0, i) + char.ToUpper(text[i], CultureInfo.InvariantCulture) + text.Substring(i + 1);
	}

	public static string FormatNumber(int value)
	{
		return value.ToString("N0", CultureInfo.CurrentCulture);
	}

	/// <summary>
	/// "a, b and c", with the separators of the current language; andSeparator keeps the
	/// separator before the last item as well ("a, b, and c").
	/// </summary>
	public static string FormatListWithCommas(List<string> items, bool andSeparator)
	{
		string separator = ListSeparatorKey.HasTranslation() ? ListSeparatorKey.Localize() : ", ";
		string lastSeparator;
		if (andSeparator)
		{
			lastSeparator = ListLastAndSeparatorKey.HasTranslation() ? ListLastAndSeparatorKey.Localize() : ", and ";
		}
		else
		{
			lastSeparator = ListLastSeparatorKey.HasTranslation() ? ListLastSeparatorKey.Localize() : " and ";
		}
		StringBuilder builder = new StringBuilder();
		for (int i = 0; i < items.Count; i++)
		{
			if (i > 0)
			{
				builder.Append(i == items.Count - 1 ? lastSeparator : separator);
			}
			builder.Append(items[i].Trim());
		}
		return builder.ToString();
	}
}
