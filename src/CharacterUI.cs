/*
 * Binds one CharacterState to labels, a health bar, an attack display and an ability button, and
 * keeps them in step by rereading the whole state each time rather than applying the reported
 * change. Setup stores the state and names the objects, then runs the same refreshes that later
 * notifications use: status changes go through RefreshIcons, ability changes through
 * RefreshUnitAbilityUI, and stat changes through ApplyStateToUI. Animation requests schedule only
 * their callback, through After, on GlobalMonoBehavior. Position queries answer with this object's
 * own position.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LansaLix;
using TMPro;
using UnityEngine;

/// <summary>
/// A unit on the train: its name, attack, health and status effects. Its object is named after the
/// unit, so the player can click it as a target, and its ability button after the unit with an
/// "Ability_" in front; pointing at its attack or health ("NAME attack", "NAME health") shows their
/// maximum. Nothing is drawn, but each animation's callback runs
/// when the animation would end, after its duration, as its callers expect.
/// </summary>
[RequireComponent(typeof(GameUISelectableButton))]
public class CharacterUI : MonoBehaviour
{
	public enum Anim
	{
		Idle,
		Attack,
		Hit,
		Death,
	}

	public enum AnimNote
	{
		VfxLinesStart,
		VfxLinesStop,
		BossSpellCast,
		TakeDamage,
	}

	public enum EffectVfxReason
	{
		None,
	}

	[SerializeField]
	private TextMeshProUGUI nameLabel;

	[SerializeField]
	private TextMeshProUGUI statusLabel;

	[SerializeField]
	private HealthBarUI healthBarUI;

	[SerializeField]
	private PrimaryAbilityDisplay primaryAbilityDisplay;

	[SerializeField]
	private GameUISelectableButton abilityButton;

	[SerializeField]
	private CharacterStatUISelectable attackStat;

	[SerializeField]
	private CharacterStatUISelectable healthStat;

	private CharacterState character;

	public void Setup(CharacterState setCharacter, AllGameManagers allGameManagers, Camera mainCamera)
	{
		character = setCharacter;
		// The object is renamed first because the next lines build the other names from it. For
		// example, a unit named "Rat" gives "Rat attack", "Rat health" and "Ability_Rat".
		name = setCharacter.GetName();
		attackStat.name = name + " attack";
		healthStat.name = name + " health";
		nameLabel.SetTextSafe(setCharacter.GetName());
		abilityButton.name = "Ability_" + name;
		// No popup manager is passed at setup, so the first draw shows the state without
		// notifications.
		RefreshUnitAbilityUI(setCharacter);
		ApplyStateToUI(setCharacter, null);
	}

	public CharacterState GetCharacterState()
	{
		return character;
	}

	public HealthBarUI GetHealthBarUI()
	{
		return healthBarUI;
	}

	public PrimaryAbilityDisplay GetPrimaryAbilityDisplay()
	{
		return primaryAbilityDisplay;
	}

	/// <summary>
	/// Shows the unit's health, attack and status effects as they are now. The amount is what the
	/// last change did (int.MaxValue when nothing is to be shown of it).
	/// </summary>
	public void ApplyStateToUI(CharacterState state, PopupNotificationManager popupNotificationManager, int amount = int.MaxValue, bool isDamage = true, bool showNotification = true, RelicState sourceRelicState = null)
	{
		// Armor stacks are read twice. They are passed once as the shield amount and once as a
		// flag that is true when the stack count is not zero.
		healthBarUI.SetHealth(state.GetHP(), state.GetStatusEffectStacks("armor"), state.GetMaxHP(), state.GetStatusEffectStacks("armor") != 0);
		// The attack is flagged visible only when damage is above zero. The damage is passed both
		// with and without the status-effect buffs.
		primaryAbilityDisplay.Set(state.GetAttackDamage() > 0, state.GetAttackDamage(), 1, state.GetAttackDamageWithoutStatusEffectBuffs(), PrimaryAbilityDisplay.AttackColor.Normal);
		RefreshIcons(state);
	}

	public void RefreshIcons(CharacterState state)
	{
		List<CharacterState.StatusEffectStack> stacks = new List<CharacterState.StatusEffectStack>();
		state.GetStatusEffects(ref stacks, false);
		List<string> statuses = new List<string>();
		foreach (CharacterState.StatusEffectStack stack in stacks)
		{
			// Each stack becomes "id count", and the entries are joined with ", ". For example,
			// armor 3 and rage 2 give "armor 3, rage 2". A unit with no effects gets an empty
			// label.
			statuses.Add($"{stack.State.GetStatusId()} {stack.Count}");
		}
		statusLabel.SetTextSafe(string.Join(", ", statuses));
	}

	public void RefreshStatsVisibility(CharacterState state)
	{
		// Visibility is handled by the same full redraw as any other change.
		ApplyStateToUI(state, null);
	}

	/// <summary>
	/// The button that activates the unit's ability; shown while a unit of the player's has one.
	/// </summary>
	public GameUISelectableButton GetAbilityButton()
	{
		return abilityButton;
	}

	public void RefreshUnitAbilityUI(CharacterState state)
	{
		// The button is active only when the unit has an ability and its team is
		// Team.Type.Monsters. A unit on another team never shows it, even with an ability.
		abilityButton.gameObject.SetActive(state.HasUnitAbility() && state.GetTeamType() == Team.Type.Monsters);
	}

	public void AddAbility(CharacterState state)
	{
		// Adding or removing an ability only recomputes the button from the state, so the state
		// must already hold the change when these are called.
		RefreshUnitAbilityUI(state);
	}

	public void RemoveAbility(CharacterState state)
	{
		RefreshUnitAbilityUI(state);
	}

	public void AddEquipment(CharacterState state, CardUpgradeData equipmentData)
	{
	}

	public void RemoveEquipment(CharacterState state, CardUpgradeData equipmentData)
	{
	}

	public void ShowEquipment(CharacterState state, CardState equipmentCard)
	{
	}

	public void AddStatusEffect(CharacterState state, CharacterState.StatusEffectStack stack, int stackDelta, PopupNotificationManager popupNotificationManager, bool spawnEffect, RelicState sourceRelicState)
	{
		RefreshIcons(state);
	}

	public void RemoveStatusEffect(CharacterState state, CharacterState.StatusEffectStack stack, int stackDelta, PopupNotificationManager popupNotificationManager, RelicState sourceRelicState)
	{
		RefreshIcons(state);
	}

	public void SetVisible(bool setVisible)
	{
	}

	public void SetHighlightVisible(bool show, SelectionStyle style)
	{
	}

	public void SetAllowDestroyedAccess(bool allow)
	{
	}

	public void SetDestroyedState(CharacterState.DestroyedState state)
	{
	}

	public void SetShowMaxAttack(CharacterState state, bool show)
	{
		// The flag is set before the redraw so that the redraw uses it.
		primaryAbilityDisplay.SetShowMaxAttack(show);
		ApplyStateToUI(state, null);
	}

	public void ToggleCharacterHover(bool showMaxHp, CharacterState state)
	{
		// Only the health bar's flag changes here; no redraw follows, unlike SetShowMaxAttack.
		healthBarUI.SetShowMaxHp(showMaxHp);
	}

	public void UpdatePreviewState(CharacterState state)
	{
	}

	public void ToggleAscendDescendPreview(int bumpAmount)
	{
	}

	public void SetPyreHeart(Color? characterColor)
	{
	}

	public void SetTriggersDirty()
	{
	}

	public void DisplayCheatIds(bool show)
	{
	}

	public void DoAttackAnimation(float facing, float beforeStrikeTime, float afterStrikeTime, CharacterState.MovementActionType movementActionType, Action callback, Anim anim = Anim.Attack)
	{
		// The callback waits for the strike's two phases together. For example, 0.2 and 0.3 give
		// 0.5 seconds. The facing, movement type and anim do not change the wait.
		After(beforeStrikeTime + afterStrikeTime, callback);
	}

	public void DoDamageAnimation(CharacterState state, float facing, float timeHitReact, float pctTimeMoveBack, float distHitReactBack, Action callback)
	{
		After(timeHitReact, callback);
	}

	public void DoDeathAnimation(float facing, float deathSlideTiming, float deathSlideBackwardsDist, float dissolveDuration, BalanceData balanceData, Action callback)
	{
		// The wait covers only the slide, not dissolveDuration. DoDeathDissolve schedules its own
		// callback after its delay plus duration.
		After(deathSlideTiming, callback);
	}

	public void DoDeathDissolve(float delay, float duration, int steps, Action callback)
	{
		After(delay + duration, callback);
	}

	public void MoveToBackground(float timeFade, float fadeAlpha, float fadeDetailsAlpha, float fadeGrayscale, float distFadeZ, Action callback)
	{
		After(timeFade, callback);
	}

	public void MoveToForeground(float timeFade, int sortingOrder, Action callback)
	{
		After(timeFade, callback);
	}

	/// <summary>
	/// Runs the callback once the seconds have passed, on the global behaviour, so that it still runs
	/// when this unit's object is hidden or destroyed meanwhile.
	/// </summary>
	private static void After(float seconds, Action callback)
	{
		// A null callback starts no coroutine at all.
		if (callback != null)
		{
			GlobalMonoBehavior.Inst.StartCoroutine(RunAfter(seconds, callback));
		}
	}

	private static IEnumerator RunAfter(float seconds, Action callback)
	{
		// WaitForSeconds runs on scaled game time. At a time scale of 2, a 1-second wait ends
		// after half a real second.
		yield return new WaitForSeconds(seconds);
		callback();
	}

	public void DoExecuteActionAnimation(Anim anim)
	{
	}

	public void DoIdleAnimation()
	{
	}

	public void PlayIdleWithoutSetup(CharacterState state)
	{
	}

	public void DoSpriteFadeout(float duration = 0f, bool fadeOut = false, float delay = 0f)
	{
	}

	public void SetDetailsAlpha(float alpha)
	{
	}

	public void SetSortingLayer(string sortingLayer)
	{
	}

	public void OnAnimEvent(AnimNote note)
	{
	}

	public void PlayTriggerVFX(CharacterTriggerState triggerState)
	{
	}

	public void ShowEffectVFX(CharacterState state, VfxAtLoc vfx, int appliedVfxId = 0, EffectVfxReason reason = EffectVfxReason.None)
	{
	}

	public void ShowStatusEffectAffectedVFX(CharacterState state, VfxAtLoc vfx)
	{
	}

	public void ShowStatusEffectTriggeredVFX(CharacterState state, StatusEffectState statusEffect)
	{
	}

	public void RemoveAllPersistentVFX()
	{
	}

	public void UpdateClipBottom(CharacterState state, CameraControls gameCamera, RoomManager roomManager)
	{
	}

	public void UpdateDissolveEffect()
	{
	}

	public void UpdateGradientEffect()
	{
	}

	public void GetVfxPositions(List<Vector3> positions, VfxAtLoc.Location location)
	{
		// Exactly one entry is appended whatever the location, and the caller's list is not
		// cleared first.
		positions.Add(transform.position);
	}

	public Vector3 GetProjectileHitPt()
	{
		return transform.position;
	}

	public Vector3 GetProjectileStartPt(VfxAtLoc.Location position)
	{
		return transform.position;
	}

	public bool ShouldUseTeleportSeparationDist()
	{
		return false;
	}

	public float GetTeleportSeparationDist()
	{
		return 0f;
	}

	public static Quaternion GetVfxRotation(float spawnFacing, float attackerFacing)
	{
		// Opposite signs give a negative product, which rotates the effect 180 degrees about Y.
		// For example, 1 and -1 give -1, so the effect is flipped. Equal signs, or a zero facing,
		// give no rotation.
		return spawnFacing * attackerFacing < 0f ? Quaternion.Euler(0f, 180f, 0f) : Quaternion.identity;
	}
}
