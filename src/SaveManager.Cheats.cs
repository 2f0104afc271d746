using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// The helpers the developer console's battle cheats run through.
/// </summary>
public sealed partial class SaveManager
{
	/// <summary>
	/// Waits for the player's turn in a battle, then starts the cheat's effect.
	/// </summary>
	private IEnumerator Cheat_StartCombatEffectCoroutine(Action startEffect)
	{
		yield return new WaitUntil(() => Cheat_IsInBattle() && combatManager.GetCombatPhase() == CombatManager.Phase.MonsterTurn);
		startEffect();
	}

	/// <summary>
	/// The game's own data for the card a console command named.
	/// </summary>
	private CardData Cheat_GetCardEffectByContent(CardData cardData)
	{
		return cardData != null ? allGameData.FindCardData(cardData.GetID()) ?? cardData : null;
	}

	private void CheckForNewlyUnlockedMasteryFrames()
	{
		foreach (MasteryFrameType masteryFrameType in Enum.GetValues(typeof(MasteryFrameType)))
		{
			if (metagameSaveData.HasUnlockedMasteryFrameType(masteryFrameType))
			{
				continue;
			}
			IUnlockedMasteryCriteria criteria = metagameSaveData.GetCriteriaForMasteryFrameType(masteryFrameType);
			if (criteria == null || criteria.IsUnlocked())
			{
				metagameSaveData.UnlockMasteryFrameType(masteryFrameType);
				if (criteria != null)
				{
					AddPendingUnlock(MetagameSaveData.UnlockedFeature.MasteryCardFrame, null, (int)masteryFrameType);
				}
			}
		}
	}
}
