/// <summary>
/// Resolves the parameters a translation names ("{[name]}") when it is localized.
/// </summary>
public interface ILocalizationParameterContext
{
	/// <summary>
	/// Null when this context does not handle the parameter.
	/// </summary>
	TranslationToken ParseLocalizationParameter(string param);

	string GetLocalizationParameterValue(TranslationToken token);

	int? GetLocalizationParameterPluralAmount(TranslationToken token);
}
