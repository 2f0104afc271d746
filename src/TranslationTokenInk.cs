/// <summary>
/// Text the story inserts under a tag.
/// </summary>
public sealed class TranslationTokenInk : TranslationToken
{
	public readonly string tag;

	public TranslationTokenInk(string tag) : base(Type.Ink)
	{
		this.tag = tag;
	}
}
