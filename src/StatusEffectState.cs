using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The state of one status effect on a unit: its id and data, and the hooks the unit and the
/// status effect manager call. The base acts at no trigger stage; the state class a status
/// effect's data names overrides what that effect does.
/// </summary>
public class StatusEffectState
{
	/// <summary>
	/// What a trigger stage tells the status effects: who is involved and the damage or heal.
	/// </summary>
	public sealed class InputTriggerParams
	{
		public CharacterState associatedCharacter;
		public CharacterTriggerData.Trigger triggerType;
		public bool canAttackOrHeal = true;
		public bool canFireTriggers = true;
		public int damage;
		public int damageSustained;
		public int unmodifiedDamage;
		public int damageBlocked;
		public int damagePreventedByLifeLink;
		public Damage.Type damageType;
		public CharacterState attacker;
		public CharacterState attacked;
		public CardState damageSourceCard;
		public RelicState damageSourceRelic;
		public bool damageSourceCardFinishingResolution;
		public int heal;
		public CardState healSourceCard;
		public CharacterState healTarget;
	}

	/// <summary>
	/// What the status effects at a stage make of it; each reads what the ones before left.
	/// </summary>
	public sealed class OutputTriggerParams
	{
		public bool statusTriggered;
		public int count;
		public bool canAttackOrHeal = true;
		public bool canFireTriggers = true;
		public int damage;
		public int damageBlocked;
		public int titanSkinDamageSoak;
		public int damagePreventedByLifeLink;
		public int movementSpeed;
		public int visualDamage = -1;

		/// <summary>
		/// The damage the unit shows: the resulting damage unless an effect set its own number.
		/// </summary>
		public int GetVisualDamage()
		{
			return visualDamage >= 0 ? visualDamage : damage;
		}
	}

	private string statusId;
	private StatusEffectData sourceStatusEffectData;
	private CharacterState associatedCharacter;
	private bool removeAtEndOfTurn;
	private bool markForRemovalAfterCardPlayed;

	public virtual void Setup(string setStatusId, StatusEffectData data, CharacterState character)
	{
		statusId = setStatusId;
		sourceStatusEffectData = data;
		associatedCharacter = character;
	}

	public string GetStatusId()
	{
		return statusId;
	}

	public StatusEffectData GetSourceStatusEffectData()
	{
		return sourceStatusEffectData;
	}

	protected CharacterState GetAssociatedCharacter()
	{
		return associatedCharacter;
	}

	public StatusEffectData.DisplayCategory GetDisplayCategory()
	{
		return sourceStatusEffectData != null ? sourceStatusEffectData.GetDisplayCategory() : StatusEffectData.DisplayCategory.Persistent;
	}

	public bool IsHidden()
	{
		return sourceStatusEffectData == null || sourceStatusEffectData.IsHidden();
	}

	public bool IsStackable()
	{
		return sourceStatusEffectData != null && sourceStatusEffectData.IsStackable();
	}

	/// <summary>
	/// The sound played when stacks are added: "StatusEffect_&lt;id&gt;_Applied".
	/// </summary>
	public string GetAppliedSfxName()
	{
		return "StatusEffect_" + statusId + "_Applied";
	}

	/// <summary>
	/// Works out, into outputParams, what this effect would do at its stage; true when it acts.
	/// </summary>
	public virtual bool TestTrigger(InputTriggerParams inputParams, OutputTriggerParams outputParams)
	{
		return false;
	}

	/// <summary>
	/// Acts at its stage. The default does what TestTrigger works out, unless that was already
	/// done (visualOnly).
	/// </summary>
	public virtual IEnumerator Trigger(InputTriggerParams inputParams, OutputTriggerParams outputParams, bool visualOnly)
	{
		if (!visualOnly && TestTrigger(inputParams, outputParams))
		{
			outputParams.statusTriggered = true;
		}
		yield break;
	}

	public virtual void OnStacksAdded(CharacterState character, int numStacksAdded, CharacterState.AddStatusEffectParams addStatusEffectParams, ICoreGameManagers coreGameManagers)
	{
	}

	public virtual void OnStacksRemoved(CharacterState character, int numStacksRemoved, ICoreGameManagers coreGameManagers)
	{
	}

	public virtual void ModifyVisualDamage(ref int visualDamage, int damageToApply, int damage, int overkill, int damageBlocked, CharacterState attacker, CharacterState target)
	{
	}

	public virtual int GetAdditionalTriggerFireCountPerStack(CharacterState character, CharacterTriggerData.Trigger trigger, int numStacks)
	{
		return 0;
	}

	public virtual bool GetUnitIsTargetable(bool inCombat)
	{
		return true;
	}

	/// <summary>
	/// A decaying effect loses a stack at the end of each turn.
	/// </summary>
	public virtual bool GetRemoveStackAtEndOfTurn()
	{
		return sourceStatusEffectData != null && sourceStatusEffectData.GetRemoveStackAtEndOfTurn();
	}

	public virtual bool GetRemoveAtEndOfTurnAfterPostCombat()
	{
		return false;
	}

	public virtual int GetAdditionalStacksToBeRemoved(int numStacks, int numStacksBeingRemoved)
	{
		return 0;
	}

	public virtual bool PreventRemovalDuringRelentlessPhase
	{
		get
		{
			return false;
		}
	}

	public bool GetRemoveAtEndOfTurn()
	{
		return removeAtEndOfTurn;
	}

	public void SetRemoveAtEndOfTurn(bool remove)
	{
		removeAtEndOfTurn = remove;
	}

	public bool GetMarkForRemovalAfterCardPlayed()
	{
		return markForRemovalAfterCardPlayed;
	}

	public void SetMarkForRemovalAfterCardPlayed(bool mark)
	{
		markForRemovalAfterCardPlayed = mark;
	}

	/// <summary>
	/// A copy for a preview of the unit, so that the preview's changes stay off the real state.
	/// </summary>
	public StatusEffectState DeepCopyForPreview(List<IRoomStateModifier> roomStateModifiers)
	{
		return (StatusEffectState)MemberwiseClone();
	}
}
