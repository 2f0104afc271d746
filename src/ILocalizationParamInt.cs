/// <summary>
/// Supplies a single integer for use as a localization parameter.
/// </summary>
public interface ILocalizationParamInt
{
	int GetParamInt();
}
