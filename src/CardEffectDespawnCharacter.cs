/*
 * Removes the character this effect is attached to once a per-instance countdown runs out. Setup
 * rolls the countdown from the effect state, raising zero or negative rolls to 1. It also caches
 * whether relic-based despawn disabling should be honoured. Each ApplyEffect call lowers the
 * counter and, at zero, plays VFX and sound, marks the character despawned and yields its removal.
 * TestEffect and GetCardText both ask ShouldDisableEffect, so a
 * RelicEffectDisableCharacterDespawns relic hides the text and blocks the trigger. The counter
 * starts at -1, so without Setup the first ApplyEffect despawns at once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LansaLix;
using LansaLix.Logging;

[SearchWindowPath("Units")]
public sealed class CardEffectDespawnCharacter : CardEffectBase
{
	/// <summary>
	/// Triggers left before the despawn; a Setup roll of 3 despawns on the third ApplyEffect.
	/// </summary>
	int despawnCounter = -1;
	/// <summary>
	/// Cached by Setup so TestEffect can check relics without the effect state.
	/// </summary>
	bool respectDespawnDisableEffect;

	public override PropDescriptions CreateEditorInspectorDescriptions() => new() {
		[CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.ParamInt)]        = new("Despawn Counter", "Must be >= 1"),
		[CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.UseIntRange)]     = new("Use Range For Despawn Counter"),
		[CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.ParamMinInt)]     = new("Min Despawn Counter"),
		[CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.ParamMaxInt)]     = new("Max Despawn Counter"),
		[CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.ParamMultiplier)] = new("Range Multiplier"),
		[CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.ParamBool)]       = new("Respect Disable Character Despawns Effect"),
	};

	public static void GetCardText(CardEffectData cardEffectData, out string outText)
	{
		// A missing game-manager instance gives a null relic manager, which ShouldDisableEffect
		// treats as no disabling relic.
		RelicManager relicManager = AllGameManagers.Instance?.GetRelicManager();
		bool disableEffect        = ShouldDisableEffect(cardEffectData.GetParamBool(), relicManager);
		// The shown count comes from its own NonDeterministic roll, so with a range it can differ
		// from the value Setup rolled.
		outText                   = !disableEffect ?
				String.Format(
					"CardEffectDespawnCharacter_CardText".Localize(),
					cardEffectData.GetIntInRange(RngId.NonDeterministic)
				)
			: string.Empty;
	}


	public override IEnumerator ApplyEffect(
		CardEffectState            cardEffectState,
		CardEffectParams           cardEffectParams,
		ICoreGameManagers          coreGameManagers,
		ISystemManagers            sysManagers
	)
	{
		// The counter drops before the check and also drops when params are null, so those calls
		// still use up a trigger.
		despawnCounter--;
		if (despawnCounter <= 0 && cardEffectParams != null)
		{
			CharacterState self = cardEffectParams.selfTarget;
			if (self != null)
			{
				self.GetCharacterUI()
					.ShowEffectVFX(
						self,
						cardEffectState.GetAppliedVFX(),
						cardEffectParams.appliedVfxId,
						CharacterUI.EffectVfxReason.None
					);
				// The despawned flag and sound are set before the removal coroutine is yielded, so
				// they are in place while removal runs.
				self.SetDespawned();
				self.PlayCharacterSound("Combat_Despawn");
				// Yielding the removal makes the caller wait until the character is gone.
				yield return self.GetCharacterManager().RemoveCharacter(self);
			}
			else
			{
				Log.Error(
					LogGroups.Gameplay,
					"Self target could not be found for CardEffectDespawnCharacter! Make sure this effect is only attached to characterData."
				);
			}
		}
	}

	public override void Setup(
		CardEffectState   cardEffectState
	)
	{
		RelicManager relicManager                  = AllGameManagers.Instance?.GetRelicManager();
		cardEffectState.SetShouldOverrideTriggerUI(true);
		respectDespawnDisableEffect                = cardEffectState.GetParamBool();
		bool disableEffect                         = ShouldDisableEffect(respectDespawnDisableEffect, relicManager);
		cardEffectState.SetShouldDisableTriggerTooltip(disableEffect);
		// May roll within the min/max range scaled by the multiplier when the range option is set.
		despawnCounter                             = cardEffectState.GetIntInRange();

		if (despawnCounter <= 0)
		{
			Log.Warning(
				LogGroups.Gameplay,
				"CardEffectDespawnCharacter should have paramInt set to a value greater than 0! Setting to 1..."
			);
			// A misconfigured value of 0 or -2 becomes 1, so the next ApplyEffect despawns.
			despawnCounter = 1;
		}
	}

	public override bool TestEffect(
		CardEffectState            cardEffectState,
		CardEffectParams           cardEffectParams,
		ICoreGameManagers          coreGameManagers
	) =>
		coreGameManagers.GetRelicManager() is var relicManager
		&& cardEffectParams?.selfTarget is { IsAlive: true }
		&& !ShouldDisableEffect(respectDespawnDisableEffect, relicManager);

	static bool ShouldDisableEffect(bool respectDespawnDisableEffect, RelicManager relicManager)
	{
		// The pooled list goes back to the pool when the method returns.
		using var _ = GenericPools.GetList(out List<RelicEffectDisableCharacterDespawns> disableDespawnEffectRelics);
		// True only when the flag is set and the relic manager reports at least one disabling
		// relic. A false flag skips the relic query entirely.
		return respectDespawnDisableEffect && GameObjectUtil.OrNull(relicManager)?.GetRelicEffects<RelicEffectDisableCharacterDespawns>(disableDespawnEffectRelics)?.Count is > 0;
	}
}
