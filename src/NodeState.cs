using System;
using System.Collections.Generic;
using System.Text;
using LansaLix;
using LansaLix.Logging;
using UnityEngine;

/// <summary>
/// One distance of the run's map: its branches with the nodes on each, the scenario fought there
/// and the branch the player took. Nodes are saved by ID and looked up again on load.
/// </summary>
[Serializable]
public sealed class NodeState
{
	/// <summary>
	/// The nodes of one branch: those placed when the run was set up, then those rolled later for
	/// random map nodes, which can be rolled again.
	/// </summary>
	[Serializable]
	public sealed class BranchGroup
	{
		[SerializeField] private List<string> nodeIds = new List<string>();
		[SerializeField] private List<string> randomizedNodeIds = new List<string>();

		[NonSerialized] private List<MapNodeData> fixedNodes = new List<MapNodeData>();
		[NonSerialized] private List<MapNodeData> randomizedNodes = new List<MapNodeData>();
		[NonSerialized] private List<MapNodeData> nodes = new List<MapNodeData>();

		public List<MapNodeData> Nodes
		{
			get
			{
				nodes ??= new List<MapNodeData>();
				nodes.Clear();
				if (fixedNodes != null)
				{
					nodes.AddRange(fixedNodes);
				}
				if (randomizedNodes != null)
				{
					nodes.AddRange(randomizedNodes);
				}
				return nodes;
			}
		}

		public void Add(MapNodeData node)
		{
			fixedNodes ??= new List<MapNodeData>();
			fixedNodes.Add(node);
			nodeIds.Add(node.GetID());
		}

		public void ResetRandomizedNodes()
		{
			randomizedNodes?.Clear();
			randomizedNodeIds.Clear();
		}

		public void AddRandomizedNodes(List<MapNodeData> addNodes)
		{
			randomizedNodes ??= new List<MapNodeData>();
			foreach (MapNodeData node in addNodes)
			{
				randomizedNodes.Add(node);
				randomizedNodeIds.Add(node.GetID());
			}
		}

		public bool LoadFromFile(AllGameData allGameData)
		{
			fixedNodes = new List<MapNodeData>(nodeIds.Count);
			randomizedNodes = new List<MapNodeData>(randomizedNodeIds.Count);
			return LoadNodes(allGameData, nodeIds, fixedNodes) && LoadNodes(allGameData, randomizedNodeIds, randomizedNodes);
		}

		private static bool LoadNodes(AllGameData allGameData, List<string> ids, List<MapNodeData> into)
		{
			foreach (string id in ids)
			{
				MapNodeData data = allGameData.FindMapNodeData(id);
				if (data == null)
				{
					Log.Error(LogGroups.Save, $"Failed to find map node with ID {id} while loading save file.");
					return false;
				}
				into.Add(data);
			}
			return true;
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder("[");
			foreach (MapNodeData node in Nodes)
			{
				if (sb.Length > 1)
				{
					sb.Append(", ");
				}
				sb.Append(node != null ? node.name : "null");
			}
			return sb.Append(']').ToString();
		}
	}

	public List<BranchGroup> mapNodes = new List<BranchGroup>();
	public int scenarioIndex = RunState.INVALID_INDEX;
	public int chosenBranch = RunState.INVALID_INDEX;
	public List<string> takenNodeIds = new List<string>();

	public bool LoadFromFile(AllGameData allGameData, SaveManager saveManager)
	{
		foreach (BranchGroup branchGroup in mapNodes)
		{
			if (!branchGroup.LoadFromFile(allGameData))
			{
				return false;
			}
		}
		return true;
	}

	public override string ToString()
	{
		return $"scenario {scenarioIndex}, chosen branch {chosenBranch}, branches {string.Join(" | ", mapNodes)}";
	}
}
