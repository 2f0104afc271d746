/// <summary>
/// Adds a covenant to the enemy spawn pattern while the relic is held.
/// </summary>
public interface IRelicEffectForceBonusEnemyCovenant : IRelicEffect
{
	CovenantData GetCovenantData();
}
