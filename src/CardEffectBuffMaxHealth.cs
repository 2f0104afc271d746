/*
 * Raises each target's maximum health by an amount taken from the effect's int or range. The
 * amount is stored in additionalHealth so the activated popup text can show it. For each target,
 * ApplyEffect first shows the notification. Outside preview, when the upgrade lifetime parameter
 * is 0, it also adds the amount to the spawner card's temporary HP modifiers. It then buffs the
 * unit. A null target list ends the coroutine without effect.
 */
using System.Collections;

[SearchWindowPath("Buff")]
public sealed class CardEffectBuffMaxHealth : CardEffectBase
{
	public override PropDescriptions CreateEditorInspectorDescriptions()
	{
		return new PropDescriptions
		{
			{
				CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.ParamInt),
				new PropDescription("Buff Amount", "", null)
			},
			{
				CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.UseIntRange),
				new PropDescription("Use Range For Buff Amount", "", null)
			},
			{
				CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.ParamMinInt),
				new PropDescription("Min Buff Amount", "", null)
			},
			{
				CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.ParamMaxInt),
				new PropDescription("Max Buff Amount", "", null)
			},
			{
				CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.ParamMultiplier),
				new PropDescription("Range Multiplier", "", null)
			},
			{
				CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.AdditionalParamInt1),
				new PropDescription("Upgrade Lifetime", CardUpgradeHelper.UpgradeLifetimeTempOnlyEditorTooltip, typeof(UnitUpgradeLifetimeTempOnly))
			}
		};
	}

	public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams, ICoreGameManagers coreGameManagers, ISystemManagers sysManagers)
	{
		if (cardEffectParams.targets == null)
		{
			yield break;
		}
		SaveManager saveManager = coreGameManagers.GetSaveManager();
		this.additionalHealth = cardEffectState.GetIntInRange();
		foreach (CharacterState target in cardEffectParams.targets)
		{
			CardEffectBase.NotifyHealthEffectTriggered(coreGameManagers.GetSaveManager(), sysManagers.GetPopupNotificationManager(), this.GetActivatedDescription(cardEffectState), target.GetCharacterUI());
			// Only a lifetime value of 0 records the bonus on the spawner card; any other value
			// buffs the unit alone. A unit without a spawner card is skipped here.
			if (!saveManager.PreviewMode && cardEffectState.GetAdditionalParamInt1() == 0)
			{
				CardState spawnerCard = target.GetSpawnerCard();
				if (spawnerCard != null)
				{
					spawnerCard.GetTemporaryCardStateModifiers().IncrementAdditionalHP(this.additionalHealth);
				}
			}
			yield return target.BuffMaxHP(this.additionalHealth, false, null);
		}
		yield break;
	}

	public override string GetActivatedDescription(CardEffectState cardEffectState)
	{
		return CardEffectBuffMaxHealth.GetNotificationText(this.additionalHealth);
	}

	public static string GetNotificationText(int additionalHealth)
	{
		string text = "CardEffectBuffMaxHealth_Activated";
		if (!text.HasTranslation())
		{
			return string.Empty;
		}
		// For example, an amount of 4 fills the localized template's first placeholder with 4. A
		// missing translation gives empty text, which the notification helper ignores.
		return string.Format(text.Localize(null), additionalHealth);
	}

	private int additionalHealth;
}
