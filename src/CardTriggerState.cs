using System;
using LansaLix;
using LansaLix.Logging;

/// <summary>
/// A CardTriggerData in play: the trigger effect class it names, made by type name.
/// </summary>
public sealed class CardTriggerState
{
	private CardTriggerData sourceData;
	private ICardTriggerEffect cardTriggerEffect;
	private CardState parentCardState;

	public void Setup(CardTriggerData data, CardState parentCard)
	{
		sourceData = data;
		parentCardState = parentCard;
		Type effectType = TypeNameCache.GetType(data.GetTriggerEffectStateName());
		if (effectType == null || !typeof(ICardTriggerEffect).IsAssignableFrom(effectType))
		{
			Log.Error(LogGroups.Gameplay, $"Card trigger effect class {data.GetTriggerEffectStateName()} not found");
			return;
		}
		cardTriggerEffect = (ICardTriggerEffect)Activator.CreateInstance(effectType);
	}

	public ICardTriggerEffect GetCardTriggerEffect()
	{
		return cardTriggerEffect;
	}

	public CardState GetParentCardState()
	{
		return parentCardState;
	}

	public PersistenceMode GetPersistenceMode()
	{
		return sourceData.GetPersistenceMode();
	}

	/// <summary>
	/// The card effect class whose effects this trigger acts on; null when it names none.
	/// </summary>
	public Type GetBuffEffectType()
	{
		string typeName = sourceData.GetBuffEffectType();
		return string.IsNullOrEmpty(typeName) ? null : TypeNameCache.GetType(typeName);
	}

	public int GetParamInt()
	{
		return sourceData.GetParamInt();
	}
}
