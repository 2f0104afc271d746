public interface IOnCardTraitAddedRelicEffect : IRelicEffect
{
	/// <summary>
	/// True when the effect did something.
	/// </summary>
	bool ApplyEffectOnCardTraitAdded(OnCardTraitAddedRelicEffectParams relicEffectParams, ICoreGameManagers coreGameManagers);
}
