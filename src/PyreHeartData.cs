using UnityEngine;

/// <summary>
/// What a pyre heart unit shows on the hud, the relic it brings and what unlocks it.
/// </summary>
public sealed class PyreHeartData : GameData
{
	[SerializeField]
	private Sprite hudSprite;

	[SerializeField]
	private UnlockCriteria unlockData;

	[SerializeField]
	[Tooltip("The relic the pyre heart brings into the run.")]
	private RelicData pyreArtifact;

	public Sprite GetHudSprite()
	{
		return hudSprite;
	}

	public UnlockCriteria GetUnlockData()
	{
		return unlockData;
	}

	public RelicData GetPyreArtifact()
	{
		return pyreArtifact;
	}
}
