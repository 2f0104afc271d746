/// <summary>
/// Relic effect told, with its parameters, when the relic is gained and removed.
/// </summary>
public interface IRelicAcquireRelicEffect : IRelicEffect
{
	void OnRelicAcquired(RelicEffectParams relicEffectParams);

	void OnRelicRemoved(RelicEffectParams relicEffectParams);
}
