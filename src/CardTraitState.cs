/*
 * A base class for runtime card traits: Setup links each instance to its authored CardTraitData
 * and parent card. Parameters are read through that data, except paramInt, which is copied at
 * Setup and can be changed per instance. The virtual hooks, such as damage, healing, draw, play,
 * discard and cost, return their input or a neutral value (true, 0, 1, an empty coroutine), so a
 * subclass overrides only the calls it alters. CardTraitData builds a prototype of the named
 * subclass to read GetTraitIsRemovable and DrawOnDeploymentPhase without a card.
 */
using System.Collections;

/// <summary>
/// A trait on a card in play, made from the CardTraitData that names its class. The base answers
/// every question the card and the managers ask a trait with "no change"; each trait class
/// overrides what it alters. Its text comes from the keys "&lt;ClassName&gt;_CardText",
/// "&lt;ClassName&gt;_CurrentEffectText" and "&lt;ClassName&gt;_SupplementalText", whose
/// parameters the parent card fills.
/// </summary>
public abstract class CardTraitState : ICardTraitDataOrState
{
	/// <summary>
	/// Passed by value to the damage hooks; a hook's change is returned as the int result, not
	/// written back into the struct.
	/// </summary>
	public struct ApplyingDamageParameters
	{
		public int damage;
		public Damage.Type damageType;
		public CharacterState attacker;
		public CharacterState targetCharacter;
		public CardState damageSourceCard;
	}

	public struct ApplyingHealParameters
	{
		public int healAmount;
	}

	/// <summary>
	/// Stays null when Setup gets no data; the getters below then fall back to the class name,
	/// StackMode.None, 0 or empty arrays.
	/// </summary>
	private CardTraitData cardTraitData;
	private CardState parentCardState;
	private bool isTemporaryReplacement;
	/// <summary>
	/// A copy of the data's value, so SetParamInt changes only this trait instance and leaves the
	/// shared CardTraitData untouched.
	/// </summary>
	private int paramInt;

	public virtual void Setup(CardTraitData traitData, CardState parentCard, bool isTempReplacement = false)
	{
		cardTraitData = traitData;
		parentCardState = parentCard;
		isTemporaryReplacement = isTempReplacement;
		// With no data, paramInt starts at 0.
		paramInt = traitData != null ? traitData.GetParamInt() : 0;
	}

	public CardTraitData GetCardTraitData()
	{
		return cardTraitData;
	}

	protected CardState GetParentCardState()
	{
		return parentCardState;
	}

	public string GetTraitStateName()
	{
		// Falls back to the runtime class name, which is the same name CardTraitData uses to find
		// this class by its type name.
		return cardTraitData != null ? cardTraitData.GetTraitStateName() : GetType().Name;
	}

	public CardTraitData.StackMode GetStackMode()
	{
		return cardTraitData != null ? cardTraitData.GetStackMode() : CardTraitData.StackMode.None;
	}

	public bool IsTemporaryReplacement()
	{
		return isTemporaryReplacement;
	}

	public int GetParamInt()
	{
		return paramInt;
	}

	public void SetParamInt(int value)
	{
		paramInt = value;
	}

	/// <summary>
	/// Returns the instance value unchanged and ignores saveManager; only an override would apply
	/// modifiers here.
	/// </summary>
	public int GetModifiedParamInt(SaveManager saveManager)
	{
		return paramInt;
	}

	public int GetParamInt2()
	{
		return cardTraitData != null ? cardTraitData.GetParamInt2() : 0;
	}

	public int GetParamInt3()
	{
		return cardTraitData != null ? cardTraitData.GetParamInt3() : 0;
	}

	public StatusEffectStackData[] GetParamStatusEffects()
	{
		return cardTraitData != null ? cardTraitData.GetParamStatusEffects() : System.Array.Empty<StatusEffectStackData>();
	}

	public int GetModifiedStatusEffectStacks(StatusEffectStackData statusEffectStackData)
	{
		// Without data the authored count is returned as is; CardTraitData also returns the count
		// unchanged.
		return cardTraitData != null ? cardTraitData.GetModifiedStatusEffectStacks(statusEffectStackData) : statusEffectStackData.count;
	}

	public CardUpgradeData GetCardUpgradeDataParam()
	{
		return cardTraitData?.GetCardUpgradeDataParam();
	}

	public StatusEffectStackData[] GetParamStatusEffectStackDataModified(RelicManager relicManager, CharacterState onCharacter, CardState cardContext, bool includeAdders = true, bool applyDuality = false)
	{
		if (cardTraitData == null)
		{
			return System.Array.Empty<StatusEffectStackData>();
		}
		return cardTraitData.GetParamStatusEffectStackDataModified(relicManager, onCharacter, cardContext, includeAdders, applyDuality);
	}

	public virtual string GetCardText()
	{
		return LocalizeTraitText("CardText");
	}

	public virtual string GetCurrentEffectText(CardStatistics cardStatistics, SaveManager saveManager, RelicManager relicManager)
	{
		return LocalizeTraitText("CurrentEffectText");
	}

	public virtual string GetCardSupplementalText()
	{
		return LocalizeTraitText("SupplementalText");
	}

	private string LocalizeTraitText(string suffix)
	{
		// The key uses the runtime class name. Example: a CardTraitFreeze asks for
		// "CardTraitFreeze_CardText".
		string key = GetType().Name + "_" + suffix;
		// A missing key gives an empty string instead of the raw key, so traits without text add
		// nothing to the card.
		if (!key.HasTranslation())
		{
			return string.Empty;
		}
		// The parent card fills the key's parameters; a trait without a parent card localizes with
		// a null context.
		ILocalizationParameterContext context = parentCardState != null ? new CardEffectLocalizationContext(parentCardState, null, parentCardState) : null;
		return key.Localize(context);
	}

	/// <summary>
	/// A description of several words is made a sentence of its own in the card text.
	/// </summary>
	public virtual bool HasMultiWordDesc()
	{
		return false;
	}

	public virtual bool GetEffectTextSuppressed()
	{
		return false;
	}

	public virtual bool GetTraitIsRemovable()
	{
		return true;
	}

	public virtual bool GetIsDiscardable()
	{
		return true;
	}

	public virtual bool GetIsCopyable()
	{
		return true;
	}

	public virtual bool IgnoreDraw()
	{
		return false;
	}

	/// <summary>
	/// CardTraitData reads this from a prototype instance, so an override must not depend on Setup
	/// having been called.
	/// </summary>
	public virtual bool DrawOnDeploymentPhase
	{
		get
		{
			return false;
		}
	}

	public virtual bool ShouldSuppressCameraShake()
	{
		return false;
	}

	/// <summary>
	/// Returns whether the card may be played. An override that returns false should also set
	/// selectionError, as CardTraitCorruptRestricted does with Unplayable.
	/// </summary>
	public virtual bool GetIsPlayableFromHand(CardManager cardManager, RoomManager roomManager, out CommonSelectionBehavior.SelectionError selectionError)
	{
		selectionError = CommonSelectionBehavior.SelectionError.None;
		return true;
	}

	public virtual int GetModifiedCost(int cost, CardState cardState, CardStatistics cardStatistics, MonsterManager monsterManager)
	{
		return cost;
	}

	/// <summary>
	/// The cost of another card in hand, as this card, while in hand, changes it.
	/// </summary>
	public virtual int GetHandModifiedCost(int cost, CardState handCard, CardState cardState, CardStatistics cardStatistics, MonsterManager monsterManager)
	{
		return cost;
	}

	/// <summary>
	/// 1 and 0 are the neutral values for multiplying and adding, so a trait that does not override
	/// these leaves magic power as it is.
	/// </summary>
	public virtual int GetMagicPowerMultiplier()
	{
		return 1;
	}

	public virtual int GetMagicPowerAdditive(CardManager cardManager)
	{
		return 0;
	}

	public virtual bool OnCardBeingUpgraded(CardState cardState, CardState sourceCard, CardUpgradeState upgradeState, ICoreGameManagers coreGameManagers)
	{
		return true;
	}

	/// <summary>
	/// The result is the damage to apply; the base passes damageParams.damage through unchanged.
	/// </summary>
	public virtual int OnApplyingDamage(ApplyingDamageParameters damageParams, ICoreGameManagers coreGameManagers)
	{
		return damageParams.damage;
	}

	public virtual IEnumerator OnDamageWasApplied(ApplyingDamageParameters damageParams, ICoreGameManagers coreGameManagers)
	{
		yield break;
	}

	public virtual int OnApplyingBuffDamageToUnit(ApplyingDamageParameters damageParams, ICoreGameManagers coreGameManagers)
	{
		return damageParams.damage;
	}

	public virtual int OnApplyingHeal(ApplyingHealParameters healParams, ICoreGameManagers coreGameManagers)
	{
		return healParams.healAmount;
	}

	public virtual int OnApplyingTrainHeal(ApplyingHealParameters healParams, ICoreGameManagers coreGameManagers)
	{
		return healParams.healAmount;
	}

	/// <summary>
	/// The base answers 0 from this and the other int-returning event hooks below that have no
	/// input value to pass through.
	/// </summary>
	public virtual int OnStatusEffectApplied(CharacterState character, CardState sourceCard, ICoreGameManagers coreGameManagers, string statusId, int numStacks)
	{
		return 0;
	}

	public virtual int OnStatusEffectRemoved(CharacterState character, CardState sourceCard, ICoreGameManagers coreGameManagers, string statusId, int numStacks)
	{
		return 0;
	}

	public virtual int OnMoonPhaseAdvanced(CardState cardState, ICoreGameManagers coreGameManagers)
	{
		return 0;
	}

	public virtual void OnTraitAdded(CardState cardState, ICoreGameManagers coreGameManagers)
	{
	}

	public virtual IEnumerator OnTraitAddedToDeck(ICoreGameManagers coreGameManagers)
	{
		yield break;
	}

	public virtual void UpdateTraitOnDeckChanged(CardState cardState, SaveManager saveManager)
	{
	}

	/// <summary>
	/// CardStatistics.OnPlayerResourceChanged yields this for each matching trait and updates the
	/// card text only after all of them finish.
	/// </summary>
	public virtual IEnumerator OnTraitUpdatedForPlayerResource(CardState cardState, CharacterState character, ICoreGameManagers coreGameManagers)
	{
		yield break;
	}

	public virtual void OnTraitStateReset()
	{
	}

	public virtual void OnDeckShuffled(CardState cardState, ICoreGameManagers coreGameManagers)
	{
	}

	public virtual void OnPreOpeningHand(CardState cardState, ICoreGameManagers coreGameManagers)
	{
	}

	public virtual void OnCharacterKilled(CharacterState killedCharacter, SpawnPoint spawnPoint, ICoreGameManagers coreGameManagers)
	{
	}

	public virtual void OnPreDrawingHand(CardState cardState, ICoreGameManagers coreGameManagers)
	{
	}

	/// <summary>
	/// How much deeper into the draw pile the hand draw reaches because of this card.
	/// </summary>
	public virtual int OnDrawingHand(CardState cardState, ICoreGameManagers coreGameManagers)
	{
		return 0;
	}

	public virtual void OnCardDrawn(CardState cardState, ICoreGameManagers coreGameManagers)
	{
	}

	public virtual IEnumerator OnPreCardPlayed(CardState cardState, ICoreGameManagers coreGameManagers)
	{
		yield break;
	}

	public virtual IEnumerator OnCardPlayed(CardState cardState, ICoreGameManagers coreGameManagers)
	{
		yield break;
	}

	public virtual IEnumerator OnCardDiscarded(CardManager.DiscardCardParams discardCardParams, ICoreGameManagers coreGameManagers)
	{
		yield break;
	}
}
