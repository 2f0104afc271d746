/// <summary>
/// Relic effect that picks a random branch selection from the number of branches it is given.
/// </summary>
public interface IAutoselectTrainPathRelicEffect : IRelicEffect
{
	MapScreen.BranchSelection GetRandomPathSelection(int numBranches);
}
