/*
 * Localization contracts and settings: loading assets from bundles, exposing a language source's
 * data, and turning parameter tokens into values and plural counts. Enums cover translation state,
 * language loading flags, plural categories and spreadsheet update modes.
 */
namespace I2.Loc {
    public interface IResourceManager_Bundles {
        UnityEngine.Object LoadFromBundle(string path, System.Type assetType);
    }

    public interface ILanguageSource {
        LanguageSourceData SourceData { get; set; }
    }

    public interface ILocalizationParamsManager {
        TranslationToken ParseParam(string param, ILocalizationParameterContext context);
        string GetParameterValue(TranslationToken token, ILocalizationParameterContext context);
        /// <summary>
        /// The nullable int return lets an implementation report that a token has no plural amount.
        /// </summary>
        int? GetParameterPluralAmount(TranslationToken token, ILocalizationParameterContext context);
    }

    public enum TranslationFlag : byte {
        Normal = 0x01,
        AutoTranslated = 0x02,
        Archived = 0x03
    }

    /// <summary>
    /// Each value is a distinct power of two, so several can be combined bitwise into one value.
    /// </summary>
    public enum eLanguageDataFlags {
        DISABLED = 0x01,
        KEEP_LOADED = 0x02,
        NOT_LOADED = 0x04,
        INSERT_NOBRS = 0x08
    }

    public enum ePluralType {
        Zero,
        One,
        Two,
        Few,
        Many,
        Plural,
    }

    public enum eSpreadsheetUpdateMode {
        None,
        Replace,
        Merge,
        AddNewTerms
    }
}
