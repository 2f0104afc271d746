// Stand-in for I2 Localization (I2.Loc): a set of terms with their translations, read from a JSON file.
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace I2.Loc
{
	/// <summary>
	/// Read from JSON of this form, each term giving its translations in the order of "languages":
	/// <code>
	/// { "languages": ["English", "French"], "terms": { "Menu_Play": ["Play", "Jouer"] } }
	/// </code>
	/// </summary>
	public class LanguageSourceData
	{
		private readonly List<string> languages = new List<string>();
		private readonly Dictionary<string, List<string>> terms = new Dictionary<string, List<string>>();

		internal LanguageSourceData(string json)
		{
			JObject source = JObject.Parse(json);
			foreach (JToken language in (JArray)source["languages"])
			{
				languages.Add((string)language);
			}
			foreach (JProperty term in ((JObject)source["terms"]).Properties())
			{
				terms[term.Name] = term.Value.ToObject<List<string>>();
			}
		}

		internal string FirstLanguage
		{
			get { return languages.Count > 0 ? languages[0] : null; }
		}

		/// <summary>
		/// False when the term or its translation into <paramref name="language"/> is missing or empty.
		/// </summary>
		internal bool TryGetTranslation(string term, string language, out string translation)
		{
			translation = null;
			int index = languages.IndexOf(language);
			if (index < 0 || term == null || !terms.TryGetValue(term, out List<string> translations) || index >= translations.Count)
			{
				return false;
			}
			translation = translations[index];
			return !string.IsNullOrEmpty(translation);
		}
	}
}
