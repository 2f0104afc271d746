using System;
using UnityEngine;

/// <summary>
/// One authored trigger effect of a card trigger: the ICardTriggerEffect class by its type name,
/// how long what it does lasts, the card effect class it acts on and its amount.
/// </summary>
[Serializable]
public sealed class CardTriggerData
{
	/// <summary>
	/// The older name of the card trigger types, kept for the code that still compares against it.
	/// </summary>
	public static class Trigger
	{
		public const CardTriggerType OnCast = CardTriggerType.OnCast;
	}

	[SerializeField]
	private string triggerEffectStateName;

	[SerializeField]
	private PersistenceMode persistenceMode;

	[SerializeField]
	private string buffEffectType;

	[SerializeField]
	private int paramInt;

	public string GetTriggerEffectStateName()
	{
		return triggerEffectStateName;
	}

	public PersistenceMode GetPersistenceMode()
	{
		return persistenceMode;
	}

	public string GetBuffEffectType()
	{
		return buffEffectType;
	}

	public int GetParamInt()
	{
		return paramInt;
	}
}
