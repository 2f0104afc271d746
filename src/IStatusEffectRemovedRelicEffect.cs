/// <summary>
/// Changes how many stacks of a status effect a character loses.
/// </summary>
public interface IStatusEffectRemovedRelicEffect : IRelicEffect
{
	/// <summary>
	/// numStacks -1 means every stack.
	/// </summary>
	int GetModifiedStacksToRemove(CharacterState character, string statusId, int numStacks);
}
