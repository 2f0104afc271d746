/*
 * Abstract base for card effects. Subclasses must supply ApplyEffect, the coroutine that performs
 * the effect, and the editor field descriptions, and they override any default here that does not
 * fit. By default an effect passes every test and may be played after the boss dies, in preview
 * mode, in the engine room and with a full hand. It also applies once and adds no text or tooltips
 * by default. Shared protected helpers check a target against subtype and boss filters and show
 * health and pyre popups, skipping both popups in preview mode.
 */
using System.Collections;
using System.Collections.Generic;
using LansaLix;
using UnityEngine;

public abstract class CardEffectBase : ICardEffect, IOverridesEditorInspectorDescriptions
{
	public abstract IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams, ICoreGameManagers coreGameManagers, ISystemManagers sysManagers);

	public abstract PropDescriptions CreateEditorInspectorDescriptions();

	public virtual bool TestEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams, ICoreGameManagers coreGameManagers)
	{
		return true;
	}

	public virtual bool TestEffectOnTarget(CardEffectState cardEffectState, CardEffectParams cardEffectParams, CharacterState target, ICoreGameManagers coreGameManagers)
	{
		return true;
	}

	public virtual bool CanPlayAfterBossDead
	{
		get
		{
			return true;
		}
	}

	public virtual bool CanApplyInPreviewMode
	{
		get
		{
			return true;
		}
	}

	public virtual bool CanPlayInEngineRoom
	{
		get
		{
			return true;
		}
	}

	public virtual bool CanRandomizeTargetMode
	{
		get
		{
			return true;
		}
	}

	public virtual bool CanPlayWhenHandFull
	{
		get
		{
			return true;
		}
	}

	public virtual bool DoesPlayVfxManually
	{
		get
		{
			return false;
		}
	}

	public virtual CommonSelectionBehavior.SelectionError FailedEffectErrorMessageKey
	{
		get
		{
			return CommonSelectionBehavior.SelectionError.InvalidTarget;
		}
	}

	public virtual int GetEffectApplicationCount(CardEffectState cardEffectState, CardEffectParams cardEffectParams, ICoreGameManagers coreGameManagers, ISystemManagers sysManagers)
	{
		return 1;
	}

	public virtual string GetCardText(CardEffectState cardEffectState, RelicManager relicManager = null)
	{
		return string.Empty;
	}

	public virtual string GetHintText(CardEffectState cardEffectState, CharacterState selfTarget)
	{
		return string.Empty;
	}

	public virtual void GetTooltipsStatusList(CardEffectState cardEffectState, ref List<string> outStatusIdList)
	{
	}

	public virtual void CreateAdditionalTooltips(CardEffectState cardEffectState, TooltipContainer tooltipContainer, SaveManager saveManager)
	{
	}

	public virtual bool CreateAdditionalTooltips(CardEffectData cardEffectData, List<TooltipContent> content, SaveManager saveManager, CardState sourceCardState = null)
	{
		return false;
	}

	/// <summary>
	/// Looks up a key built from the concrete type's name: a subclass named CardEffectFoo asks for
	/// CardEffectFoo_Activated. If that key has no translation, the description is empty.
	/// </summary>
	public virtual string GetActivatedDescription(CardEffectState cardEffectState)
	{
		string text = string.Format("{0}_Activated", base.GetType().Name);
		if (!text.HasTranslation())
		{
			return string.Empty;
		}
		return text.Localize(null);
	}

	public virtual string GetDescriptionAsTrait(CardEffectState cardEffectState)
	{
		return string.Empty;
	}

	public virtual void Setup(CardEffectState cardEffectState)
	{
	}

	public virtual bool IsTriggerStackable
	{
		get
		{
			return false;
		}
	}

	/// <summary>
	/// By default a target counts as random only through the RandomInRoom target mode; subclasses
	/// can override this.
	/// </summary>
	public virtual bool HasRandomTarget(CardEffectState cardEffectState, CombatManager combatManager)
	{
		return cardEffectState.GetTargetMode() == TargetMode.RandomInRoom;
	}

	/// <summary>
	/// The subtype check runs only when requested. The boss filter rejects outer-train bosses and
	/// minibosses when the effect is set to ignore bosses. Any other target passes.
	/// </summary>
	protected bool IsTargetValid(CardEffectState cardEffectState, CharacterState target, bool doSubtypeCheck = false)
	{
		if (doSubtypeCheck && !target.GetCharacterManager().DoesCharacterPassSubtypeCheck(target, cardEffectState.GetParamSubtype()))
		{
			return false;
		}
		if (cardEffectState.GetTargetIgnoreBosses() && (target.IsOuterTrainBoss() || target.IsMiniboss()))
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// A missing popup manager is logged as a warning. Preview mode or empty text shows nothing and
	/// logs nothing. The notification always forces the count label.
	/// </summary>
	protected static void NotifyHealthEffectTriggered(SaveManager saveManager, PopupNotificationManager popupNotificationManager, string text, CharacterUI source)
	{
		if (popupNotificationManager == null)
		{
			LansaLix.Logging.Log.Warning(new LansaLix.Logging.Channel[]
			{
				LansaLix.Logging.LogGroups.Gameplay
			}, "Failed to show card effect notification, missing dependencies.", LansaLix.Logging.LogOptions.None);
			return;
		}
		if (saveManager.PreviewMode || text.IsNullOrEmpty<char>())
		{
			return;
		}
		popupNotificationManager.ShowNotification(new PopupNotificationUI.NotificationData
		{
			text = text,
			colorType = ColorDisplayData.ColorType.Default,
			source = PopupNotificationUI.Source.General,
			forceUseCountLabel = true
		}, source);
	}

	/// <summary>
	/// Returns early, without a warning, when the state says not to show the pyre notification or
	/// when in preview mode. Only after those checks is a missing manager logged. The notification
	/// is shown with a zero argument and the optional target UI.
	/// </summary>
	protected void ShowPyreNotification(CardEffectState cardEffectState, SaveManager saveManager, PopupNotificationManagerBase popupNotificationManager, CharacterUI characterTarget = null)
	{
		if (!cardEffectState.ShoulShowPyreNotification() || saveManager.PreviewMode)
		{
			return;
		}
		if (popupNotificationManager == null)
		{
			LansaLix.Logging.Log.Warning(new LansaLix.Logging.Channel[]
			{
				LansaLix.Logging.LogGroups.Gameplay
			}, "Failed to show card effect pyre notification, missing dependencies.", LansaLix.Logging.LogOptions.None);
			return;
		}
		popupNotificationManager.ShowPyreNotification(0f, characterTarget);
	}
}
