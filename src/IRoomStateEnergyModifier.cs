/// <summary>
/// Room modifier that reports an integer energy value.
/// </summary>
public interface IRoomStateEnergyModifier : IRoomStateModifier
{
	int GetModifiedEnergy();
}
