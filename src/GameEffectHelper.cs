using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Runs a card effect: collects its targets, tests it, plays its VFX and applies it. Also runs a
/// card trigger's trigger effects and works out the stacks an effect's status effects give.
/// </summary>
public static class GameEffectHelper
{
	/// <summary>
	/// Collects the effect's targets into the params and asks the effect whether it can apply.
	/// Random targets are picked from the testing stream, so a test leaves the battle's draws as
	/// they were. In preview mode an effect that can't be previewed still passes, and is then not
	/// applied.
	/// </summary>
	public static bool TestEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams, ICoreGameManagers coreGameManagers, bool previewMode)
	{
		ICardEffect cardEffect = cardEffectState.GetCardEffect();
		if (cardEffect == null)
		{
			return false;
		}
		CollectTargets(cardEffectState, cardEffectParams, coreGameManagers, true);
		if (previewMode && !cardEffect.CanApplyInPreviewMode)
		{
			return true;
		}
		return cardEffect.TestEffect(cardEffectState, cardEffectParams, coreGameManagers);
	}

	/// <summary>
	/// Applies the effect to the targets TestEffect collected (random ones picked again, from the
	/// battle's stream, outside preview), as many times as the effect asks, after the pre-effect
	/// VFX.
	/// </summary>
	public static IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams, CombatManager.ApplyPreEffectsVfxAction onPreEffectsFiredVfx, ICoreGameManagers coreGameManagers, ISystemManagers sysManagers)
	{
		ICardEffect cardEffect = cardEffectState.GetCardEffect();
		bool previewMode = coreGameManagers.GetSaveManager().PreviewMode;
		if (cardEffect == null || (previewMode && !cardEffect.CanApplyInPreviewMode))
		{
			yield break;
		}
		if (!previewMode && cardEffectState.HasRandomTarget(coreGameManagers.GetCombatManager()))
		{
			cardEffectParams.targets.Clear();
			cardEffectParams.targetCards.Clear();
			CollectTargets(cardEffectState, cardEffectParams, coreGameManagers, false);
		}
		onPreEffectsFiredVfx?.Invoke(cardEffectState, cardEffectParams);
		int count = cardEffect.GetEffectApplicationCount(cardEffectState, cardEffectParams, coreGameManagers, sysManagers);
		for (int i = 0; i < count; i++)
		{
			yield return cardEffect.ApplyEffect(cardEffectState, cardEffectParams, coreGameManagers, sysManagers);
		}
	}

	/// <summary>
	/// An effect that aims at the unit the card was dropped on keeps that unit alone (none when it
	/// is of a team or subtype the effect doesn't target).
	/// </summary>
	private static void CollectTargets(CardEffectState cardEffectState, CardEffectParams cardEffectParams, ICoreGameManagers coreGameManagers, bool isTesting)
	{
		TargetHelper.CollectTargets(cardEffectState, cardEffectParams, coreGameManagers, isTesting);
		TargetHelper.CheckTargetsOverride(cardEffectState, cardEffectParams.targets, cardEffectParams.dropLocation, cardEffectState.GetTargetCharacterSubtype());
	}

	/// <summary>
	/// Runs the trigger effects of a card trigger, before its card effects.
	/// </summary>
	public static IEnumerator ApplyCardTriggerEffects(CardTriggerEffectState cardTriggerEffectState, CardTriggerEventParams triggerParams, BalanceData.TimingData timing, bool previewMode, ICoreGameManagers coreGameManagers)
	{
		foreach (CardTriggerState triggerState in cardTriggerEffectState.GetTriggerEffectParams())
		{
			ICardTriggerEffect triggerEffect = triggerState.GetCardTriggerEffect();
			if (triggerEffect == null)
			{
				continue;
			}
			if (previewMode)
			{
				yield return triggerEffect.ApplyTriggerEffectPreviewMode(triggerState, triggerParams, coreGameManagers);
			}
			else
			{
				yield return triggerEffect.ApplyTriggerEffect(triggerState, triggerParams, coreGameManagers);
			}
		}
	}

	/// <summary>
	/// Copies of the stacks as they would land: changed by the relics when includeAdders, and
	/// doubled by duality (on the character or the card) when applyDuality.
	/// </summary>
	public static StatusEffectStackData[] GetParamStatusEffectStackDataModified(StatusEffectStackData[] statusEffects, CharacterState onCharacter, CardState cardContext, RelicManager relicManager, bool includeAdders, bool applyDuality)
	{
		StatusEffectManager statusEffectManager = AllGameManagers.Instance?.GetStatusEffectManager();
		bool hasDuality = applyDuality && ((onCharacter != null && onCharacter.HasStatusEffect(StatusEffectDualityState.StatusEffectId)) || (cardContext != null && cardContext.HasDualityStatusEffect()));
		StatusEffectStackData[] modified = new StatusEffectStackData[statusEffects.Length];
		for (int i = 0; i < statusEffects.Length; i++)
		{
			StatusEffectStackData stack = new StatusEffectStackData
			{
				statusId = statusEffects[i].statusId,
				count = statusEffects[i].count
			};
			if (includeAdders && relicManager != null)
			{
				stack.count = relicManager.GetStatusEffectStacksModifiedByRelics(stack, onCharacter);
			}
			if (hasDuality && StatusEffectDualityState.IsStatusEffectedByDuality(stack.statusId, statusEffectManager))
			{
				stack.count *= 2;
			}
			modified[i] = stack;
		}
		return modified;
	}
}
