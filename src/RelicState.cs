using System;
using System.Collections.Generic;
using LansaLix.Logging;
using UnityEngine;

/// <summary>
/// A relic the player (or the enemy) holds in a run. Saved by its relic ID; after loading, Setup
/// finds the data again and rebuilds the effects.
/// </summary>
[Serializable]
public class RelicState
{
	[SerializeField]
	private string relicDataID;

	[SerializeField]
	private bool acquireTriggered;

	[SerializeField]
	private bool bossGivenRelic;

	[NonSerialized]
	private RelicData relicData;

	[NonSerialized]
	private List<IRelicEffect> effects = new List<IRelicEffect>();

	public RelicState(RelicData relicData) : this(relicData, null)
	{
	}

	public RelicState(RelicData relicData, MutableRules mutableRules)
	{
		Setup(relicData, mutableRules);
	}

	public bool DisallowedInPlacementPhase => relicData != null && relicData.DisallowedInPlacementPhase;

	public bool FromCovenant => relicData is CovenantData;

	public bool FromSin => relicData is SinsData;

	/// <summary>
	/// Creates one effect for each RelicEffectData, from the class name it holds. Balance-editing
	/// effects also add their rule to mutableRules.
	/// </summary>
	public void Setup(RelicData setRelicData, MutableRules mutableRules)
	{
		relicData = setRelicData;
		relicDataID = setRelicData.GetID();
		if (effects == null)
		{
			effects = new List<IRelicEffect>();
		}
		effects.Clear();
		foreach (RelicEffectData effectData in setRelicData.GetEffects())
		{
			string className = effectData.GetEffectClassOrStateName();
			Type effectType = TypeNameCache.GetType(className);
			if (effectType == null || !typeof(IRelicEffect).IsAssignableFrom(effectType))
			{
				Log.Error(LogGroups.Gameplay, "Relic " + relicDataID + " names an unknown relic effect class: " + className);
				continue;
			}
			IRelicEffect effect = (IRelicEffect)Activator.CreateInstance(effectType);
			effect.Initialize(this, setRelicData, effectData);
			effects.Add(effect);
			if (mutableRules != null && effect is IBalanceEditingRelicEffect balanceEditingEffect)
			{
				mutableRules.AddRule(balanceEditingEffect);
			}
		}
	}

	public RelicData GetRelicData()
	{
		return relicData;
	}

	public string GetRelicDataID()
	{
		return relicDataID;
	}

	public Sprite GetIcon()
	{
		return relicData != null ? relicData.GetIcon() : null;
	}

	public List<IRelicEffect> GetEffects()
	{
		return effects;
	}

	public IEnumerable<T> GetEffectsOfType<T>()
	{
		foreach (IRelicEffect effect in effects)
		{
			if (effect is T typedEffect)
			{
				yield return typedEffect;
			}
		}
	}

	public bool HasEffectOfType<T>()
	{
		foreach (IRelicEffect effect in effects)
		{
			if (effect is T)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Marks that the relic's on-acquire effects have run, so loading the run doesn't run them again.
	/// </summary>
	public void SetAcquireTriggered(bool triggered)
	{
		acquireTriggered = triggered;
	}

	public bool GetAcquireTriggered()
	{
		return acquireTriggered;
	}

	/// <summary>
	/// Whether a boss handed the relic out (a boss battle's reward) rather than the player finding it.
	/// </summary>
	public bool IsBossGivenRelic()
	{
		return bossGivenRelic;
	}

	public void SetBossGivenRelic(bool setBossGivenRelic)
	{
		bossGivenRelic = setBossGivenRelic;
	}
}
