/*
 * Wraps one CardEffectData for play. Setup copies the data's target settings and int parameters
 * into fields that setters can change later, then builds the named ICardEffect by reflection and
 * hands it this state. Getters with an Unmodified or FromData form, and the getters not backed by
 * a field, read straight from the source data. So only the copied values and the status-effect
 * override can differ from it. Card text, trait description and the random-target check return
 * empty or false when no effect class could be made.
 */
using System;
using System.Collections.Generic;
using LansaLix;
using LansaLix.Logging;
using UnityEngine;

/// <summary>
/// A CardEffectData in play: the effect class the data names, made by its type name, and the
/// parameters it reads, some of which the play can change (target mode, team, the int a buff
/// raises).
/// </summary>
public sealed class CardEffectState : ICardEffectDataOrState
{
	/// <summary>
	/// The data this state was set up from; every value not copied into a field is read from it on
	/// each call, so Setup must run before those getters.
	/// </summary>
	private CardEffectData sourceCardEffectData;
	/// <summary>
	/// Null when the named class was not found or does not implement ICardEffect.
	/// </summary>
	private ICardEffect cardEffect;
	/// <summary>
	/// Set only by the card overload of Setup; stays null for effects of triggers or of the game,
	/// which is what ShoulShowPyreNotification checks.
	/// </summary>
	private CardState parentCardState;
	private CardState parentEquipment;
	private Team.Type sourceTeamType;
	/// <summary>
	/// These fields are copied from the data in Setup and may be changed afterwards; the Unmodified
	/// and FromData getters still return the data's own values.
	/// </summary>
	private TargetMode targetMode;
	private Team.Type targetTeamType;
	private bool targetIgnoreBosses;
	private bool ignoreDropLocation;
	private int paramInt;
	private int paramMinInt;
	private int paramMaxInt;
	/// <summary>
	/// Null means the data's stacks are used; Setup clears it so a re-set-up state drops an earlier
	/// override.
	/// </summary>
	private StatusEffectStackData[] paramStatusEffects;
	private bool shouldOverrideTriggerUI;
	private bool shouldDisableTriggerTooltip;

	public SaveManager SaveManager { get; private set; }

	/// <summary>
	/// An effect of a card: cards are the player's, who fights on the monsters' side.
	/// </summary>
	public void Setup(CardEffectData cardEffectData, CardState parentCardState, SaveManager saveManager = null)
	{
		// Stored before delegating so the parent card is already in place when the effect class's
		// Setup receives this state.
		this.parentCardState = parentCardState;
		// Card effects always act for the Monsters team.
		Setup(cardEffectData, Team.Type.Monsters, saveManager);
	}

	/// <summary>
	/// An effect of a unit's trigger or of the game itself, acting for the given team.
	/// </summary>
	public void Setup(CardEffectData cardEffectData, Team.Type sourceTeamType, SaveManager saveManager)
	{
		sourceCardEffectData = cardEffectData;
		this.sourceTeamType = sourceTeamType;
		SaveManager = saveManager;
		targetMode = cardEffectData.GetTargetMode();
		targetTeamType = cardEffectData.GetTargetTeamType();
		targetIgnoreBosses = cardEffectData.GetTargetIgnoreBosses();
		ignoreDropLocation = cardEffectData.GetIgnoreDropLocation();
		paramInt = cardEffectData.GetParamInt();
		paramMinInt = cardEffectData.GetParamMinInt();
		paramMaxInt = cardEffectData.GetParamMaxInt();
		paramStatusEffects = null;

		// The effect class is looked up by the name the data gives.
		Type effectType = TypeNameCache.GetType(cardEffectData.GetEffectStateName());
		// A missing type, or one that does not implement ICardEffect, is logged and leaves
		// cardEffect null; the copied fields stay set, so the getters still work.
		if (effectType == null || !typeof(ICardEffect).IsAssignableFrom(effectType))
		{
			Log.Error(LogGroups.Gameplay, $"Card effect class {cardEffectData.GetEffectStateName()} not found");
			cardEffect = null;
			return;
		}
		// The type needs a public parameterless constructor; the new effect then gets this state
		// to read its parameters from.
		cardEffect = (ICardEffect)Activator.CreateInstance(effectType);
		cardEffect.Setup(this);
	}

	public ICardEffect GetCardEffect()
	{
		return cardEffect;
	}

	public string GetEffectStateName()
	{
		return sourceCardEffectData.GetEffectStateName();
	}

	public CardEffectData GetSourceCardEffectData()
	{
		return sourceCardEffectData;
	}

	public CardState GetParentCardState()
	{
		return parentCardState;
	}

	public Team.Type GetSourceTeamType()
	{
		return sourceTeamType;
	}

	/// <summary>
	/// The equipment whose trigger this effect belongs to; null when it belongs to none.
	/// </summary>
	public CardState GetParentEquipment()
	{
		return parentEquipment;
	}

	public void BindToParentEquipment(CardState equipment)
	{
		parentEquipment = equipment;
	}

	public TargetMode GetTargetMode()
	{
		return targetMode;
	}

	/// <summary>
	/// The target mode as authored, ignoring any SetTargetMode change.
	/// </summary>
	public TargetMode GetTargetModeFromData()
	{
		return sourceCardEffectData.GetTargetMode();
	}

	public void SetTargetMode(TargetMode setTargetMode)
	{
		targetMode = setTargetMode;
	}

	public Team.Type GetTargetTeamType()
	{
		return targetTeamType;
	}

	public void SetTargetTeamType(Team.Type setTargetTeamType)
	{
		targetTeamType = setTargetTeamType;
	}

	public bool GetTargetIgnoreBosses()
	{
		return targetIgnoreBosses;
	}

	public void SetTargetIgnoreBosses(bool ignoreBosses)
	{
		targetIgnoreBosses = ignoreBosses;
	}

	public bool GetIgnoreDropLocation()
	{
		return ignoreDropLocation;
	}

	public void SetIgnoreDropLocation(bool ignore = true)
	{
		ignoreDropLocation = ignore;
	}

	public CardType GetTargetCardType()
	{
		return sourceCardEffectData.GetTargetCardType();
	}

	public SubtypeData GetTargetCharacterSubtype()
	{
		return sourceCardEffectData.GetTargetCharacterSubtype();
	}

	public List<string> GetTargetModeStatusEffectsFilter()
	{
		return sourceCardEffectData.GetTargetModeStatusEffectsFilter();
	}

	public CardEffectData.HealthFilter GetTargetModeHealthFilter()
	{
		return sourceCardEffectData.GetTargetModeHealthFilter();
	}

	public bool GetShouldTest()
	{
		return sourceCardEffectData.GetShouldTest();
	}

	public bool GetUseIntRange()
	{
		return sourceCardEffectData.GetUseIntRange();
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
	/// The data's value, ignoring SetParamInt: data 3 raised by a buff to 5 gives 5 from
	/// GetParamInt and 3 here.
	/// </summary>
	public int GetUnmodifiedParamInt()
	{
		return sourceCardEffectData.GetParamInt();
	}

	public int GetParamMinInt()
	{
		return paramMinInt;
	}

	public int GetUnmodifiedParamMinInt()
	{
		return sourceCardEffectData.GetParamMinInt();
	}

	public int GetParamMaxInt()
	{
		return paramMaxInt;
	}

	public int GetUnmodifiedParamMaxInt()
	{
		return sourceCardEffectData.GetParamMaxInt();
	}

	/// <summary>
	/// With an int range, a battle roll between min and max inclusive; otherwise the param int.
	/// </summary>
	public int GetIntInRange()
	{
		if (!GetUseIntRange())
		{
			return paramInt;
		}
		// Uses the possibly changed min and max, and passes max + 1 so max itself can be rolled:
		// min 2 and max 4 becomes Range(2, 5), giving 2, 3 or 4.
		return RandomManager.Range(paramMinInt, paramMaxInt + 1, RngId.Battle);
	}

	public int GetAdditionalParamInt()
	{
		return sourceCardEffectData.GetAdditionalParamInt();
	}

	public int GetAdditionalParamInt1()
	{
		return sourceCardEffectData.GetAdditionalParamInt1();
	}

	public float GetHealMultiplier()
	{
		return sourceCardEffectData.GetHealMultiplier();
	}

	public bool GetParamBool()
	{
		return sourceCardEffectData.GetParamBool();
	}

	public bool GetParamBool2()
	{
		return sourceCardEffectData.GetParamBool2();
	}

	public string GetParamStr()
	{
		return sourceCardEffectData.GetParamStr();
	}

	public SubtypeData GetParamSubtype()
	{
		return sourceCardEffectData.GetParamSubtype();
	}

	public CardData GetParamCardData()
	{
		return sourceCardEffectData.GetParamCardData();
	}

	public CardUpgradeData GetParamCardUpgradeData()
	{
		return sourceCardEffectData.GetParamCardUpgradeData();
	}

	public CardUpgradeMaskData GetParamCardFilter()
	{
		return sourceCardEffectData.GetParamCardFilter();
	}

	public CharacterData GetParamCharacterData()
	{
		return sourceCardEffectData.GetParamCharacterData();
	}

	public CharacterData GetParamAdditionalCharacterData()
	{
		return sourceCardEffectData.GetParamAdditionalCharacterData();
	}

	public List<CharacterData> GetParamCharacterDataPool()
	{
		return sourceCardEffectData.GetParamCharacterDataPool();
	}

	public StatusEffectStackData[] GetParamStatusEffectStackData()
	{
		// An override set by SetParamStatusEffects wins over the data's stacks.
		return paramStatusEffects ?? sourceCardEffectData.GetParamStatusEffectStackData();
	}

	/// <summary>
	/// Stacks that replace the data's for this effect, as when merged triggers add up.
	/// </summary>
	public void SetParamStatusEffects(StatusEffectStackData[] statusEffects)
	{
		paramStatusEffects = statusEffects;
	}

	public StatusEffectStackData[] GetParamStatusEffectStackDataModified(RelicManager relicManager, CharacterState onCharacter, CardState cardContext, bool includeAdders = true, bool applyDuality = false)
	{
		// Without an override the data works out its own modified stacks; with one,
		// GameEffectHelper modifies the override stacks using the same relic, character, card and
		// flag arguments.
		if (paramStatusEffects == null)
		{
			return sourceCardEffectData.GetParamStatusEffectStackDataModified(relicManager, onCharacter, cardContext, includeAdders, applyDuality);
		}
		return GameEffectHelper.GetParamStatusEffectStackDataModified(paramStatusEffects, onCharacter, cardContext, relicManager, includeAdders, applyDuality);
	}

	public bool GetDisallowStatusEffectStackModifiers()
	{
		return sourceCardEffectData.GetDisallowStatusEffectStackModifiers();
	}

	public bool GetCopyModifiersFromSource()
	{
		return sourceCardEffectData.GetCopyModifiersFromSource();
	}

	public bool GetIgnoreTempModifiersFromSource()
	{
		return sourceCardEffectData.GetIgnoreTempModifiersFromSource();
	}

	public VfxAtLoc GetAppliedVFX()
	{
		return sourceCardEffectData.GetAppliedVFX();
	}

	public void SetShouldOverrideTriggerUI(bool shouldOverride)
	{
		shouldOverrideTriggerUI = shouldOverride;
	}

	public void SetShouldDisableTriggerTooltip(bool shouldDisable)
	{
		shouldDisableTriggerTooltip = shouldDisable;
	}

	/// <summary>
	/// Effects that come from no card (a relic's, the pyre's) tell the player through the pyre.
	/// </summary>
	public bool ShoulShowPyreNotification()
	{
		return parentCardState == null;
	}

	public string GetCardText(RelicManager relicManager = null)
	{
		// With no effect class this gives empty text instead of calling into null.
		return cardEffect == null ? string.Empty : cardEffect.GetCardText(this, relicManager);
	}

	public string GetDescriptionAsTrait()
	{
		return cardEffect == null ? string.Empty : cardEffect.GetDescriptionAsTrait(this);
	}

	public bool HasRandomTarget(CombatManager combatManager)
	{
		// False when no effect class exists.
		return cardEffect != null && cardEffect.HasRandomTarget(this, combatManager);
	}

	/// <summary>
	/// Spawns the effect's applied VFX on each target, or over the room for a room location.
	/// </summary>
	public void PlayEffectVfx(CardEffectParams cardEffectParams, ICoreGameManagers coreGameManagers, RoomState roomState, GameVFXManager vfxManager, bool previewMode)
	{
		VfxAtLoc appliedVfx = GetAppliedVFX();
		// Previews, a missing manager and a missing or empty VFX spawn nothing.
		if (previewMode || vfxManager == null || appliedVfx == null || appliedVfx.IsEmpty())
		{
			return;
		}
		VfxAtLoc.Location location = appliedVfx.GetSpawnLocation();
		// A location without the Character attribute spawns once at the world origin and ignores
		// the targets.
		if (!location.HasAttributes(VfxAtLoc.LocAttr.Character))
		{
			vfxManager.SpawnVfx(appliedVfx.GetVfxPrefab(), Vector3.zero);
			return;
		}
		foreach (CharacterState target in cardEffectParams.targets)
		{
			// Null targets are skipped, and so are targets with no position for this location.
			if (target != null && target.GetFirstVFXPosition(location, out Vector3 position))
			{
				vfxManager.SpawnVfx(appliedVfx.GetVfxPrefab(), position);
			}
		}
	}
}
