using System;
using System.Collections.Generic;
using LansaLix;
using UnityEngine;

/// <summary>
/// The languages the game ships text in.
/// </summary>
public sealed class LanguageManager : MonoBehaviour, IProvider
{
	/// <summary>
	/// The order of the values is the order in which the languages are listed.
	/// </summary>
	public enum LanguageCode
	{
		en,
		fr,
		de,
		es,
		it,
		pt,
		ru,
		pl,
		ja,
		ko,
		zh_CN,
		zh_TW
	}

	[Serializable]
	public class SupportedLanguage
	{
		public string language;
		public LanguageCode languageCode;
	}

	[SerializeField]
	private List<SupportedLanguage> supportedLanguages = new List<SupportedLanguage>
	{
		new SupportedLanguage { language = "English", languageCode = LanguageCode.en },
	};

	public IReadOnlyList<SupportedLanguage> SupportedLanguages => supportedLanguages;

	private void Start()
	{
		DepInjector.AddProvider(this);
	}

	private void OnDestroy()
	{
		DepInjector.Remove<LanguageManager>(this);
	}
}
