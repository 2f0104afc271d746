/*
 * Draws cards for the played card. The count is either a rolled amount, rolled again for each
 * extra fire of a stacked trigger, or enough cards to refill the hand to starting size. TestEffect
 * and ApplyEffect share CanDrawToMaxStartingHandCards to work out the shortfall against the target
 * hand size. Only the -1 path takes its count from that shortfall. In other cases TestEffect uses
 * it only as a gate against the max hand size.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Draws a fixed number of cards, or with -1 draws up to the starting hand size.
/// </summary>
[SearchWindowPath("Cards")]
public sealed class CardEffectDraw : CardEffectBase
{
	/// <summary>
	/// Sentinel Num Cards value that switches to refill mode.
	/// </summary>
	const int DRAW_TO_MAX_STARTING_HAND = -1;

	public override bool CanPlayAfterBossDead => false;
	public override bool CanApplyInPreviewMode => false;
	/// <summary>
	/// Stacked fires reach ApplyEffect through fireCount, where each extra fire adds another roll.
	/// </summary>
	public override bool IsTriggerStackable => true;

	private enum DrawMode : byte
	{
		StartingHand,
		MaxHand
	}

	public override PropDescriptions CreateEditorInspectorDescriptions() => new() {
		[CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.ParamInt)]        = new("Num Cards", "If -1, draw to max starting hand"),
		[CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.UseIntRange)]     = new("Use Range For Num Cards"),
		[CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.ParamMinInt)]     = new("Min Num Cards"),
		[CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.ParamMaxInt)]     = new("Max Num Cards"),
		[CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.ParamMultiplier)] = new("Range Multiplier"),
	};

	/// <summary>
	/// Returns whether the target size is still above the adjusted hand count, clamped at 0. With a
	/// starting hand of 5 and 7 cards in hand, 6 count, 5 - 6 = -1 clamps to 0, and the result is
	/// false.
	/// </summary>
	private bool CanDrawToMaxStartingHandCards(ICoreGameManagers coreGameManagers, DrawMode drawMode, out int numCardsToDraw)
	{
		CardManager cardManager = coreGameManagers.GetCardManager();
		// One card is left out of the hand count. With a starting hand of 5 and 4 cards in hand, 3
		// count and 2 are drawn.
		int numCardsInHand      = cardManager.GetNumCardsInHand() - 1;
		int maxHandSize         = cardManager.GetMaxHandSize();
		int startingHandSize    = cardManager.GetStartingHandSize();

		int targetHandSize      = drawMode == DrawMode.StartingHand ? startingHandSize : maxHandSize;
		numCardsToDraw = Mathf.Max(targetHandSize - numCardsInHand, 0);
		return numCardsToDraw > 0;
	}

	/// <summary>
	/// Every value except -1, including 0, maps to MaxHand.
	/// </summary>
	private DrawMode GetDrawMode(int cards) =>
		cards == DRAW_TO_MAX_STARTING_HAND ?
			DrawMode.StartingHand
		:DrawMode.MaxHand;

	public override bool TestEffect(
		CardEffectState            cardEffectState,
		CardEffectParams           cardEffectParams,
		ICoreGameManagers          coreGameManagers
	)
	{
		// Each mode is allowed only while the hand has room below its target size.
		DrawMode drawMode = GetDrawMode(cardEffectState.GetIntInRange());
		// Only the yes/no answer matters here; the count is discarded.
		return CanDrawToMaxStartingHandCards(coreGameManagers, drawMode, out _);
	}

	public override IEnumerator ApplyEffect(
		CardEffectState            cardEffectState,
		CardEffectParams           cardEffectParams,
		ICoreGameManagers          coreGameManagers,
		ISystemManagers            sysManagers
	)
	{
		int cards = cardEffectState.GetIntInRange();

		if (cards == DRAW_TO_MAX_STARTING_HAND)
		{
			DrawMode drawMode = GetDrawMode(cards);
			// The rolled -1 is replaced by the shortfall and fireCount is ignored. If the
			// shortfall is 0, cards becomes 0.
			CanDrawToMaxStartingHandCards(coreGameManagers, drawMode, out cards);
		}
		else
		{
			// Starting at 1 adds one roll per extra fire. With fireCount 3 and rolls 2, 1 and 2,
			// five cards are drawn; a fireCount of 0 or 1 keeps the first roll only.
			for (var i = 1; i < cardEffectParams.fireCount; i++)
			{
				cards += cardEffectState.GetIntInRange();
			}
		}

		coreGameManagers.GetCardManager().DrawCards(cards, cardEffectParams.playedCard);
		yield break;
	}
}
