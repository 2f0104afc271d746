/*
 * Turns a dotted parameter path from card text into a TranslationTokenCard, then resolves that
 * token against a card, trigger or state to a number, a status effect name or a card or character
 * name. Parse walks the segments: an optional trigger prefix, then a source with its index, then a
 * field found by TryGetField. The public getters pick the owner with GetOwner and pass the token
 * to a helper for its source. The modified flag compares the current value with the authored one,
 * which the helpers get by calling again with no relic manager, character or card.
 */
using System.Text.RegularExpressions;

/// <summary>
/// Fills the parameters of a card's text (and of its upgrades', triggers' and room modifiers')
/// from the values of its parts. A parameter is a path, lower or upper case alike:
/// <code>
/// effect0.power        param int of the first effect (also min, max, additional, additional1)
/// effect0.status1      stacks of the second status effect of the first effect
/// effect0.status1.name name of that status effect
/// effect0.card         name of the effect's card; effect0.character: of its character
/// effect0.upgrade.damage  bonus of the effect's upgrade (also hp, heal, size, cost)
/// trait0.power         param int of the first trait (also power2, power3, status0)
/// upgrade0.damage      bonus of the first starting upgrade (also hp, heal, size, cost)
/// chartrigger0.effect1.power  a value of the second effect of the first unit trigger
/// roommodifier0.power  param int of the first room modifier
/// trigger0.effect0.power  a value of a part of the first card trigger
/// playedcost           the cost change the card's upgrades make when it is played
/// </code>
/// </summary>
public static class CardTextReplacements
{
	/// <summary>
	/// A segment is lower-case letters followed directly by digits, as "effect0" (name "effect",
	/// index 0) or "status12". Parse lower-cases the path first, so upper-case letters in authored
	/// text still match.
	/// </summary>
	private static readonly Regex IndexedSegment = new Regex(@"^(?<name>[a-z]+)(?<index>\d+)$", RegexOptions.CultureInvariant);

	/// <summary>
	/// Parameters whose value is a word (a status effect's name).
	/// </summary>
	public static TranslationToken ParseCardTextReplacementStringParam(string param)
	{
		// Parses the path and keeps the token only when it is a string field. All other paths give
		// null.
		TranslationTokenCard token = Parse(param);
		return token != null && token.IsStringField() ? token : null;
	}

	/// <summary>
	/// Parameters whose value is a number or a name, when the part they name exists.
	/// </summary>
	public static TranslationToken ParseCardTextReplacementIntegerParam(ILocalizationEffectPower cardData, string param)
	{
		// Same parse as above with the opposite filter, so a path is accepted by at most one of
		// the two entry points.
		TranslationTokenCard token = Parse(param);
		return token != null && !token.IsStringField() ? token : null;
	}

	private static TranslationTokenCard Parse(string param)
	{
		if (string.IsNullOrEmpty(param))
		{
			return null;
		}
		// Trimming and lower-casing make "Effect0.Power " and "effect0.power" the same path. An
		// empty segment, as in "effect0..power", fails both the regex and the field lookup, so the
		// whole path gives null.
		string[] segments = param.Trim().ToLowerInvariant().Split('.');
		int position = 0;
		int triggerIndex = -1;
		// The regex name group must equal "trigger" exactly, so "chartrigger0" is not taken as a
		// trigger prefix. A triggerIndex of -1 means the card itself.
		if (TryIndexed(segments, position, "trigger", out int index))
		{
			triggerIndex = index;
			position++;
		}
		// "playedcost" is accepted only as the last segment: alone, or after a trigger prefix as
		// in "trigger1.playedcost".
		if (position == segments.Length - 1 && segments[position] == "playedcost")
		{
			return new TranslationTokenCard(triggerIndex, TranslationTokenCard.Source.Card, 0, 0, 0, TranslationTokenCard.Field.PlayedCost);
		}
		TranslationTokenCard.Source source;
		int effectIndex = 0;
		// Effect is tested before the bare upgrade source. That lets "effect0.upgrade.damage"
		// become EffectUpgrade, with index 0, while "upgrade0.damage" stays Upgrade.
		if (TryIndexed(segments, position, "effect", out index))
		{
			source = TranslationTokenCard.Source.Effect;
			position++;
			if (position < segments.Length && segments[position] == "upgrade")
			{
				source = TranslationTokenCard.Source.EffectUpgrade;
				position++;
			}
		}
		else if (TryIndexed(segments, position, "trait", out index))
		{
			source = TranslationTokenCard.Source.Trait;
			position++;
		}
		else if (TryIndexed(segments, position, "upgrade", out index))
		{
			source = TranslationTokenCard.Source.Upgrade;
			position++;
		}
		else if (TryIndexed(segments, position, "roommodifier", out index))
		{
			source = TranslationTokenCard.Source.RoomModifier;
			position++;
		}
		else if (TryIndexed(segments, position, "chartrigger", out index) && TryIndexed(segments, position + 1, "effect", out effectIndex))
		{
			source = TranslationTokenCard.Source.CharacterTrigger;
			position += 2;
		}
		else
		{
			return null;
		}
		// A path that ends at its source, such as "trait0", has no field and is rejected.
		if (position >= segments.Length)
		{
			return null;
		}
		string fieldName = segments[position];
		// A status segment consumes one segment, or two when "name" follows it. A bare "status"
		// has no digit, so TryIndexed fails and the segment is read as the field "status" with
		// statusIndex 0.
		if (TryIndexed(segments, position, "status", out int statusIndex))
		{
			fieldName = position + 1 < segments.Length && segments[position + 1] == "name" ? "statusname" : "status";
			position++;
			if (fieldName == "statusname")
			{
				position++;
			}
		}
		else
		{
			position++;
		}
		// Every segment must be consumed, so "trait0.power.x" is rejected. The field is not
		// checked against the source here; each value getter decides what a field means for its
		// source.
		if (position != segments.Length || !TryGetField(fieldName, out TranslationTokenCard.Field field))
		{
			return null;
		}
		// For example, "trigger1.effect0.status2.name" gives triggerIndex 1, Effect, index 0,
		// effectIndex 0, statusIndex 2 and StatusName.
		return new TranslationTokenCard(triggerIndex, source, index, effectIndex, statusIndex, field);
	}

	private static bool TryIndexed(string[] segments, int position, string name, out int index)
	{
		index = 0;
		if (position >= segments.Length)
		{
			return false;
		}
		Match match = IndexedSegment.Match(segments[position]);
		if (!match.Success || match.Groups["name"].Value != name)
		{
			return false;
		}
		index = int.Parse(match.Groups["index"].Value);
		return true;
	}

	private static bool TryGetField(string name, out TranslationTokenCard.Field field)
	{
		switch (name)
		{
			case "power": field = TranslationTokenCard.Field.Power; return true;
			case "min": field = TranslationTokenCard.Field.MinPower; return true;
			case "max": field = TranslationTokenCard.Field.MaxPower; return true;
			case "additional": field = TranslationTokenCard.Field.AdditionalPower; return true;
			case "additional1": field = TranslationTokenCard.Field.AdditionalPower1; return true;
			case "power2": field = TranslationTokenCard.Field.Power2; return true;
			case "power3": field = TranslationTokenCard.Field.Power3; return true;
			case "status": field = TranslationTokenCard.Field.StatusCount; return true;
			case "statusname": field = TranslationTokenCard.Field.StatusName; return true;
			case "card": field = TranslationTokenCard.Field.CardName; return true;
			case "character": field = TranslationTokenCard.Field.CharacterName; return true;
			case "damage": field = TranslationTokenCard.Field.Damage; return true;
			case "hp": field = TranslationTokenCard.Field.HP; return true;
			case "heal": field = TranslationTokenCard.Field.Heal; return true;
			case "size": field = TranslationTokenCard.Field.Size; return true;
			case "cost": field = TranslationTokenCard.Field.CostReduction; return true;
			// Unknown names return false. The Power assigned here only fills the out parameter.
			default: field = TranslationTokenCard.Field.Power; return false;
		}
	}

	/// <summary>
	/// Resolves a trigger token to the trigger it names; the token's own owner otherwise.
	/// </summary>
	private static ILocalizationEffectPower GetOwner(ILocalizationEffectPower cardData, TranslationTokenCard token)
	{
		// A trigger index selects the owner's trigger, which callers must treat as possibly null.
		return token.triggerIndex < 0 ? cardData : cardData.GetCardTriggerDataOrState(token.triggerIndex);
	}

	/// <summary>
	/// The name of a status effect; empty for other tokens.
	/// </summary>
	public static string GetCardTextReplacementStringValue(ILocalizationEffectPower cardData, RelicManager relicManager, TranslationToken token, out bool modified)
	{
		modified = false;
		// Anything that is not a card token, or is not a string field, yields an empty string
		// rather than null.
		if (!(token is TranslationTokenCard cardToken) || !cardToken.IsStringField())
		{
			return string.Empty;
		}
		// Calling with no relic manager makes GetStatusStack read the unmodified stacks. A status
		// index past the end gives an empty name.
		StatusEffectStackData stack = GetStatusStack(GetOwner(cardData, cardToken), cardToken, null, null, null);
		return stack != null ? CardTextHelper.GetStatusEffectName(stack.statusId) : string.Empty;
	}

	/// <summary>
	/// The name of the card or character an effect names; empty for other tokens.
	/// </summary>
	public static string GetCardTextReplacementNameValue(ILocalizationEffectPower cardData, RelicManager relicManager, SaveManager saveManager, CharacterState characterContext, TranslationToken token, CardState cardState)
	{
		if (!(token is TranslationTokenCard cardToken) || !cardToken.IsNameField())
		{
			return string.Empty;
		}
		ICardEffectDataOrState effect = GetEffect(GetOwner(cardData, cardToken), cardToken);
		if (effect == null)
		{
			return string.Empty;
		}
		// A name field is either CardName or CharacterName, so every other field reaching this
		// point is read as a character.
		if (cardToken.field == TranslationTokenCard.Field.CardName)
		{
			CardData card = effect.GetParamCardData();
			return card != null ? card.GetNameKey().Localize() : string.Empty;
		}
		// The character is read through the concrete state or data type. Any other implementation
		// yields null and so an empty name.
		CharacterData character = effect is CardEffectState state ? state.GetParamCharacterData() : (effect as CardEffectData)?.GetParamCharacterData();
		return character != null ? character.GetNameKey().Localize() : string.Empty;
	}

	/// <summary>
	/// The number a token stands for as it stands now (upgrades, relics and the character taken
	/// into account); modified when that differs from the authored value. Null for tokens that
	/// are not numbers or whose part is missing.
	/// </summary>
	public static int? GetCardTextReplacementIntegerValue(ILocalizationEffectPower cardData, RelicManager relicManager, SaveManager saveManager, CharacterState characterContext, TranslationToken token, CardState cardState, out bool modified)
	{
		modified = false;
		// String and name tokens belong to the other two getters, so they return null here.
		if (!(token is TranslationTokenCard cardToken) || cardToken.IsStringField() || cardToken.IsNameField())
		{
			return null;
		}
		ILocalizationEffectPower owner = GetOwner(cardData, cardToken);
		if (owner == null)
		{
			return null;
		}
		switch (cardToken.source)
		{
			case TranslationTokenCard.Source.Card:
				// The Card source is produced only by "playedcost".
				return owner.GetCardPlayedCostStatModifier();
			case TranslationTokenCard.Source.Effect:
			case TranslationTokenCard.Source.CharacterTrigger:
				return GetEffectValue(owner, cardToken, relicManager, characterContext, cardState, out modified);
			case TranslationTokenCard.Source.Trait:
				return GetTraitValue(owner, cardToken, relicManager, saveManager, characterContext, cardState, out modified);
			case TranslationTokenCard.Source.Upgrade:
				// The starting-upgrade index is bounds-checked against the owner's upgrade list.
				// Upgrade values never set modified.
				return cardToken.index < owner.GetUpgradeData().Count ? GetUpgradeValue(owner.GetUpgradeData()[cardToken.index], cardToken.field) : null;
			case TranslationTokenCard.Source.EffectUpgrade:
				CardUpgradeData upgrade = GetEffect(owner, cardToken)?.GetParamCardUpgradeData();
				return upgrade != null ? GetUpgradeValue(upgrade, cardToken.field) : null;
			case TranslationTokenCard.Source.RoomModifier:
				RoomModifierData roomModifier = owner.GetRoomModifierData(cardToken.index);
				if (roomModifier == null)
				{
					return null;
				}
				// "power2" reads the second param, and every other field reads the first, so
				// "roommodifier0.damage" also returns GetParamInt.
				return cardToken.field == TranslationTokenCard.Field.Power2 ? roomModifier.GetParamInt2() : roomModifier.GetParamInt();
			default:
				return null;
		}
	}

	private static ICardEffectDataOrState GetEffect(ILocalizationEffectPower owner, TranslationTokenCard token)
	{
		if (owner == null)
		{
			return null;
		}
		if (token.source == TranslationTokenCard.Source.CharacterTrigger)
		{
			CharacterTriggerData trigger = owner.GetCharacterTriggerData(token.index);
			// Both the trigger and the effect within it are looked up by index. A missing trigger
			// or an effect index past its effects gives null.
			if (trigger == null || token.effectIndex >= trigger.GetEffects().Count)
			{
				return null;
			}
			return trigger.GetEffects()[token.effectIndex];
		}
		return owner.GetEffectDataOrState(token.index);
	}

	private static StatusEffectStackData GetStatusStack(ILocalizationEffectPower owner, TranslationTokenCard token, RelicManager relicManager, CharacterState characterContext, CardState cardState)
	{
		StatusEffectStackData[] stacks;
		int statusIndex = token.statusIndex;
		if (token.source == TranslationTokenCard.Source.Trait)
		{
			ICardTraitDataOrState trait = owner?.GetCardTraitDataOrState(token.index);
			if (trait == null)
			{
				return null;
			}
			// With a relic manager, the trait stacks are adjusted for relics, character and card.
			// Without one, the authored stacks are returned, which is how callers get the value to
			// compare against.
			stacks = relicManager != null ? trait.GetParamStatusEffectStackDataModified(relicManager, characterContext, cardState) : trait.GetParamStatusEffects();
		}
		else
		{
			ICardEffectDataOrState effect = GetEffect(owner, token);
			if (effect == null)
			{
				return null;
			}
			// An effect that disallows stack modifiers always shows its authored stacks, even when
			// a relic manager is given.
			stacks = relicManager != null && !effect.GetDisallowStatusEffectStackModifiers() ? effect.GetParamStatusEffectStackDataModified(relicManager, characterContext, cardState) : effect.GetParamStatusEffectStackData();
		}
		// A status index past the end of the stacks gives null rather than failing.
		return stacks != null && statusIndex < stacks.Length ? stacks[statusIndex] : null;
	}

	private static int? GetEffectValue(ILocalizationEffectPower owner, TranslationTokenCard token, RelicManager relicManager, CharacterState characterContext, CardState cardState, out bool modified)
	{
		modified = false;
		ICardEffectDataOrState effect = GetEffect(owner, token);
		if (effect == null)
		{
			return null;
		}
		int value;
		int authored;
		switch (token.field)
		{
			case TranslationTokenCard.Field.Power:
				value = effect.GetParamInt();
				authored = effect.GetUnmodifiedParamInt();
				break;
			case TranslationTokenCard.Field.MinPower:
				value = effect.GetParamMinInt();
				authored = effect.GetUnmodifiedParamMinInt();
				break;
			case TranslationTokenCard.Field.MaxPower:
				value = effect.GetParamMaxInt();
				authored = effect.GetUnmodifiedParamMaxInt();
				break;
			case TranslationTokenCard.Field.AdditionalPower:
				// The additional values have no unmodified form here, so value and authored are
				// equal and they are never marked modified.
				value = authored = effect is CardEffectState state ? state.GetAdditionalParamInt() : ((CardEffectData)effect).GetAdditionalParamInt();
				break;
			case TranslationTokenCard.Field.AdditionalPower1:
				value = authored = effect is CardEffectState state1 ? state1.GetAdditionalParamInt1() : ((CardEffectData)effect).GetAdditionalParamInt1();
				break;
			case TranslationTokenCard.Field.StatusCount:
				StatusEffectStackData stack = GetStatusStack(owner, token, relicManager, characterContext, cardState);
				// The second lookup passes nulls to get the authored stack. For example, 3
				// authored stacks raised to 5 by a relic give 5 with modified true.
				StatusEffectStackData authoredStack = GetStatusStack(owner, token, null, null, null);
				if (stack == null)
				{
					return null;
				}
				value = stack.count;
				// When no authored stack is found, the current count stands in for it, so the
				// value is not marked modified.
				authored = authoredStack != null ? authoredStack.count : stack.count;
				break;
			default:
				return null;
		}
		modified = value != authored;
		return value;
	}

	private static int? GetTraitValue(ILocalizationEffectPower owner, TranslationTokenCard token, RelicManager relicManager, SaveManager saveManager, CharacterState characterContext, CardState cardState, out bool modified)
	{
		modified = false;
		ICardTraitDataOrState trait = owner.GetCardTraitDataOrState(token.index);
		if (trait == null)
		{
			return null;
		}
		switch (token.field)
		{
			case TranslationTokenCard.Field.Power:
				// With a save manager the trait's modified param is shown. For example, an
				// authored 4 shown as 6 is marked modified.
				int value = saveManager != null ? trait.GetModifiedParamInt(saveManager) : trait.GetParamInt();
				modified = value != trait.GetParamInt();
				return value;
			case TranslationTokenCard.Field.Power2:
				// Power2 and Power3 are returned as authored and never mark the value modified.
				return trait.GetParamInt2();
			case TranslationTokenCard.Field.Power3:
				return trait.GetParamInt3();
			case TranslationTokenCard.Field.StatusCount:
				StatusEffectStackData stack = GetStatusStack(owner, token, relicManager, characterContext, cardState);
				StatusEffectStackData authoredStack = GetStatusStack(owner, token, null, null, null);
				if (stack == null)
				{
					return null;
				}
				// Unlike the effect case, modified is set only when an authored stack was found to
				// compare against.
				modified = authoredStack != null && stack.count != authoredStack.count;
				return stack.count;
			default:
				return null;
		}
	}

	/// <summary>
	/// The values are read straight from the upgrade data. Fields without an upgrade meaning, such
	/// as Power, give null.
	/// </summary>
	private static int? GetUpgradeValue(CardUpgradeData upgrade, TranslationTokenCard.Field field)
	{
		switch (field)
		{
			case TranslationTokenCard.Field.Damage:
				return upgrade.GetBonusDamage();
			case TranslationTokenCard.Field.HP:
				return upgrade.GetBonusHP();
			case TranslationTokenCard.Field.Heal:
				return upgrade.GetBonusHeal();
			case TranslationTokenCard.Field.Size:
				return upgrade.GetBonusSize();
			case TranslationTokenCard.Field.CostReduction:
				return upgrade.GetCostReduction();
			default:
				return null;
		}
	}
}
