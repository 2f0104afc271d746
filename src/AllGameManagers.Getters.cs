using LansaLix;

public sealed partial class AllGameManagers
{
	public PlayerManager GetPlayerManager()
	{
		return playerManager;
	}

	/// <summary>
	/// The enemies of the battle are the heroes that board the train.
	/// </summary>
	public HeroManager GetEnemyManager()
	{
		return heroManager;
	}

	public CameraControls GetCameraController()
	{
		return gameCamera;
	}
}
