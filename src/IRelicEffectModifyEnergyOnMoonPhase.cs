public interface IRelicEffectModifyEnergyOnMoonPhase : IRelicEffect
{
	/// <summary>
	/// moonPhase is Full or New; every phase other than Full is passed as New.
	/// </summary>
	int GetEnergyModification(PlayerManager.MoonPhase moonPhase);
}
