using System;
using System.Collections.Generic;

[Serializable]
public sealed class MasterAllCardsUnlockedMasteryCriteria : UnlockedMasteryCriteriaBase
{
	protected override string InstructionsKey => "MasteryCriteria_MasterAllCards";

	/// <summary>
	/// The goal is every card that counts towards mastery; the crew clans' cards count only once
	/// the crew is unlocked.
	/// </summary>
	public bool UpdateStatus(int numMasteredCards, bool crewUnlocked, AllGameData allGameData)
	{
		HashSet<string> crewClassIds = new HashSet<string>();
		if (!crewUnlocked)
		{
			foreach (ClassData classData in allGameData.GetBalanceData().GetClassDatas())
			{
				if (classData.IsCrew())
				{
					crewClassIds.Add(classData.GetID());
				}
			}
		}

		int numCards = 0;
		foreach (CardData cardData in allGameData.GetAllCardData())
		{
			if (cardData != null && !cardData.IsArchived && cardData.ShouldCountTowardsMastery() && !crewClassIds.Contains(cardData.GetLinkedClassID()))
			{
				numCards++;
			}
		}
		return SetCounts(numMasteredCards, numCards);
	}
}
