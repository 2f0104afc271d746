/*
 * Builds the runtime form of a card trigger from its data. Setup makes one CardEffectState per
 * card effect and one CardTriggerState per trigger effect, each bound to the parent card, and
 * replaces whatever an earlier Setup built. The ILocalizationEffectPower members let the card text
 * code read this trigger's effects by index through CardState's text replacement helpers, while
 * traits, nested triggers, character triggers, room modifiers and upgrades always come back empty.
 * Setup has to run before GetTrigger, GetDescriptionKey or GetDebugName, because those read the
 * stored data without checking it for null.
 */
using System.Collections.Generic;

/// <summary>
/// A card trigger in play: made from its CardTriggerEffectData, with the trigger effects and the
/// card effects that run when it fires. Its description takes its parameters from its effects.
/// </summary>
public sealed class CardTriggerEffectState : ILocalizationEffectPower
{
	/// <summary>
	/// This one list is shared by every instance and returned by GetUpgradeData, so anything added
	/// through that result would show up on all of them.
	/// </summary>
	private static readonly List<CardUpgradeData> noUpgrades = new List<CardUpgradeData>();

	private CardTriggerEffectData cardTriggerEffectData;
	private CardState parentCardState;
	private readonly List<CardEffectState> cardEffectStates = new List<CardEffectState>();
	private readonly List<CardTriggerState> triggerEffectStates = new List<CardTriggerState>();
	private string triggerId;
	private bool forceUpgradeHighlightOnCardText;

	public void Setup(CardTriggerEffectData data, CardState parentCard, SaveManager saveManager = null)
	{
		cardTriggerEffectData = data;
		parentCardState = parentCard;
		// Clearing first means a second Setup on the same object rebuilds both lists instead of
		// adding to the old entries.
		cardEffectStates.Clear();
		triggerEffectStates.Clear();
		foreach (CardEffectData effectData in data.GetCardEffects())
		{
			CardEffectState effectState = new CardEffectState();
			// saveManager defaults to null and is passed on unchanged.
			effectState.Setup(effectData, parentCard, saveManager);
			cardEffectStates.Add(effectState);
		}
		foreach (CardTriggerData triggerData in data.GetTriggerEffects())
		{
			CardTriggerState triggerState = new CardTriggerState();
			triggerState.Setup(triggerData, parentCard);
			triggerEffectStates.Add(triggerState);
		}
	}

	public CardTriggerEffectData GetCardTriggerEffectData()
	{
		return cardTriggerEffectData;
	}

	public bool IsTriggerData(CardTriggerEffectData data)
	{
		return cardTriggerEffectData == data;
	}

	public CardTriggerType GetTrigger()
	{
		return cardTriggerEffectData.GetTrigger();
	}

	public string GetDescriptionKey()
	{
		return cardTriggerEffectData.GetDescriptionKey();
	}

	/// <summary>
	/// The card effects that run when the trigger fires.
	/// </summary>
	public List<CardEffectState> GetCardEffectParams()
	{
		// This returns the live list, not a copy, so changes a caller makes show up in this
		// trigger's effects.
		return cardEffectStates;
	}

	/// <summary>
	/// The trigger effects that run before the card effects.
	/// </summary>
	public List<CardTriggerState> GetTriggerEffectParams()
	{
		return triggerEffectStates;
	}

	public string GetTriggerId()
	{
		return triggerId;
	}

	public void SetTriggerId(string id)
	{
		triggerId = id;
	}

	public bool GetForceUpgradeHighlightOnCardText()
	{
		return forceUpgradeHighlightOnCardText;
	}

	public void SetForceUpgradeHighlightOnCardText(bool force)
	{
		forceUpgradeHighlightOnCardText = force;
	}

	public string GetDebugName()
	{
		// Reads as "<trigger> of <card debug name>", for example "OnKill of X" for a card named X,
		// and uses CardState.NameNone when there is no parent card.
		return cardTriggerEffectData.GetTrigger() + " of " + (parentCardState != null ? parentCardState.GetDebugName() : CardState.NameNone);
	}

	public ICardEffectDataOrState GetEffectDataOrState(int effectIdx)
	{
		// Only the upper bound is checked: with two effects, index 1 returns the second effect and
		// index 2 returns null.
		return effectIdx < cardEffectStates.Count ? cardEffectStates[effectIdx] : null;
	}

	public int GetNumTraits()
	{
		// Zero traits, which agrees with GetCardTraitDataOrState returning null for every index.
		return 0;
	}

	public ICardTraitDataOrState GetCardTraitDataOrState(int traitIdx)
	{
		return null;
	}

	public ILocalizationEffectPower GetCardTriggerDataOrState(int triggerIdx)
	{
		return null;
	}

	public CharacterTriggerData GetCharacterTriggerData(int triggerIdx)
	{
		return null;
	}

	public RoomModifierData GetRoomModifierData(int index)
	{
		return null;
	}

	public int GetCardPlayedCostStatModifier()
	{
		// Falls back to 0 when no parent card was given to Setup.
		return parentCardState != null ? parentCardState.GetCardPlayedCostStatModifier() : 0;
	}

	public IReadOnlyList<CardUpgradeData> GetUpgradeData()
	{
		return noUpgrades;
	}

	public TranslationToken ParseLocalizationParameter(string param)
	{
		return CardState.ParseCardTextReplacementParam(this, param);
	}

	public string GetLocalizationParameterValue(TranslationToken token, RelicManager relicManager, SaveManager saveManager, CharacterState characterContext, CardState cardContext)
	{
		return CardState.GetCardTextReplacementValue(this, relicManager, saveManager, characterContext, token, cardContext);
	}

	public int? GetLocalizationParameterPluralAmount(TranslationToken token, RelicManager relicManager, SaveManager saveManager, CharacterState characterContext, CardState cardContext)
	{
		// The out flag is discarded, and only the nullable amount used for plural forms is
		// returned.
		return CardTextReplacements.GetCardTextReplacementIntegerValue(this, relicManager, saveManager, characterContext, token, cardContext, out bool _);
	}
}
