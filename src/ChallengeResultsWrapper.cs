/// <summary>
/// Holds a single ChallengeResultsData under a field named challengeResults.
/// </summary>
public class ChallengeResultsWrapper
{
	public ChallengeResultsData challengeResults;
}
