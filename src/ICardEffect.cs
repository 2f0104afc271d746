/*
 * Declares the contract every card effect class fills: a Setup step, a coroutine that applies the
 * effect, checks on whether it can apply overall or to one target, flags that limit when its card
 * may be played, and the text and tooltips shown for it. Most members take the CardEffectState.
 * The second CreateAdditionalTooltips overload takes CardEffectData instead.
 */
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// An effect class that a CardEffectData names (CardEffectBase gives the defaults).
/// </summary>
public interface ICardEffect
{
	void Setup(CardEffectState cardEffectState);

	/// <summary>
	/// Being an IEnumerator, the effect only runs as the caller iterates it, so applying it can
	/// span frames.
	/// </summary>
	IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams, ICoreGameManagers coreGameManagers, ISystemManagers sysManagers);

	bool TestEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams, ICoreGameManagers coreGameManagers);

	/// <summary>
	/// Same question as TestEffect, asked for one CharacterState target.
	/// </summary>
	bool TestEffectOnTarget(CardEffectState cardEffectState, CardEffectParams cardEffectParams, CharacterState target, ICoreGameManagers coreGameManagers);

	int GetEffectApplicationCount(CardEffectState cardEffectState, CardEffectParams cardEffectParams, ICoreGameManagers coreGameManagers, ISystemManagers sysManagers);

	bool CanPlayAfterBossDead { get; }

	bool CanApplyInPreviewMode { get; }

	bool CanPlayInEngineRoom { get; }

	bool CanRandomizeTargetMode { get; }

	bool CanPlayWhenHandFull { get; }

	bool DoesPlayVfxManually { get; }

	bool IsTriggerStackable { get; }

	CommonSelectionBehavior.SelectionError FailedEffectErrorMessageKey { get; }

	/// <summary>
	/// relicManager defaults to null, so callers may omit it.
	/// </summary>
	string GetCardText(CardEffectState cardEffectState, RelicManager relicManager = null);

	string GetHintText(CardEffectState cardEffectState, CharacterState selfTarget);

	string GetActivatedDescription(CardEffectState cardEffectState);

	string GetDescriptionAsTrait(CardEffectState cardEffectState);

	/// <summary>
	/// Passed by ref, so an implementation may add to the caller's list or replace it.
	/// </summary>
	void GetTooltipsStatusList(CardEffectState cardEffectState, ref List<string> outStatusIdList);

	void CreateAdditionalTooltips(CardEffectState cardEffectState, TooltipContainer tooltipContainer, SaveManager saveManager);

	/// <summary>
	/// sourceCardState may be omitted.
	/// </summary>
	bool CreateAdditionalTooltips(CardEffectData cardEffectData, List<TooltipContent> content, SaveManager saveManager, CardState sourceCardState = null);

	bool HasRandomTarget(CardEffectState cardEffectState, CombatManager combatManager);
}
