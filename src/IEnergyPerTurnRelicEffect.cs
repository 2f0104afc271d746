public interface IEnergyPerTurnRelicEffect : IRelicEffect
{
	/// <summary>
	/// Ember added to (or taken from) the energy of every turn.
	/// </summary>
	int GetEnergyPerTurnModification();
}
