/// <summary>
/// A parameter of a translation, parsed by the context that will give its value.
/// </summary>
public abstract class TranslationToken
{
	public enum Type
	{
		RoomModifier,
		Ink,
		Card
	}

	public readonly Type type;

	protected TranslationToken(Type type)
	{
		this.type = type;
	}
}
