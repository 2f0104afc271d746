/*
 * Deals upgraded damage to each valid target through the combat manager, one target at a time. The
 * same GetDamageAmount feeds the attack, the kill preview and the card text, so all three agree on
 * the number.
 */
using System.Collections;

/// <summary>
/// Deals the param int as damage to each target, raised by the card's damage upgrades (magic
/// power among them).
/// </summary>
[SearchWindowPath("Damage")]
public class CardEffectDamage : CardEffectBase
{
	/// <summary>
	/// True because the effect's VFX is handed to the combat manager in the damage parameters
	/// below.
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
				new PropDescription("Damage")
			}
		};
	}

	public override bool TestEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams, ICoreGameManagers coreGameManagers)
	{
		return cardEffectParams.targets.Count > 0;
	}

	public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams, ICoreGameManagers coreGameManagers, ISystemManagers sysManagers)
	{
		// The played card's upgrades count first; when the effect runs without a played card, the
		// card that owns the effect is used.
		int damage = GetDamageAmount(cardEffectState, cardEffectParams.playedCard ?? cardEffectState.GetParentCardState());
		// One parameter set is shared by every target and always uses the default damage type.
		CombatManager.ApplyDamageToTargetParameters parameters = new CombatManager.ApplyDamageToTargetParameters
		{
			playedCard = cardEffectParams.playedCard,
			finalEffectInSequence = cardEffectParams.finalEffectInSequence,
			relicState = cardEffectParams.sourceRelic,
			damageType = Damage.Type.Default,
			selfTarget = cardEffectParams.selfTarget,
			appliedVfx = cardEffectState.GetAppliedVFX(),
			appliedVfxId = cardEffectParams.appliedVfxId
		};
		for (int i = cardEffectParams.targets.Count - 1; i >= 0; i--)
		{
			CharacterState target = cardEffectParams.targets[i];
			if (target != null && !target.IsDestroyed && IsTargetValid(cardEffectState, target))
			{
				// Each hit is awaited before the next target, walking from the last target to the
				// first.
				yield return coreGameManagers.GetCombatManager().ApplyDamageToTarget(damage, target, parameters);
			}
		}
	}

	/// <summary>
	/// Whether the damage, after the target's defences, would kill it; killAmount is that damage.
	/// </summary>
	public bool WillEffectKillTarget(CharacterState target, CardState cardState, CardEffectState cardEffectState, out int killAmount)
	{
		// The extra out value is discarded, and null is passed where the combat call takes its
		// middle argument.
		killAmount = target.GetDamageToTarget(GetDamageAmount(cardEffectState, cardState), null, cardState, out int _);
		// Damage equal to the current HP counts as a kill.
		return killAmount >= target.GetHP();
	}

	public override string GetCardText(CardEffectState cardEffectState, RelicManager relicManager = null)
	{
		// The key is built from the runtime type, so a subclass looks up its own key, such as
		// "CardEffectDamage_CardText" for this class.
		string key = GetType().Name + "_CardText";
		if (!key.HasTranslation())
		{
			return string.Empty;
		}
		return string.Format(key.Localize(), GetDamageAmount(cardEffectState, cardEffectState.GetParentCardState()));
	}

	private static int GetDamageAmount(CardEffectState cardEffectState, CardState cardState)
	{
		int damage = cardEffectState.GetParamInt();
		if (cardState == null)
		{
			return damage;
		}
		// With a card present, the param int goes through the card's permanent and temporary
		// damage modifiers.
		return CardStateModifiers.GetUpgradedStatValue(damage, CardStateModifiers.StatType.Damage, cardState.GetCardStateModifiers(), cardState.GetTemporaryCardStateModifiers());
	}
}
