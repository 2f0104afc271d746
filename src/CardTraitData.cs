using System;
using UnityEngine;

/// <summary>
/// An authored card trait: the trait state class by its type name and its parameters.
/// </summary>
[Serializable]
public sealed class CardTraitData : ICardTraitDataOrState
{
	/// <summary>
	/// How an upgrade adding a trait the card already has combines with it.
	/// </summary>
	public enum StackMode
	{
		None,
		ParamInt,
		ParamIntLargest
	}

	public string traitStateName;

	[SerializeField]
	private StackMode stackMode;

	[SerializeField]
	private int paramInt;

	[SerializeField]
	private int paramInt2;

	[SerializeField]
	private int paramInt3;

	[SerializeField]
	private StatusEffectStackData[] paramStatusEffects = Array.Empty<StatusEffectStackData>();

	[SerializeField]
	private CardUpgradeData paramCardUpgradeData;

	[NonSerialized]
	private CardTraitState traitStatePrototype;

	public void Setup(string setTraitStateName)
	{
		traitStateName = setTraitStateName;
	}

	public CardTraitData Copy()
	{
		return (CardTraitData)MemberwiseClone();
	}

	public string GetTraitStateName()
	{
		return traitStateName;
	}

	/// <summary>
	/// Whether an upgrade may take the trait away, as its trait state class says.
	/// </summary>
	public bool GetTraitIsRemovable()
	{
		return GetTraitStatePrototype()?.GetTraitIsRemovable() ?? true;
	}

	/// <summary>
	/// Whether a card with the trait is drawn in the deployment phase, as its trait state class
	/// says.
	/// </summary>
	public bool GetDrawInDeploymentPhase()
	{
		return GetTraitStatePrototype()?.DrawOnDeploymentPhase ?? false;
	}

	public StackMode GetStackMode()
	{
		return stackMode;
	}

	public int GetParamInt()
	{
		return paramInt;
	}

	/// <summary>
	/// Authored data has no modifiers; the trait's state applies them.
	/// </summary>
	public int GetModifiedParamInt(SaveManager saveManager)
	{
		return paramInt;
	}

	public int GetParamInt2()
	{
		return paramInt2;
	}

	public int GetParamInt3()
	{
		return paramInt3;
	}

	public StatusEffectStackData[] GetParamStatusEffects()
	{
		return paramStatusEffects;
	}

	public int GetModifiedStatusEffectStacks(StatusEffectStackData statusEffectStackData)
	{
		return statusEffectStackData.count;
	}

	public CardUpgradeData GetCardUpgradeDataParam()
	{
		return paramCardUpgradeData;
	}

	public StatusEffectStackData[] GetParamStatusEffectStackDataModified(RelicManager relicManager, CharacterState onCharacter, CardState cardContext, bool includeAdders = true, bool applyDuality = false)
	{
		if (paramStatusEffects == null || paramStatusEffects.Length == 0)
		{
			return Array.Empty<StatusEffectStackData>();
		}
		return GameEffectHelper.GetParamStatusEffectStackDataModified(paramStatusEffects, onCharacter, cardContext, relicManager, includeAdders, applyDuality);
	}

	private CardTraitState GetTraitStatePrototype()
	{
		if (traitStatePrototype == null)
		{
			Type traitType = TypeNameCache.GetType(traitStateName);
			if (traitType != null && typeof(CardTraitState).IsAssignableFrom(traitType) && !traitType.IsAbstract)
			{
				traitStatePrototype = (CardTraitState)Activator.CreateInstance(traitType);
			}
		}
		return traitStatePrototype;
	}
}
