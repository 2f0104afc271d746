/// <summary>
/// A room modifier's text parameter, tagged as RoomModifier, whose paramType picks one of two
/// integer forms.
/// </summary>
public sealed class TranslationTokenRoomModifier : TranslationToken
{
	public enum ParamType
	{
		ParamInt,
		ParamIntAbs
	}

	public readonly ParamType paramType;

	public TranslationTokenRoomModifier(ParamType paramType) : base(Type.RoomModifier)
	{
		this.paramType = paramType;
	}
}
