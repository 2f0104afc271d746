/*
 * Shared base for room state modifiers. Initialize copies the localization keys, tooltips,
 * deployment flag, and int, trigger, subtype and card upgrade parameters out of a
 * RoomModifierData. The icon is looked up separately in the room manager's modifier list by class
 * name. Until Initialize succeeds, the getters return defaults. Text replacement recognizes
 * paramint and paramintabs tokens and formats the int, wrapping negative values in nobr tags.
 * Subclasses override GetDynamicInt, GetShowTooltip and the owner hooks. Preview copies reuse the
 * base fields through CopyBaseStateForPreview.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LansaLix;
using LansaLix.Logging;
using UnityEngine;

public abstract class RoomStateModifierBase : IRoomStateModifier, ILocalizationParamInt, ILocalizationParameterContext
{
	private Sprite icon;

	/// <summary>
	/// Keys start out empty rather than null, so a modifier whose Initialize returned early still
	/// yields empty strings.
	/// </summary>
	private string descriptionKey = string.Empty;

	private string descriptionKeyInPlay = string.Empty;

	private string extraTooltipTitleKey = string.Empty;

	private string extraTooltipBodyKey = string.Empty;

	/// <summary>
	/// Initialize appends to this list; CopyBaseStateForPreview clears the destination's list
	/// before refilling it.
	/// </summary>
	private List<AdditionalTooltipData> additionalTooltips = new List<AdditionalTooltipData>();

	private int paramInt;

	private int paramInt2;

	private CharacterTriggerData.Trigger paramTrigger;

	private SubtypeData paramSubtype = SubtypeData.None;

	private CardUpgradeData paramCardUpgradeData;

	private RoomModifierData roomModifierData;

	public bool DisallowedInDeploymentPhase { get; private set; }

	public RoomModifierData GetRoomModifierData()
	{
		return roomModifierData;
	}

	public Sprite GetIcon()
	{
		return icon;
	}

	public string GetDescriptionKey()
	{
		return descriptionKey;
	}

	public string GetDescriptionKeyInPlay()
	{
		return descriptionKeyInPlay;
	}

	public string GetExtraTooltipTitleKey()
	{
		return extraTooltipTitleKey;
	}

	public string GetExtraTooltipBodyKey()
	{
		return extraTooltipBodyKey;
	}

	public List<AdditionalTooltipData> GetAdditionalTooltips()
	{
		return additionalTooltips;
	}

	/// <summary>
	/// The base returns 0. Per-character bonus modifiers override this to compute their value for
	/// the given character.
	/// </summary>
	public virtual int GetDynamicInt(CharacterState characterContext)
	{
		return 0;
	}

	public int GetParamInt()
	{
		return paramInt;
	}

	public int GetParamInt2()
	{
		return paramInt2;
	}

	public CharacterTriggerData.Trigger GetParamTrigger()
	{
		return paramTrigger;
	}

	public SubtypeData GetParamSubtype()
	{
		return paramSubtype;
	}

	public CardUpgradeData GetParamCardUpgradeData()
	{
		return paramCardUpgradeData;
	}

	public virtual void Initialize(RoomModifierData setRoomModifierData, ICoreGameManagers coreGameManagers)
	{
		// Null data logs an error and leaves every field, including the icon, at its default.
		if (setRoomModifierData == null)
		{
			Log.Error(LogGroups.Engine, "[RoomStateModifier.Initialize] Expected setRoomModifierData to be valid");
			return;
		}
		roomModifierData = setRoomModifierData;
		descriptionKey = roomModifierData.GetDescriptionKey();
		descriptionKeyInPlay = roomModifierData.GetDescriptionKeyInPlay();
		extraTooltipTitleKey = roomModifierData.GetExtraTooltipTitleKey();
		extraTooltipBodyKey = roomModifierData.GetExtraTooltipBodyKey();
		foreach (AdditionalTooltipData additionalTooltip in roomModifierData.GetAdditionalTooltips())
		{
			additionalTooltips.Add(additionalTooltip);
		}
		DisallowedInDeploymentPhase = setRoomModifierData.DisallowedInDeploymentPhase;
		paramInt = roomModifierData.GetParamInt();
		paramInt2 = roomModifierData.GetParamInt2();
		paramSubtype = roomModifierData.GetParamSubtype();
		paramCardUpgradeData = roomModifierData.GetParamCardUpgradeData();
		paramTrigger = roomModifierData.GetParamTrigger();
		RoomManager roomManager = coreGameManagers.GetRoomManager();
		// roomModifierData is already set at this point, so in practice only a missing room
		// manager stops the icon lookup, which leaves the icon null.
		if (roomModifierData == null || roomManager == null)
		{
			return;
		}
		Log.Info(LogGroups.Gameplay, "Initializing room state modifier " + roomModifierData.GetRoomStateModifierClassName());
		// The icon comes from the first entry whose class name matches, not from the data passed
		// in. If nothing matches, the icon stays null.
		foreach (RoomModifierData roomStateModifierDatum in roomManager.GetRoomStateModifierData())
		{
			if (roomStateModifierDatum.GetRoomStateModifierClassName() == roomModifierData.GetRoomStateModifierClassName())
			{
				icon = roomStateModifierDatum.GetIcon();
				break;
			}
		}
	}

	public virtual void OnRoomModifierAttachedToOwner(CharacterState ownerCharacterState)
	{
	}

	public virtual IEnumerator OnRoomModifierOwnerKilled(CharacterState ownerCharacterState, ICoreGameManagers coreGameManagers)
	{
		yield break;
	}

	/// <summary>
	/// Copies paramInt but not paramInt2, paramTrigger or DisallowedInDeploymentPhase, so the
	/// destination keeps its own values for those.
	/// </summary>
	public void CopyBaseStateForPreview(RoomStateModifierBase dest)
	{
		dest.icon = icon;
		dest.descriptionKey = descriptionKey;
		dest.descriptionKeyInPlay = descriptionKeyInPlay;
		dest.extraTooltipTitleKey = extraTooltipTitleKey;
		dest.extraTooltipBodyKey = extraTooltipBodyKey;
		dest.additionalTooltips.Clear();
		foreach (AdditionalTooltipData additionalTooltip in additionalTooltips)
		{
			dest.additionalTooltips.Add(additionalTooltip);
		}
		dest.paramInt = paramInt;
		dest.paramSubtype = paramSubtype;
		dest.paramCardUpgradeData = paramCardUpgradeData;
		dest.roomModifierData = roomModifierData;
	}

	public TranslationToken ParseLocalizationParameter(string param)
	{
		// The string parse is tried first. The integer parse against roomModifierData only runs
		// when the string parse returns null.
		return CardTextReplacements.ParseCardTextReplacementStringParam(param) ?? CardTextReplacements.ParseCardTextReplacementIntegerParam(roomModifierData, param);
	}

	public string GetLocalizationParameterValue(TranslationToken token)
	{
		return GetTextReplacementValue(this, token);
	}

	public int? GetLocalizationParameterPluralAmount(TranslationToken token)
	{
		return GetTextReplacementIntegerValue(this, token);
	}

	public static TranslationToken ParseTextReplacementParam(string param)
	{
		// Matching ignores case. Any other name returns null so the caller can fall back to
		// another parser.
		param = param.ToLowerInvariant();
		if (param == "paramintabs")
		{
			return new TranslationTokenRoomModifier(TranslationTokenRoomModifier.ParamType.ParamIntAbs);
		}
		if (param == "paramint")
		{
			return new TranslationTokenRoomModifier(TranslationTokenRoomModifier.ParamType.ParamInt);
		}
		return null;
	}

	public static string GetTextReplacementValue(ILocalizationParamInt roomModifier, TranslationToken token)
	{
		int? textReplacementIntegerValue = GetTextReplacementIntegerValue(roomModifier, token);
		if (!textReplacementIntegerValue.HasValue)
		{
			return null;
		}
		int value = textReplacementIntegerValue.Value;
		// Negative values are wrapped so they stay on one line: -3 becomes <nobr>-3</nobr>, while
		// 3 stays 3.
		string nobrOpen = ((value < 0) ? "<nobr>" : string.Empty);
		string nobrClose = ((value < 0) ? "</nobr>" : string.Empty);
		return $"{nobrOpen}{value}{nobrClose}";
	}

	public static int? GetTextReplacementIntegerValue(ILocalizationParamInt roomModifier, TranslationToken token)
	{
		// Other token types give null, which GetTextReplacementValue passes on as null text. The
		// cast below depends on this check. For example, a paramint of -4 yields -4 as is, or 4
		// under paramintabs.
		if (token.type != TranslationToken.Type.RoomModifier)
		{
			return null;
		}
		int paramInt = roomModifier.GetParamInt();
		if (((TranslationTokenRoomModifier)token).paramType == TranslationTokenRoomModifier.ParamType.ParamIntAbs)
		{
			paramInt = Math.Abs(paramInt);
		}
		return paramInt;
	}

	public virtual bool GetShowTooltip()
	{
		return true;
	}

	public IEnumerator ShowTriggeredVFX(RoomState room, ICoreGameManagers coreGameManagers)
	{
		// Reads the VFX from roomModifierData, so Initialize must have run with valid data.
		yield return coreGameManagers.GetRoomManager().GetRoomUI().ShowRoomAttachmentTriggeredVFX(room, roomModifierData.GetTriggeredVFX());
	}
}
