/// <summary>
/// The localization keys the code names directly.
/// </summary>
public static class ScriptLocalization
{
	/// <summary>
	/// Keys for text-formatting patterns.
	/// </summary>
	public static class TextFormat
	{
		/// <summary>
		/// Each key's value is its own constant name prefixed with "TextFormat_", so a key can be
		/// traced back to the constant that names it.
		/// </summary>
		public const string Colon = "TextFormat_Colon";
		public const string Colon_Highlighted = "TextFormat_Colon_Highlighted";
		public const string Colon_Highlighted_Entire = "TextFormat_Colon_Highlighted_Entire";
		public const string Highlighted = "TextFormat_Highlighted";
		public const string Period = "TextFormat_Period";
		public const string ModifiedPower = "TextFormat_ModifiedPower";
	}
}
