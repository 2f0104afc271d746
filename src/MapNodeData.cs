using UnityEngine;

/// <summary>
/// A node of the run's map between battles: a reward, a merchant, an event...
/// </summary>
public abstract class MapNodeData : GameData
{
	[SerializeField]
	[Tooltip("At most one banner node is placed at each distance.")]
	private bool isBannerNode;

	public bool GetIsBannerNode()
	{
		return isBannerNode;
	}
}
