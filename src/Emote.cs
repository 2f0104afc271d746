/// <summary>
/// Five emotes, numbered 0 to 4 in declared order.
/// </summary>
public enum Emote {
	Angry,
	Haha,
	Hmm,
	Sad,
	Gloating
}
