/*
 * Adjusts the card manager's draw count modifier by a rolled amount. When the effect belongs to a
 * card, it adds a bonus from that card's ICardTraitCardDrawCountPerPile traits, computed from the
 * card piles.
 */
using System.Collections;

[SearchWindowPath( "Cards" )]
public sealed class CardEffectDrawAdditionalNextTurn : CardEffectBase
{
	public override bool CanPlayAfterBossDead => false;
	public override bool CanApplyInPreviewMode => false;

	public override PropDescriptions CreateEditorInspectorDescriptions() => new() {
		[CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.ParamInt)]        = new("Num Cards"),
		[CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.UseIntRange)]     = new("Use Range For Num Cards"),
		[CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.ParamMinInt)]     = new("Min Num Cards"),
		[CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.ParamMaxInt)]     = new("Max Num Cards"),
		[CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.ParamMultiplier)] = new("Range Multiplier"),
	};
	
	public override IEnumerator ApplyEffect(
		CardEffectState            cardEffectState,
		CardEffectParams           cardEffectParams,
		ICoreGameManagers          coreGameManagers,
		ISystemManagers            sysManagers
	)
	{
		// May roll within the min/max range scaled by the multiplier when the range option is set.
		int value               = cardEffectState.GetIntInRange();
		CardManager cardManager = coreGameManagers.GetCardManager();
		SaveManager saveManager = coreGameManagers.GetSaveManager();

		// Effects with no parent card get only the rolled amount, with no per-pile bonus.
		if (cardEffectState.GetParentCardState() != null)
		{
			value += CardPileHelper.GetCardTraitModifierPerPileFromCardState<ICardTraitCardDrawCountPerPile>(
				cardEffectState.GetParentCardState(),
				cardManager,
				saveManager
			);
		}

		// Rolled amount and trait bonus go through in one combined call.
		cardManager.AdjustDrawCountModifier(value);
		yield break;
	}
}
