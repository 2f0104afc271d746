using System;
using System.Collections;
using System.Collections.Generic;
using LansaLix;
using LansaLix.Logging;

public sealed partial class CharacterState
{
	/// <summary>
	/// A second copy of equipment the unit already carries is merged into the first: its upgrades
	/// join the first card's and take effect on the unit, and the copy is not listed. isDuplicated
	/// tells the caller so. removeCardUpgrade is not needed: the merged upgrades sit with the first
	/// card, so RemoveEquipment takes them back with it.
	/// </summary>
	private IEnumerator HandleDupeEquipment(CardState equipmentCard, Func<CardUpgradeState, string, bool, TrainRoomAttachmentState, IEnumerator> removeCardUpgrade, out bool isDuplicated)
	{
		CardState existing = PrimaryStateInformation.equipment.Find(equipment => equipment != equipmentCard && equipment.GetCardDataID() == equipmentCard.GetCardDataID());
		isDuplicated = existing != null;
		return isDuplicated ? MergeDupeEquipment(existing, equipmentCard) : new BreakZeroFrame();
	}

	private IEnumerator MergeDupeEquipment(CardState existing, CardState duplicate)
	{
		Log.Info(LogGroups.Gameplay, $"{this}: {duplicate.GetAssetName()} merges into the equipment it already carries");
		foreach (CardUpgradeState upgrade in GetEquipmentUpgrades(duplicate))
		{
			existing.GetCardStateModifiers().AddUpgrade(upgrade);
			yield return ApplyCardUpgrade(upgrade, false, existing.GetID(), true, false, existing);
		}
		charUI.ShowEquipment(this, existing);
	}

	/// <summary>
	/// Gives the unit the upgrades its new equipment carries: those of its effects, its stored
	/// upgrades, then its temporary ones (as RemoveEquipment takes them back). A preview runs them
	/// at once; on the board they run as their own coroutine.
	/// </summary>
	private void RunOnUnitInitUpgrades(CardState equipmentCard)
	{
		IEnumerator routine = ApplyEquipmentUpgrades(equipmentCard);
		if (PreviewMode || TemporaryPreviewsEnabled)
		{
			EnumeratorStack stack = new EnumeratorStack();
			stack.Push(routine);
			stack.Run();
		}
		else
		{
			StartCoroutine(routine);
		}
	}

	private IEnumerator ApplyEquipmentUpgrades(CardState equipmentCard)
	{
		foreach (CardUpgradeState upgrade in GetEquipmentUpgrades(equipmentCard))
		{
			yield return ApplyCardUpgrade(upgrade, false, equipmentCard.GetID(), true, false, equipmentCard);
		}
		yield return ApplyCardUpgrade(GetUpgradeStateFromTemporaryModifiers(equipmentCard), false, equipmentCard.GetID(), true, false, equipmentCard);
	}

	private static List<CardUpgradeState> GetEquipmentUpgrades(CardState equipmentCard)
	{
		List<CardUpgradeState> upgrades = new List<CardUpgradeState>();
		foreach (CardEffectData effectData in equipmentCard.GetEffects())
		{
			if (effectData.GetParamCardUpgradeData() != null)
			{
				CardUpgradeState upgrade = new CardUpgradeState();
				upgrade.Setup(effectData.GetParamCardUpgradeData());
				upgrades.Add(upgrade);
			}
		}
		upgrades.AddRange(equipmentCard.GetCardStateModifiers().GetCardUpgrades());
		return upgrades;
	}

	public HealthBarUI GetHealthBar()
	{
		return charUI != null ? charUI.GetHealthBarUI() : null;
	}

	/// <summary>
	/// The unit's status effects by id, as they stand now.
	/// </summary>
	private List<KeyValuePair<string, StatusEffectStateData>> GetAllStatusEffects()
	{
		List<KeyValuePair<string, StatusEffectStateData>> statusEffects = new List<KeyValuePair<string, StatusEffectStateData>>();
		foreach (KeyValuePair<string, StatusEffectStack> statusEffect in PrimaryStateInformation.statusEffects)
		{
			statusEffects.Add(new KeyValuePair<string, StatusEffectStateData>(statusEffect.Key, new StatusEffectStateData(statusEffect.Value.State, statusEffect.Value.Count)));
		}
		return statusEffects;
	}

	/// <summary>
	/// Damage a rule charges to the unit itself, with no attacker (eventType says which rule).
	/// </summary>
	private IEnumerator DamageCharacter(int damage, CharacterEventData.Type eventType)
	{
		if (damage <= 0 || IsDead)
		{
			yield break;
		}
		Log.Info(LogGroups.Gameplay, $"{this} takes {damage} damage ({eventType})");
		ApplyDamageParams damageParams = new ApplyDamageParams
		{
			damageType = Damage.Type.Default
		};
		yield return ApplyDamage(damage, damageParams, allGameManagers.GetPlayerManager(), allGameManagers.GetCardStatistics());
	}
}
