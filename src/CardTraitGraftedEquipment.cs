/// <summary>
/// Marks equipment grafted onto a champion; a severed graft no longer plays its effects.
/// </summary>
public sealed class CardTraitGraftedEquipment : CardTraitState
{
	public bool Severed { get; set; }
}
