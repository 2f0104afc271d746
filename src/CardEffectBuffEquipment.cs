/*
 * Applies an upgrade to the equipment carried by each target, limited to the effect's parent
 * equipment when there is one. A fresh upgrade state is built for each matching card. Outside
 * preview the card itself is upgraded. In every mode the upgrade is also applied to the unit and a
 * notification is shown.
 */
using System.Collections;

[SearchWindowPath("Equipment")]
public class CardEffectBuffEquipment : CardEffectBase
{
	public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams, ICoreGameManagers coreGameManagers, ISystemManagers sysManagers)
	{
		CardUpgradeData upgrade = cardEffectState.GetParamCardUpgradeData();
		foreach (CharacterState target in cardEffectParams.targets)
		{
			foreach (CardState card in target.GetEquipment())
			{
				// With no parent equipment, every equipped card on every target is upgraded.
				if (cardEffectState.GetParentEquipment() == null || cardEffectState.GetParentEquipment() == card)
				{
					CardUpgradeState upgradeState = new CardUpgradeState();
					upgradeState.Setup(upgrade, false, new bool?(cardEffectParams.isFromHiddenTrigger));
					if (!coreGameManagers.GetSaveManager().PreviewMode)
					{
						card.Upgrade(upgradeState, coreGameManagers.GetSaveManager(), true, null);
					}
					yield return target.ApplyCardUpgrade(upgradeState, false, "", true, false, null, null, null, false);
					CardEffectAddCardUpgradeToUnits.ShowNotificationForUpgrade(upgradeState, target, coreGameManagers, sysManagers);
				}
			}
		}
		yield break;
	}

	public override PropDescriptions CreateEditorInspectorDescriptions()
	{
		return new PropDescriptions
		{
			{
				CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.ParamCardUpgradeData),
				new PropDescription("Upgrade", "", null)
			}
		};
	}
}
