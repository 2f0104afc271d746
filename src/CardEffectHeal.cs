/*
 * Heals each valid target by the param int plus the extra heal of every permanent and temporary
 * upgrade on the card. The same GetHealAmount supplies both the heal and the card text.
 */
using System.Collections;

/// <summary>
/// Heals each target by the param int, raised by the heal bonus of the card's upgrades.
/// </summary>
[SearchWindowPath("Misc")]
public class CardEffectHeal : CardEffectBase
{
	/// <summary>
	/// True because the effect's VFX and its id are passed into ApplyHeal.
	/// </summary>
	public override bool DoesPlayVfxManually
	{
		get
		{
			return true;
		}
	}

	public override PropDescriptions CreateEditorInspectorDescriptions()
	{
		return new PropDescriptions
		{
			{
				CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.ParamInt),
				new PropDescription("Heal Amount")
			}
		};
	}

	public override bool TestEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams, ICoreGameManagers coreGameManagers)
	{
		return cardEffectParams.targets.Count > 0;
	}

	public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams, ICoreGameManagers coreGameManagers, ISystemManagers sysManagers)
	{
		// Upgrades come from the played card when there is one, otherwise from the card that owns
		// the effect.
		int amount = GetHealAmount(cardEffectState, cardEffectParams.playedCard ?? cardEffectState.GetParentCardState());
		for (int i = cardEffectParams.targets.Count - 1; i >= 0; i--)
		{
			CharacterState target = cardEffectParams.targets[i];
			if (target != null && !target.IsDestroyed && IsTargetValid(cardEffectState, target))
			{
				// Each heal is awaited in turn, walking the targets from last to first.
				yield return target.ApplyHeal(amount, true, cardEffectParams.playedCard, cardEffectParams.sourceRelic, false, cardEffectState.GetAppliedVFX(), cardEffectParams.appliedVfxId);
			}
		}
	}

	public override string GetCardText(CardEffectState cardEffectState, RelicManager relicManager = null)
	{
		// The key comes from the runtime type name; with no translation the card shows no text for
		// this effect.
		string key = GetType().Name + "_CardText";
		if (!key.HasTranslation())
		{
			return string.Empty;
		}
		return string.Format(key.Localize(), GetHealAmount(cardEffectState, cardEffectState.GetParentCardState()));
	}

	private static int GetHealAmount(CardEffectState cardEffectState, CardState cardState)
	{
		int amount = cardEffectState.GetParamInt();
		if (cardState == null)
		{
			return amount;
		}
		// Permanent and temporary upgrades both add to the amount; for example, a param of 5 with
		// upgrades of +2 and +3 heals 10.
		foreach (CardUpgradeState upgrade in cardState.GetCardStateModifiers().GetCardUpgrades())
		{
			amount += upgrade.GetAdditionalHeal();
		}
		foreach (CardUpgradeState upgrade in cardState.GetTemporaryCardStateModifiers().GetCardUpgrades())
		{
			amount += upgrade.GetAdditionalHeal();
		}
		return amount;
	}
}
