/*
 * Grants one card as a draft reward. Pool setup or LoadFromFile fills cardData, and SetIdFromData
 * copies its ID into the hidden serialized field for saving. The same ID serves as the pool,
 * replay and determinism ID.
 */
using UnityEngine;

/// <summary>
/// A reward that adds a card to the deck. Saved by the card's ID.
/// </summary>
public sealed class CardRewardData : GrantableRewardData, IGrantableDataFromFileLoadable
{
	[SerializeField]
	private CardData cardData;

	[HideInInspector]
	[SerializeField]
	private string cardDataId;

	public override RewardType DraftCostType => RewardType.Card;

	public override void SetDataFromPool<T>(T poolData, Sprite poolSprite, int[] costsOverride)
	{
		base.SetDataFromPool(poolData, poolSprite, costsOverride);
		// A pool item that is not a CardData leaves cardData null.
		cardData = poolData as CardData;
	}

	public override string GetPoolDataID()
	{
		return cardData != null ? cardData.GetID() : string.Empty;
	}

	public override string GetReplayDataID()
	{
		return GetPoolDataID();
	}

	public override string GetRngDeterminismID()
	{
		return GetPoolDataID();
	}

	public override void GrantReward(GrantParams grantParams)
	{
		// Adds the card to the deck, then reports it, claims the matching reward and signals
		// completion, in that order; each callback may be null.
		grantParams.coreGameManagers.GetSaveManager().AddCardToDeck(cardData, null, true, ShowRewardAnimationInEvent);
		grantParams.rewardGrantedCallback?.Invoke(new GrantResult(cardData.GetID(), cardData.GetAssetKey(), DraftCostType.ToString()));
		grantParams.correspondingReward?.ClaimReward();
		grantParams.interactionCompleteCallback?.Invoke();
	}

	public bool LoadFromFile(AllGameData allGameData, SaveManager saveManager)
	{
		// False when the saved ID matches no card, which leaves cardData null.
		cardData = allGameData.FindCardData(cardDataId);
		return cardData != null;
	}

	public void SetIdFromData()
	{
		cardDataId = cardData.GetID();
	}
}
