using System;

/// <summary>
/// Changes the stacks of a status effect that a card or unit is about to give.
/// </summary>
public interface IModifyStatusEffectStacksRelicEffect : IRelicEffect
{
	/// <summary>
	/// target is null when the stacks are counted for a card's text; fromEffectType is the card
	/// effect giving them, if any.
	/// </summary>
	int GetModifiedStacks(string statusId, int count, CharacterState target, Type fromEffectType);
}
