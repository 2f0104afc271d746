using System;
using System.Collections.Generic;

/// <summary>
/// The effects of the unit triggers that fired in this battle, per team and trigger, so that a
/// card can fire them again.
/// </summary>
public class BattleTriggeredEvents
{
	public class BattleTriggeredCardEffects
	{
		public List<CardEffectState> cardEffects = new List<CardEffectState>();
		public CardState spawnerCard;
	}

	public class BattleTriggers
	{
		public List<BattleTriggeredCardEffects> battleTriggeredCardEffects = new List<BattleTriggeredCardEffects>();
	}

	public class TriggerDictionaries
	{
		public Dictionary<CharacterTriggerData.Trigger, BattleTriggers> triggerDictionary = new Dictionary<CharacterTriggerData.Trigger, BattleTriggers>();
	}

	public Dictionary<Team.Type, TriggerDictionaries> teamTriggerDictionaries = new Dictionary<Team.Type, TriggerDictionaries>();

	/// <summary>
	/// Makes an empty record for every trigger of both teams.
	/// </summary>
	public void Init()
	{
		teamTriggerDictionaries.Clear();
		foreach (Team.Type team in new[] { Team.Type.Heroes, Team.Type.Monsters })
		{
			TriggerDictionaries dictionaries = new TriggerDictionaries();
			foreach (CharacterTriggerData.Trigger trigger in Enum.GetValues(typeof(CharacterTriggerData.Trigger)))
			{
				dictionaries.triggerDictionary[trigger] = new BattleTriggers();
			}
			teamTriggerDictionaries[team] = dictionaries;
		}
	}

	public void Clear()
	{
		foreach (TriggerDictionaries dictionaries in teamTriggerDictionaries.Values)
		{
			foreach (BattleTriggers triggers in dictionaries.triggerDictionary.Values)
			{
				triggers.battleTriggeredCardEffects.Clear();
			}
		}
	}

	/// <summary>
	/// Makes target hold the same records; target must have been made by Init.
	/// </summary>
	public void CopyTo(BattleTriggeredEvents target)
	{
		target.Clear();
		foreach (KeyValuePair<Team.Type, TriggerDictionaries> team in teamTriggerDictionaries)
		{
			if (!target.teamTriggerDictionaries.TryGetValue(team.Key, out TriggerDictionaries targetDictionaries))
			{
				continue;
			}
			foreach (KeyValuePair<CharacterTriggerData.Trigger, BattleTriggers> trigger in team.Value.triggerDictionary)
			{
				if (!targetDictionaries.triggerDictionary.TryGetValue(trigger.Key, out BattleTriggers targetTriggers))
				{
					continue;
				}
				foreach (BattleTriggeredCardEffects effects in trigger.Value.battleTriggeredCardEffects)
				{
					BattleTriggeredCardEffects copy = new BattleTriggeredCardEffects();
					copy.cardEffects.AddRange(effects.cardEffects);
					copy.spawnerCard = effects.spawnerCard;
					targetTriggers.battleTriggeredCardEffects.Add(copy);
				}
			}
		}
	}
}
