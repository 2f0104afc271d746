/// <summary>
/// A run's stat set against another value of it: the player's best (local) or a friend's.
/// </summary>
public interface IStatComparisonResult
{
	string GetStatName();

	/// <summary>
	/// The friend compared with; empty for a comparison with the player's own best.
	/// </summary>
	string GetCompareFriend();

	StatComparisonType GetComparisonType();

	StatResultType GetResultType();

	int GetValue();

	int GetCompareValue();
}
