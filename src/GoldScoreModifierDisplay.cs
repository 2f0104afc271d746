/// <summary>
/// The game-over score's entry for the gold kept, weighted by the distance reached.
/// </summary>
public class GoldScoreModifierDisplay : ScoreModifierDisplay
{
	public void SetGold(int gold, int distance, ScoringData scoringData)
	{
		SetScoreModifierData(new Data { points = scoringData.GetScoreForGold(gold, distance) });
	}
}
