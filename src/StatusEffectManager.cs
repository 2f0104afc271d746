using System;
using System.Collections;
using System.Collections.Generic;
using LansaLix;
using LansaLix.Logging;
using UnityEngine;

/// <summary>
/// Knows every status effect by id, creates the state of each stack, and runs the status effects
/// of a unit at each trigger stage.
/// </summary>
public sealed class StatusEffectManager : MonoBehaviour, IProvider
{
	[SerializeField]
	private List<StatusEffectData> statusEffectDatas = new List<StatusEffectData>();

	private readonly Dictionary<string, StatusEffectData> statusEffectsById = new Dictionary<string, StatusEffectData>(StringComparer.OrdinalIgnoreCase);
	private readonly HashSet<StatusEffectData.TriggerStage> stagesInUse = new HashSet<StatusEffectData.TriggerStage>();
	private int indexedCount = -1;

	public static StatusEffectManager Instance { get; private set; }

	/// <summary>
	/// While set, units take on no equipment.
	/// </summary>
	public bool EquipmentDisabled { get; set; }

	private void Start()
	{
		Instance = this;
		DepInjector.AddProvider(this);
	}

	private void OnDestroy()
	{
		DepInjector.Remove<StatusEffectManager>(this);
		if (Instance == this)
		{
			Instance = null;
		}
	}

	/// <summary>
	/// The lookups are built from the authored list the first time they are needed, and again if
	/// the list has grown since.
	/// </summary>
	private void EnsureIndexed()
	{
		if (indexedCount == statusEffectDatas.Count)
		{
			return;
		}

		statusEffectsById.Clear();
		stagesInUse.Clear();
		foreach (StatusEffectData data in statusEffectDatas)
		{
			if (data != null)
			{
				statusEffectsById[data.GetID()] = data;
				stagesInUse.Add(data.GetTriggerStage());
			}
		}
		indexedCount = statusEffectDatas.Count;
	}

	public StatusEffectData GetStatusEffectDataById(string statusId, bool allowMissing = false)
	{
		EnsureIndexed();
		if (statusId != null && statusEffectsById.TryGetValue(statusId, out StatusEffectData data))
		{
			return data;
		}

		if (!allowMissing)
		{
			Log.Error(LogGroups.Gameplay, $"StatusEffectManager: no status effect with id '{statusId}'");
		}
		return null;
	}

	/// <summary>
	/// The data names the state class of its effect; the plain StatusEffectState serves the rest.
	/// </summary>
	public StatusEffectState Create(string statusId, CharacterState character)
	{
		StatusEffectData data = GetStatusEffectDataById(statusId);
		Type stateType = null;
		string stateName = data?.GetStatusEffectStateName();
		if (!string.IsNullOrEmpty(stateName))
		{
			stateType = Type.GetType(stateName);
			if (stateType == null)
			{
				Log.Error(LogGroups.Gameplay, $"StatusEffectManager: unknown status effect state '{stateName}' for '{statusId}'");
			}
		}

		StatusEffectState state = (StatusEffectState)Activator.CreateInstance(stateType ?? typeof(StatusEffectState));
		state.Setup(statusId, data, character);
		return state;
	}

	/// <summary>
	/// True when some status effect acts at the given stage, so a trigger must give it the chance.
	/// </summary>
	public bool ShouldTriggerStatusEffectOnUnit(CharacterTriggerData.Trigger trigger, StatusEffectData.TriggerStage stage)
	{
		EnsureIndexed();
		return stagesInUse.Contains(stage);
	}

	/// <summary>
	/// Works out what the unit's status effects at this stage would do, into outputParams, without
	/// acting. True when any of them would trigger.
	/// </summary>
	public bool TestTriggerStatusEffects(StatusEffectData.TriggerStage stage, CharacterState character, StatusEffectState.InputTriggerParams inputParams, StatusEffectState.OutputTriggerParams outputParams)
	{
		bool anyTriggered = false;
		foreach (CharacterState.StatusEffectStack stack in CollectStacks(character, stage))
		{
			anyTriggered |= stack.State.TestTrigger(inputParams, outputParams);
		}
		return anyTriggered;
	}

	/// <summary>
	/// Runs the unit's status effects at this stage, in the order they were applied.
	/// visualOnly: the outcome was already worked out by TestTriggerStatusEffects, so the effects only
	/// show it.
	/// </summary>
	public IEnumerator TriggerStatusEffectOnUnit(StatusEffectData.TriggerStage stage, CharacterState character, StatusEffectState.InputTriggerParams inputParams, StatusEffectState.OutputTriggerParams outputParams, bool visualOnly = false)
	{
		if (character == null)
		{
			yield break;
		}

		foreach (CharacterState.StatusEffectStack stack in CollectStacks(character, stage))
		{
			yield return stack.State.Trigger(inputParams, outputParams, visualOnly);
		}
	}

	/// <summary>
	/// The unit's stacks whose effect acts at this stage, as they are now; triggering one may add or
	/// remove others.
	/// </summary>
	private List<CharacterState.StatusEffectStack> CollectStacks(CharacterState character, StatusEffectData.TriggerStage stage)
	{
		List<CharacterState.StatusEffectStack> stacks = new List<CharacterState.StatusEffectStack>();
		EnsureIndexed();
		if (character == null || !stagesInUse.Contains(stage))
		{
			return stacks;
		}

		character.GetStatusEffects(ref stacks);
		stacks.RemoveAll(stack => stack.State.GetSourceStatusEffectData()?.GetTriggerStage() != stage);
		return stacks;
	}
}
