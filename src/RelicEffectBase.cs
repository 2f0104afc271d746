using System.Collections.Generic;

public abstract class RelicEffectBase : IRelicEffect, IOverridesEditorInspectorDescriptions
{
	protected RelicState _srcRelicState;
	protected RelicData _srcRelicData;
	protected RelicEffectData _srcRelicEffectData;

	public RelicEffectData SourceRelicEffectData => _srcRelicEffectData;

	public virtual bool CanApplyInPreviewMode => false;

	public virtual bool CanShowNotifications => true;

	public abstract PropDescriptions CreateEditorInspectorDescriptions();

	public virtual void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
	{
		_srcRelicState = relicState;
		_srcRelicData = relicData;
		_srcRelicEffectData = relicEffectData;
	}

	public virtual bool AreConditionsTrue(CardStatistics cardStatistics)
	{
		return true;
	}

	public string GetRelicDataId()
	{
		return _srcRelicData != null ? _srcRelicData.GetID() : string.Empty;
	}

	/// <summary>
	/// The relic's activated text; empty when its key has no translation.
	/// </summary>
	public virtual string GetActivatedDescription()
	{
		string key = _srcRelicData.GetRelicActivatedKey();
		if (!key.HasTranslation())
		{
			return string.Empty;
		}
		return key.Localize();
	}

	/// <summary>
	/// Tells the relic listeners that this effect did something; with a character, its activated
	/// text also shows over that unit.
	/// </summary>
	protected void NotifyRelicTriggered(RelicManager relicManager, CharacterState character = null)
	{
		if (relicManager != null)
		{
			relicManager.NotifyRelicTriggered(_srcRelicState, this);
		}
		if (character != null && CanShowNotifications)
		{
			string description = GetActivatedDescription();
			if (!string.IsNullOrEmpty(description))
			{
				character.ShowNotification(description, PopupNotificationUI.Source.Relic, _srcRelicState);
			}
		}
	}

	public virtual void CollectCharacterSubstitutions(ICollection<CharacterSubstitution> collected)
	{
	}
}
