/*
 * Swaps each target unit's attack and health through a temporary card upgrade. It computes an
 * attack change from current HP and an HP change from current attack, and cancels the damage buff.
 * After applying the upgrade it heals the unit to full. When the unit's spawner card matches, the
 * same upgrade is also added to that card's temporary modifiers and an animation is dispatched.
 * TestEffect requires at least one target.
 */
using System.Collections;
using UnityEngine;

[SearchWindowPath("Stats")]
public sealed class CardEffectAddTempSwapStats : CardEffectBase
{
	public override PropDescriptions CreateEditorInspectorDescriptions()
	{
		return PropDescriptions.DisplayNone;
	}

	public override bool TestEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams, ICoreGameManagers coreGameManagers)
	{
		return cardEffectParams.targets.Count > 0;
	}

	public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams, ICoreGameManagers coreGameManagers, ISystemManagers sysManagers)
	{
		foreach (CharacterState target in cardEffectParams.targets)
		{
			int currentAttackNoHealerEffect = target.GetAttackDamage();
			int initialAttack = target.GetUnbuffedAttackDamage();
			CardEffectState healerEffect = target.GetHealerEffect();
			if (healerEffect != null)
			{
				// A healer effect's integer param stands in for the unit's attack value.
				currentAttackNoHealerEffect = healerEffect.GetParamInt();
			}
			int initialHp = target.GetMaxHP();
			// Example: unbuffed attack 5, current attack 7, HP 10 of 12 gives an attack change of
			// 10 − 5 = 5 and an HP change of 7 − 12 = −5.
			int overflowHealth = target.GetHP() - initialAttack;
			int tempHpChange = currentAttackNoHealerEffect - initialHp;
			CardUpgradeState upgradeState = new CardUpgradeState();
			upgradeState.Setup();
			upgradeState.SetAttackDamage(overflowHealth);
			// Negating the current damage buff cancels it, so only the swapped base value counts.
			upgradeState.SetAttackDamageBuff(-target.GetDamageBuff());
			upgradeState.SetAdditionalHP(tempHpChange);
			yield return target.ApplyCardUpgrade(upgradeState, false);
			// The heal amount is the gap between max HP and current HP after the upgrade, so the
			// unit ends at full health.
			yield return target.ApplyHeal(target.GetMaxHP() - target.GetHP(), false, null, null, false);
			CardState spawnerCard = target.GetSpawnerCard();
			bool spawnerCardIsSourceCard = false;
			if (spawnerCard != null)
			{
				// The spawner card counts as this unit's card when it spawns the same character
				// data, or when it has no spawn data at all.
				if (target.GetSourceCharacterData() == spawnerCard.GetSpawnCharacterData()
					|| spawnerCard.GetSpawnCharacterData() == null)
				{
					spawnerCardIsSourceCard = true;
				}
			}
			// In preview mode, or when the spawner card does not match, only the unit changes.
			if (spawnerCard != null && !coreGameManagers.GetSaveManager().PreviewMode && spawnerCardIsSourceCard)
			{
				CardAnimator.CardUpgradeAnimationInfo param = new CardAnimator.CardUpgradeAnimationInfo(spawnerCard, upgradeState, CardPile.None, CardPile.DeckPileTop);
				CardAnimator.DoAddRecentCardUpgrade.Dispatch(param);
				spawnerCard.GetTemporaryCardStateModifiers().AddUpgrade(upgradeState);
			}
		}
		yield break;
	}
}
