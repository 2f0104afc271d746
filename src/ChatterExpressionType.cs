/// <summary>
/// Five chatter expression kinds tied to character events, numbered 0 to 4.
/// </summary>
public enum ChatterExpressionType
{
	CharacterAdded,
	CharacterAttacking,
	CharacterSlayed,
	CharacterIdle,
	CharacterTrigger
}
