/*
 * Card animation requests arrive as static signals and are answered synchronously. The static
 * constructor subscribes CompleteMovement to DoCardMovementAnimation and a pass-through to
 * DoRecentCardUpgradeAnimations, so a dispatch of either runs its completion work inside the
 * Dispatch call itself. A movement request finds the hand's CardUI for the card, announces
 * CardMovementAnimationStarted, and only then runs the caller's completion callback. The
 * add-upgrade, clear-upgrades and hand VFX signals get no listener in this class.
 */
using System;
using LansaLix;
using UnityEngine;

/// <summary>
/// Card movements and upgrade showcases, asked for through signals. Nothing is drawn here: each
/// animation completes as soon as it is asked for, so its callbacks run at once.
/// </summary>
public static class CardAnimator
{
	public enum Side
	{
		DeckPile,
		Relic,
	}

	/// <summary>
	/// Lets a caller hand over the card's on-screen position, rotation and scale to be read later;
	/// nothing in this class invokes it.
	/// </summary>
	public delegate CardTransformData GetAssociatedCardTransform();

	public struct CardTransformData
	{
		public Vector3 position;
		public Vector3 rotation;
		public Vector3 scale;
	}

	public class CardUpgradeAnimationInfo
	{
		public CardState cardState;
		public CardUpgradeState upgradeState;
		public CardPile fromPile;
		public CardPile toPile;
		public int cardUpgradedIndex;
		public int totalCardsUpgraded;
		public GetAssociatedCardTransform transformRetrieval;

		/// <summary>
		/// The index and total both default to 1, the first of a single upgrade, and toPile
		/// defaults to None. transformRetrieval is not set here and stays null unless assigned
		/// afterwards.
		/// </summary>
		public CardUpgradeAnimationInfo(CardState cardState, CardUpgradeState upgradeState, CardPile fromPile, CardPile toPile = CardPile.None, int cardUpgradedIndex = 1, int totalCardsUpgraded = 1)
		{
			this.cardState = cardState;
			this.upgradeState = upgradeState;
			this.fromPile = fromPile;
			this.toPile = toPile;
			this.cardUpgradedIndex = cardUpgradedIndex;
			this.totalCardsUpgraded = totalCardsUpgraded;
		}
	}

	public class CardAnimationParameters
	{
		public CardState cardState;
		public HandUI handUI;
		public Vector3 destination;
		public Vector3 rotation;
		public HandUI.DiscardEffect discardEffect;
		public int currentCardIndex;
		public int maxCardsToShowcase;
		public GetAssociatedCardTransform transformRetrieval;
		public Side startSide;
		/// <summary>
		/// Starts at 1; FromCardState leaves it at that value.
		/// </summary>
		public float timeScale = 1f;
		public Action animCompleteCallback;

		/// <summary>
		/// Fills only the five fields it takes. The callback, time scale, showcase indices,
		/// transform retrieval and start side keep their defaults and must be set on the result
		/// when needed.
		/// </summary>
		public static CardAnimationParameters FromCardState(CardState cardState, HandUI handUI, Vector3 destination, Vector3 rotation, HandUI.DiscardEffect discardEffect)
		{
			return new CardAnimationParameters
			{
				cardState = cardState,
				handUI = handUI,
				destination = destination,
				rotation = rotation,
				discardEffect = discardEffect,
			};
		}
	}

	public static readonly Signal<CardAnimationParameters> DoCardMovementAnimation = new Signal<CardAnimationParameters>();
	public static readonly Signal<CardUI, HandUI.DiscardEffect> CardMovementAnimationStarted = new Signal<CardUI, HandUI.DiscardEffect>();
	public static readonly Signal<CardUpgradeAnimationInfo> DoAddRecentCardUpgrade = new Signal<CardUpgradeAnimationInfo>();
	public static readonly Signal DoClearRecentCardUpgrades = new Signal();
	public static readonly Signal<Action, HandUI> DoRecentCardUpgradeAnimations = new Signal<Action, HandUI>();
	public static readonly Signal<CardUI, HandUI.HandVFX> DoHandCardVFX = new Signal<CardUI, HandUI.HandVFX>();

	/// <summary>
	/// A static constructor runs before the first use of any static member, so the listeners are in
	/// place before anything can dispatch these signals.
	/// </summary>
	static CardAnimator()
	{
		DoCardMovementAnimation.AddListener(CompleteMovement);
		// The upgrade showcase completes at once: the callback runs inside the dispatch, and the
		// HandUI argument is ignored.
		DoRecentCardUpgradeAnimations.AddListener((callback, handUI) => callback?.Invoke());
	}

	private static void CompleteMovement(CardAnimationParameters animParams)
	{
		// Yields null when handUI is null or when no card in the hand holds a state that compares
		// equal with ==. The started signal is still dispatched with that null.
		CardUI cardUI = animParams.handUI != null ? animParams.handUI.GetCardUIList().Find(ui => ui.GetCardState() == animParams.cardState) : null;
		CardMovementAnimationStarted.Dispatch(cardUI, animParams.discardEffect);
		// Runs after the started signal, so listeners to that signal see the movement begin before
		// the caller is told it has finished.
		animParams.animCompleteCallback?.Invoke();
	}
}
