/*
 * Setup reads the upgrade lifetime from the effect's int parameter. It must run before ApplyEffect
 * for that value to matter; otherwise the field keeps its Permanent default. TestEffect asks only
 * for an upgrade and at least one target, and ApplyEffect then skips null, destroyed or invalid
 * targets one by one. Every remaining target gets its own new upgrade state, so no state object is
 * shared between units or between a unit and its card.
 */
using System;
using System.Collections;

/// <summary>
/// Gives each target unit the effect's upgrade. A permanent upgrade also goes onto the card the
/// unit came from, so the unit keeps it when played again.
/// </summary>
[SearchWindowPath("Card Upgrade")]
public class CardEffectAddCardUpgradeToUnits : CardEffectBase
{
	/// <summary>
	/// Being protected, derived effects can read or set it.
	/// </summary>
	protected UnitUpgradeLifetime upgradeLifetime = UnitUpgradeLifetime.Permanent;

	public override PropDescriptions CreateEditorInspectorDescriptions()
	{
		return new PropDescriptions
		{
			{
				CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.ParamCardUpgradeData),
				new PropDescription("Card Upgrade")
			},
			{
				CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.AdditionalParamInt1),
				new PropDescription("Upgrade Lifetime").WithTooltip(CardUpgradeHelper.UpgradeLifetimeEditorTooltip).WithEnumProvider(typeof(UnitUpgradeLifetime))
			}
		};
	}

	/// <summary>
	/// The additional param int 1 holds the lifetime; a value outside the enum means permanent.
	/// </summary>
	public override void Setup(CardEffectState cardEffectState)
	{
		int lifetime = cardEffectState.GetAdditionalParamInt1();
		// Enum.IsDefined checks for a declared member with this value, so an unset or out-of-range
		// int never becomes an undeclared lifetime.
		upgradeLifetime = Enum.IsDefined(typeof(UnitUpgradeLifetime), lifetime) ? (UnitUpgradeLifetime)lifetime : UnitUpgradeLifetime.Permanent;
	}

	public override bool TestEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams, ICoreGameManagers coreGameManagers)
	{
		return cardEffectState.GetParamCardUpgradeData() != null && cardEffectParams.targets.Count > 0;
	}

	public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams, ICoreGameManagers coreGameManagers, ISystemManagers sysManagers)
	{
		CardUpgradeData upgradeData = cardEffectState.GetParamCardUpgradeData();
		if (upgradeData == null)
		{
			yield break;
		}
		bool previewMode = coreGameManagers.GetSaveManager().PreviewMode;
		// Targets are handled from the end of the list to the start.
		for (int i = cardEffectParams.targets.Count - 1; i >= 0; i--)
		{
			CharacterState target = cardEffectParams.targets[i];
			if (target == null || target.IsDestroyed || !IsTargetValid(cardEffectState, target))
			{
				continue;
			}
			CardUpgradeState upgradeState = new CardUpgradeState();
			// Built per target, because ApplyCardUpgrade receives the state object itself.
			upgradeState.Setup(upgradeData, false, cardEffectParams.isFromHiddenTrigger);
			yield return target.ApplyCardUpgrade(upgradeState, isFromHiddenTrigger: cardEffectParams.isFromHiddenTrigger);
			// Only Permanent upgrades are copied onto the spawner card, and never during preview.
			if (upgradeLifetime == UnitUpgradeLifetime.Permanent && !previewMode)
			{
				// A separate instance, so the card's upgrade is independent of the one the unit
				// holds.
				CardUpgradeState cardUpgradeState = new CardUpgradeState();
				cardUpgradeState.Setup(upgradeData, false, cardEffectParams.isFromHiddenTrigger);
				CardEffectAddStatsFromSelf.ApplyCardUpgradeToTarget(target, cardUpgradeState, coreGameManagers.GetCardManager());
			}
			// Runs for every upgraded target, whatever the lifetime; the method itself returns
			// early in preview.
			ShowNotificationForUpgrade(upgradeState, target, coreGameManagers, sysManagers);
		}
	}

	/// <summary>
	/// Shows the upgrade's notification text over the unit, outside preview.
	/// </summary>
	public static void ShowNotificationForUpgrade(CardUpgradeState upgradeState, CharacterState target, ICoreGameManagers coreGameManagers, ISystemManagers sysManagers)
	{
		CardUpgradeData upgradeData = upgradeState.GetSourceCardUpgradeData();
		if (upgradeData == null || coreGameManagers.GetSaveManager().PreviewMode)
		{
			return;
		}
		string key = upgradeData.GetUpgradeNotificationKey();
		// An upgrade whose notification key has no translation shows nothing at all.
		if (!key.HasTranslation())
		{
			return;
		}
		// The localization context carries the upgrade and the target, so the notification text
		// can refer to them.
		NotifyHealthEffectTriggered(coreGameManagers.GetSaveManager(), sysManagers.GetPopupNotificationManager(), key.Localize(new CardEffectLocalizationContext(upgradeData, target, null)), target.GetCharacterUI());
	}
}
