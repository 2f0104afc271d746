/// <summary>
/// Decides whether a status effect that would decay or be removed stays on a character.
/// </summary>
public interface IShouldRemoveStatusEffectRelicEffect : IRelicEffect, IStatusEffectRelicEffect
{
	bool GetShouldRemove(GetShouldRemoveRelicEffectParams relicEffectParams);
}
