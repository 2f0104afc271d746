/// <summary>
/// What a card trigger type corresponds to among unit triggers, and its name.
/// </summary>
public static class CardTriggerTypeMethods
{
	/// <summary>
	/// The unit trigger that fires together with the card trigger; null for card-only triggers.
	/// </summary>
	public static CharacterTriggerData.Trigger? GetAssociatedCharacterTrigger(CardTriggerType triggerType)
	{
		switch (triggerType)
		{
			case CardTriggerType.OnKill:
				return CharacterTriggerData.Trigger.OnKill;
			case CardTriggerType.OnMonsterDeath:
				return CharacterTriggerData.Trigger.OnDeath;
			case CardTriggerType.OnAnyMonsterDeathOnFloor:
				return CharacterTriggerData.Trigger.OnAnyMonsterUnitDeathOnFloor;
			case CardTriggerType.OnAnyHeroDeathOnFloor:
				return CharacterTriggerData.Trigger.OnAnyHeroUnitDeathOnFloor;
			case CardTriggerType.OnAnyUnitDeathOnFloor:
				return CharacterTriggerData.Trigger.OnAnyUnitDeathOnFloor;
			case CardTriggerType.OnHealed:
				return CharacterTriggerData.Trigger.OnHeal;
			case CardTriggerType.OnFeed:
				return CharacterTriggerData.Trigger.OnFeed;
			case CardTriggerType.OnExhausted:
				return CharacterTriggerData.Trigger.CardExhausted;
			default:
				return null;
		}
	}

	/// <summary>
	/// The name from the key "CardTriggerType_&lt;type&gt;", or the type's own name when it has
	/// no translation (then false). With capitalize, it starts with a capital letter.
	/// </summary>
	public static bool GetLocalizedName(CardTriggerType triggerType, out string name, bool capitalize)
	{
		string key = "CardTriggerType_" + triggerType;
		bool translated = key.HasTranslation();
		name = translated ? key.Localize() : triggerType.ToString();
		if (capitalize && name.Length > 0)
		{
			name = char.ToUpperInvariant(name[0]) + name.Substring(1);
		}
		return translated;
	}
}
