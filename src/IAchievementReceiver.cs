/// <summary>
/// Receives an achievement to fire, identified by its platform key.
/// </summary>
public interface IAchievementReceiver
{
	void FireAchievement(AchievementManager.AchievementPlatformKey key);
}
