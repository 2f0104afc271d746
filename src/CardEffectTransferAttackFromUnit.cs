/*
 * Adds attack to another unit based on the first target's attack damage times a multiplier of at
 * least 1. The receiver is either the first unit the room lists on that target's team or the last
 * unit to activate an ability. AddAttackToTarget applies the boost as a card upgrade to the
 * receiver and, outside preview, also passes it on to that unit's card; the first target's own
 * attack is not changed here.
 */
using System.Collections;
using System.Collections.Generic;
using LansaLix;
using UnityEngine;

public class CardEffectTransferAttackFromUnit : CardEffectBase
{
	public enum TransferTarget
	{
		FrontFriendlyUnit,
		AbilityUser
	}

	public override PropDescriptions CreateEditorInspectorDescriptions()
	{
		return new PropDescriptions
		{
			{
				CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.ParamInt),
				new PropDescription("Transfer Target", "", typeof(TransferTarget))
			},
			{
				CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.AdditionalParamInt),
				new PropDescription("Attack Multiplier")
			}
		};
	}

	/// <summary>
	/// The first target supplies both the team and the attack value used for the boost.
	/// </summary>
	public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams, ICoreGameManagers coreGameManagers, ISystemManagers sysManagers)
	{
		if (cardEffectParams.targets.Count == 0)
		{
			yield break;
		}
		CharacterState characterState = cardEffectParams.targets[0];
		Team.Type teamType = characterState.GetTeamType();
		TransferTarget paramInt = (TransferTarget)cardEffectState.GetParamInt();
		RoomState room = characterState.GetCurrentRoom();
		if (room == null)
		{
			room = cardEffectParams.GetSelectedRoom(coreGameManagers.GetRoomManager());
		}
		if (room == null)
		{
			yield break;
		}
		// Values below 1, including 0, are raised to 1. For example, attack 4 with multiplier 3
		// gives 12, and attack 4 with multiplier 0 gives 4.
		int num = cardEffectState.GetAdditionalParamInt();
		if (num < 1)
		{
			num = 1;
		}
		using (GenericPools.GetList<CharacterState>(out var result))
		{
			switch (paramInt)
			{
				case TransferTarget.FrontFriendlyUnit:
					{
						room.AddCharactersToList(result, teamType);
						if (result.Count == 0)
						{
							yield break;
						}
						CharacterState target = result[0];
						// Stops when the first listed friendly unit is the first target itself, so
						// a unit never boosts itself this way.
						if (target == characterState)
						{
							yield break;
						}
						// A receiver with the "equalizer" status gets no boost in either branch.
						if (target.HasStatusEffect("equalizer"))
						{
							yield break;
						}
						yield return AddAttackToTarget(target, characterState.GetAttackDamage() * num, coreGameManagers);
						break;
					}
				case TransferTarget.AbilityUser:
					{
						// Taken from the combat manager, not from the effect's targets; with no
						// recorded activator nothing happens.
						CharacterState lastAbilityActivatorCharacter = coreGameManagers.GetCombatManager().GetLastAbilityActivatorCharacter();
						if (lastAbilityActivatorCharacter == null)
						{
							yield break;
						}
						if (lastAbilityActivatorCharacter.HasStatusEffect("equalizer"))
						{
							yield break;
						}
						yield return AddAttackToTarget(lastAbilityActivatorCharacter, characterState.GetAttackDamage() * num, coreGameManagers);
						break;
					}
			}
		}
	}

	/// <summary>
	/// A non-positive amount, such as a zero-attack source, adds nothing.
	/// </summary>
	private IEnumerator AddAttackToTarget(CharacterState target, int attack, ICoreGameManagers coreGameManagers)
	{
		if (attack <= 0)
		{
			yield break;
		}
		// A fresh upgrade carrying only the attack value is applied to the live character and
		// awaited.
		CardUpgradeState cardUpgradeState = new CardUpgradeState();
		cardUpgradeState.Setup();
		cardUpgradeState.SetAttackDamage(attack);
		yield return target.ApplyCardUpgrade(cardUpgradeState);
		// Outside preview mode, and unless the receiver has the "cardless" status, a second,
		// separate upgrade with the same attack value goes through
		// CardEffectAddStatsFromSelf.ApplyCardUpgradeToTarget with the card manager.
		if (!coreGameManagers.GetSaveManager().PreviewMode && !target.HasStatusEffect("cardless"))
		{
			CardUpgradeState cardUpgradeState2 = new CardUpgradeState();
			cardUpgradeState2.Setup();
			cardUpgradeState2.SetAttackDamage(attack);
			CardEffectAddStatsFromSelf.ApplyCardUpgradeToTarget(target, cardUpgradeState2, coreGameManagers.GetCardManager());
		}
	}
}
