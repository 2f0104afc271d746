/// <summary>
/// The run-level managers, available before the Main.scene ones load.
/// </summary>
public interface IGameRunManagers
{
	AllGameData GetAllGameData();
	SaveManager GetSaveManager();
	RelicManager GetRelicManager();
	PlayerManager GetPlayerManager();
	CardStatistics GetCardStatistics();
	StatusEffectManager GetStatusEffectManager();
}
