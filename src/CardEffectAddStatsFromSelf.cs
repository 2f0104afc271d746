using System.Collections;

/// <summary>
/// Gives each target the attack and health of the unit that plays the effect, as an upgrade to
/// the unit and, outside preview, to the card it came from.
/// </summary>
[SearchWindowPath("Stats")]
public sealed class CardEffectAddStatsFromSelf : CardEffectBase
{
	public override PropDescriptions CreateEditorInspectorDescriptions()
	{
		return PropDescriptions.DisplayNone;
	}

	public override bool TestEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams, ICoreGameManagers coreGameManagers)
	{
		return cardEffectParams.selfTarget != null && cardEffectParams.targets.Count > 0;
	}

	public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams, ICoreGameManagers coreGameManagers, ISystemManagers sysManagers)
	{
		CharacterState self = cardEffectParams.selfTarget;
		if (self == null)
		{
			yield break;
		}
		int attack = self.GetAttackDamage();
		int health = self.GetHP();
		foreach (CharacterState target in cardEffectParams.targets)
		{
			if (target == null || target == self || target.IsDestroyed)
			{
				continue;
			}
			CardUpgradeState upgradeState = new CardUpgradeState();
			upgradeState.Setup();
			upgradeState.SetAttackDamage(attack);
			upgradeState.SetAdditionalHP(health);
			yield return target.ApplyCardUpgrade(upgradeState);
			if (!coreGameManagers.GetSaveManager().PreviewMode)
			{
				CardUpgradeState cardUpgradeState = new CardUpgradeState();
				cardUpgradeState.Setup(upgradeState);
				ApplyCardUpgradeToTarget(target, cardUpgradeState, coreGameManagers.GetCardManager());
			}
		}
	}

	/// <summary>
	/// Puts the upgrade on the card the unit was played from, so the unit has it when played
	/// again; a unit from no card keeps it only in this battle.
	/// </summary>
	public static void ApplyCardUpgradeToTarget(CharacterState target, CardUpgradeState cardUpgradeState, CardManager cardManager)
	{
		CardState spawnerCard = target.GetSpawnerCard();
		if (spawnerCard == null)
		{
			return;
		}
		spawnerCard.Upgrade(cardUpgradeState, target.GetSaveManager(), true);
		if (cardManager != null && cardManager.IsCardInHand(spawnerCard))
		{
			cardManager.RefreshCardInHand(spawnerCard);
		}
	}
}
