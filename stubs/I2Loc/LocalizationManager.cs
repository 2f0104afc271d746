// Stand-in for I2 Localization (I2.Loc): looks terms up in the language sources loaded, in the current language.
using System.Collections.Generic;
using System.IO;

namespace I2.Loc
{
	public static class LocalizationManager
	{
		private static readonly List<LanguageSourceData> sources = new List<LanguageSourceData>();
		private static string currentLanguage;

		/// <summary>
		/// The language terms are translated into; until set, the first language of the first source loaded.
		/// </summary>
		public static string CurrentLanguage
		{
			get { return currentLanguage ?? (sources.Count > 0 ? sources[0].FirstLanguage : null); }
			set { currentLanguage = value; }
		}

		/// <summary>
		/// Loads a language source file (see LanguageSourceData) and adds it after those already loaded.
		/// </summary>
		public static LanguageSourceData LoadSource(string path)
		{
			LanguageSourceData source = new LanguageSourceData(File.ReadAllText(path));
			sources.Add(source);
			return source;
		}

		/// <summary>
		/// The first translation the sources hold for the term; the term itself when none has it.
		/// </summary>
		public static string GetTranslation(string Term)
		{
			foreach (LanguageSourceData source in sources)
			{
				if (source.TryGetTranslation(Term, CurrentLanguage, out string translation))
				{
					return translation;
				}
			}
			return Term;
		}

		/// <summary>
		/// The translation of a word that text puts in place of another (e.g. "ability").
		/// </summary>
		public static string GetReplacementTranslation(string term)
		{
			return GetTranslation(term);
		}
	}
}
