/*
 * Restores consumed target cards one by one and draws each restored card. It stops once the
 * allowed number of cards has come back.
 */
using System.Collections;

/// <summary>
/// Brings consumed (exhausted or eaten) target cards back and draws them: as many as the param
/// int, at least one.
/// </summary>
[SearchWindowPath("Cards")]
public sealed class CardEffectRecursion : CardEffectBase
{
	public override PropDescriptions CreateEditorInspectorDescriptions()
	{
		return new PropDescriptions
		{
			{
				CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.ParamInt),
				new PropDescription("Num Cards")
			}
		};
	}

	public override bool TestEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams, ICoreGameManagers coreGameManagers)
	{
		return cardEffectParams.targetCards.Count > 0;
	}

	public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams, ICoreGameManagers coreGameManagers, ISystemManagers sysManagers)
	{
		CardManager cardManager = coreGameManagers.GetCardManager();
		// Zero or a negative value still lets one card back; for example, a param of 0 gives 1 and
		// a param of 3 gives 3.
		int remaining = cardEffectState.GetParamInt() < 1 ? 1 : cardEffectState.GetParamInt();
		// The loop runs over a snapshot, so restoring or drawing can't disturb it if the target
		// list changes.
		foreach (CardState card in cardEffectParams.targetCards.ToArray())
		{
			if (remaining <= 0)
			{
				break;
			}
			// Only a card that was actually restored is drawn and counted, so cards that fail
			// don't use up the limit.
			if (cardManager.RestoreExhaustedOrEatenCard(card))
			{
				cardManager.DrawSpecificCard(card, true);
				remaining--;
			}
		}
		yield break;
	}
}
