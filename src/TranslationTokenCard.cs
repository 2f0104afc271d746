/// <summary>
/// A parameter of a card's text, parsed by CardTextReplacements: which part of the card (an
/// effect, a trait, an upgrade, a trigger's part...) and which of its values.
/// </summary>
public sealed class TranslationTokenCard : TranslationToken
{
	public enum Source
	{
		Card,
		Effect,
		Trait,
		Upgrade,
		EffectUpgrade,
		CharacterTrigger,
		RoomModifier
	}

	public enum Field
	{
		Power,
		MinPower,
		MaxPower,
		AdditionalPower,
		AdditionalPower1,
		Power2,
		Power3,
		StatusCount,
		StatusName,
		CardName,
		CharacterName,
		Damage,
		HP,
		Heal,
		Size,
		CostReduction,
		PlayedCost
	}

	/// <summary>
	/// The card trigger whose part this is; -1 for the card's own parts.
	/// </summary>
	public readonly int triggerIndex;
	public readonly Source source;
	public readonly int index;

	/// <summary>
	/// The effect of a unit trigger, for a CharacterTrigger source.
	/// </summary>
	public readonly int effectIndex;
	public readonly int statusIndex;
	public readonly Field field;

	public TranslationTokenCard(int triggerIndex, Source source, int index, int effectIndex, int statusIndex, Field field) : base(Type.Card)
	{
		this.triggerIndex = triggerIndex;
		this.source = source;
		this.index = index;
		this.effectIndex = effectIndex;
		this.statusIndex = statusIndex;
		this.field = field;
	}

	public bool IsStringField()
	{
		return field == Field.StatusName;
	}

	public bool IsNameField()
	{
		return field == Field.CardName || field == Field.CharacterName;
	}
}
