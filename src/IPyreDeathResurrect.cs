/// <summary>
/// Brings the pyre back when it would be destroyed.
/// </summary>
public interface IPyreDeathResurrect : IRelicEffect
{
	/// <summary>
	/// The share of pyre health restored, from 0 to 1.
	/// </summary>
	float HealthResurrectionPercentage { get; }

	bool IsResurrectionAllowed(SaveManager saveManager);

	void MarkResurrected(SaveManager saveManager);
}
