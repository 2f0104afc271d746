/*
 * Adds one copy of the card that was just played to the configured pile. The copy can carry an
 * optional upgrade, which is temporary unless Permanent is set, and can copy the source card's
 * modifiers. A missing played card is logged as an error. A card that cannot be copied ends the
 * effect silently. The effect is disabled in preview mode.
 */
using System.Collections;

[SearchWindowPath("Card Upgrade")]
public class CardEffectAddUpgradedCopy : CardEffectBase
{
	public override bool CanApplyInPreviewMode
	{
		get { return false; }
	}

	public override PropDescriptions CreateEditorInspectorDescriptions()
	{
		return new PropDescriptions
		{
			{CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.ParamInt), new PropDescription("Target Card Pile").WithEnumProvider(typeof(CardPile))},
			{CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.ParamBool), new PropDescription("Permanent")},
			{CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.ParamCardUpgradeData), new PropDescription("Optional Upgrade")},
			{CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.CopyModifiersFromSource), new PropDescription("Copy Modifiers From Source")}
		};
	}

	public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams, ICoreGameManagers coreGameManagers, ISystemManagers sysManagers)
	{
		if (cardEffectParams.playedCard == null)
		{
			LansaLix.Logging.Log.Error(LansaLix.Logging.LogGroups.Engine, "[CardEffectAddUpgradedCopy] Expected cardEffectParams.playedCard to be valid");
			yield break;
		}
		if (!cardEffectParams.playedCard.CanBeCopied())
		{
			yield break;
		}

		CardData cardData = coreGameManagers.GetAllGameData().FindCardData(cardEffectParams.playedCard.GetCardDataID());
		CardPile cardPile = (CardPile)cardEffectState.GetParamInt();
		CardManager.AddCardUpgradingInfo newCardInfo = new CardManager.AddCardUpgradingInfo();
		newCardInfo.upgradingCardSource = cardEffectParams.playedCard;
		if (cardEffectState.GetParamCardUpgradeData() != null)
		{
			newCardInfo.upgradeDatas.Add(cardEffectState.GetParamCardUpgradeData());
			bool isPermanent = cardEffectState.GetParamBool();
			// Permanent only has an effect when upgrade data is set; without it the flag is
			// ignored.
			newCardInfo.tempCardUpgrade = !isPermanent;
		}
		if (cardEffectState.GetCopyModifiersFromSource())
		{
			newCardInfo.ignoreTempUpgrades = cardEffectState.GetIgnoreTempModifiersFromSource();
			newCardInfo.copyModifiersFromCard = cardEffectParams.playedCard;
			// When the effect comes from a unit that has a spawner card, modifiers are copied from
			// that spawner card instead of the played card.
			if (cardEffectParams.selfTarget != null && cardEffectParams.selfTarget.GetSpawnerCard() != null)
			{
				newCardInfo.copyModifiersFromCard = cardEffectParams.selfTarget.GetSpawnerCard();
			}
		}
		// A single copy is added, with the upgrade and modifier settings carried in newCardInfo.
		coreGameManagers.GetCardManager().AddCard(cardData, cardPile, 1, 1, false, false, newCardInfo);
	}
}
