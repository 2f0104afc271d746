using System.Collections;

public interface IOnPurgeRelicEffect : IRelicEffect
{
	/// <summary>
	/// Sets relicEffectParams.outRelicTriggered when it did something.
	/// </summary>
	IEnumerator OnCardPurgedNotInCombat(CardPurgedRelicEffectParams relicEffectParams, RelicManager relicManager);
}
