using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A list of enhancers that merchants and rewards draw from.
/// </summary>
[CreateAssetMenu(fileName = "EnhancerPool", menuName = "Hades/EnhancerPool", order = 2212)]
public sealed class EnhancerPool : GameData, IDataPool<EnhancerData>
{
	[SerializeField]
	private List<EnhancerData> enhancers = new List<EnhancerData>();

	public IReadOnlyList<EnhancerData> GetAllChoices()
	{
		return enhancers;
	}
}
