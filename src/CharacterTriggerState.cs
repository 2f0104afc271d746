using System.Collections.Generic;

/// <summary>
/// A trigger a unit carries in battle: its CharacterTriggerData with the effect states made from
/// it, and whether it has fired (apart for previews).
/// </summary>
public class CharacterTriggerState
{
	public string triggerId = string.Empty;
	public bool canDisplayOnCharacter = true;
	public int tooltipPriority;
	public bool isNoCountModifiersAllowed;
	public bool isSuppressTriggerNotificationOverride;

	private CharacterTriggerData triggerData;
	private readonly List<CardEffectState> effectStates = new List<CardEffectState>();
	private readonly List<CardEffectState> repeatEffectStates = new List<CardEffectState>();
	private bool fromEquipment;
	private bool hideTriggerTooltip;
	private bool hasTriggeredOnce;
	private bool hasTriggeredOncePreview;

	public void Setup(CharacterTriggerData setTriggerData, Team.Type team, SaveManager saveManager, bool suppressTriggerNotificationOverride = false, bool setFromEquipment = false)
	{
		triggerData = setTriggerData;
		isSuppressTriggerNotificationOverride = suppressTriggerNotificationOverride;
		fromEquipment = setFromEquipment;
		effectStates.Clear();
		repeatEffectStates.Clear();
		foreach (CardEffectData effectData in setTriggerData.GetEffects())
		{
			CardEffectState effectState = new CardEffectState();
			effectState.Setup(effectData, team, saveManager);
			effectStates.Add(effectState);
			// A stackable effect handles every fire of the trigger in its first one.
			if (!(effectState.GetCardEffect() is CardEffectBase cardEffect && cardEffect.IsTriggerStackable))
			{
				repeatEffectStates.Add(effectState);
			}
		}
	}

	public CharacterTriggerData GetTriggerData()
	{
		return triggerData;
	}

	public CharacterTriggerData.Trigger GetTrigger()
	{
		return triggerData.GetTrigger();
	}

	public bool IsFromEquipment()
	{
		return fromEquipment;
	}

	public List<CardEffectState> GetEffectStates()
	{
		return effectStates;
	}

	/// <summary>
	/// The effects to run on one fire of the trigger. Later fires of the same activation leave out
	/// the stackable effects, which counted every fire on the first.
	/// </summary>
	public List<CardEffectState> GetEffects(bool firstFire = true)
	{
		return firstFire ? effectStates : repeatEffectStates;
	}

	/// <summary>
	/// Unit-ability triggers run out of sight and even while the unit is silenced.
	/// </summary>
	public bool GetHideVisualAndIgnoreSilence()
	{
		return CharacterTriggerData.IsSpecialAbilityTrigger(GetTrigger());
	}

	public bool GetHasTriggeredOnce(bool previewMode)
	{
		return previewMode ? hasTriggeredOncePreview : hasTriggeredOnce;
	}

	/// <summary>
	/// Outside preview the preview flag follows the real one, so a new preview starts from the board.
	/// </summary>
	public void SetHasTriggeredOnce(bool triggered, bool previewMode)
	{
		hasTriggeredOncePreview = triggered;
		if (!previewMode)
		{
			hasTriggeredOnce = triggered;
		}
	}

	public void SetHideTriggerTooltip(bool hide)
	{
		hideTriggerTooltip = hide;
	}

	public bool ShouldDisplayOnCharacter()
	{
		return canDisplayOnCharacter && !hideTriggerTooltip && !GetHideVisualAndIgnoreSilence();
	}

	public bool ShouldShowTriggerNotification()
	{
		return !GetHideVisualAndIgnoreSilence() && !triggerData.IsSuppressTriggerNotification() && !isSuppressTriggerNotificationOverride;
	}

	/// <summary>
	/// The trigger's keyword, shown over the unit as it fires.
	/// </summary>
	public string GetNotificationKey()
	{
		return "CharacterTriggerData_" + GetTrigger() + "_Name";
	}

	/// <summary>
	/// Extra text shown with the keyword; empty when the trigger has none.
	/// </summary>
	public string GetBonusNotificationKey()
	{
		string descriptionKey = triggerData.GetDescriptionKey();
		return string.IsNullOrEmpty(descriptionKey) ? string.Empty : descriptionKey + "_Notification";
	}
}
