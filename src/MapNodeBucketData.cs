using System;
using System.Collections.Generic;
using LansaLix;
using LansaLix.Logging;
using UnityEngine;

/// <summary>
/// Fixed bucket definition; only the node IDs are used to rebuild the node list when a save is
/// loaded.
/// </summary>
[Serializable]
public sealed class MapNodeBucketData : IBucketNode<MapNodeData>, IFromFileLoadable
{
    public List<MapNodeData> MapNodes => mapNodes;
    [SerializeField] private List<MapNodeData> mapNodes = new List<MapNodeData>();
    
    [SerializeField, HideInInspector] private List<string> mapNodeIds = new List<string>();

    public MapNodeBucketData(List<MapNodeData> data)
    {
        mapNodes = data;
        mapNodeIds = new List<string>(mapNodes.Count);
        foreach (MapNodeData nodeData in mapNodes)
        {
            mapNodeIds.Add(nodeData.GetID());
        }
    }
    
    /// <summary>
    /// Rebuilds the nodes from their saved IDs; a single unknown ID fails the whole load and leaves
    /// the list partly filled.
    /// </summary>
    public bool LoadFromFile(AllGameData allGameData, SaveManager saveManager)
    {
        mapNodes.Clear();
        foreach (string mapNodeId in mapNodeIds)
        {
            MapNodeData data = allGameData.FindMapNodeData(mapNodeId);
            if (data == null)
            {
                Log.Error(LogGroups.Save, $"Failed to find map node with ID {mapNodeId} while loading save file.");
                return false;
            }
            mapNodes.Add(data);
        }
        return true;
    }
}

/// <summary>
/// Mutable runtime copy of a bucket that nodes are drawn from; only IDs are serialized.
/// </summary>
[Serializable]
public sealed class MapNodeBucketState : IBucketState<MapNodeBucketData, MapNodeData>, IFromFileLoadable
{
    /// <summary>
    /// This lists is immutable. You can't add to or remove anything from the list.
    ///
    /// Read-only view of the map nodes in this bucket. You can query them using an indexer,
    /// but you can't query their index. You can only iterate through them.
    /// </summary>
    public IReadOnlyList<MapNodeData> MapNodes => mapNodes;

    public bool IsEmpty
    {
        get { return mapNodes == null || mapNodes.Count == 0; }
    }

    //Used For Save Files
    [SerializeField] private List<string> mapNodeIds = new List<string>();

    private List<MapNodeData> mapNodes = new List<MapNodeData>();

    // Constructor
    public MapNodeBucketState(MapNodeBucketData bucketData)
    {
        Setup(bucketData);
    }

    public void Setup(MapNodeBucketData bucketData)
    {
        // Copies the list so drawing from this state never removes nodes from the bucket data.
        mapNodes = new List<MapNodeData>(bucketData.MapNodes);
        mapNodeIds = new List<string>(mapNodes.Count);
        foreach (MapNodeData nodeData in mapNodes)
        {
            mapNodeIds.Add(nodeData.GetID());
        }
    }

    /// <summary>
    /// mapNodeIds is updated here and in Pop, so a later save holds only the remaining IDs.
    /// </summary>
    public void RemoveSpecificNode(MapNodeData node)
    {
        if (mapNodes.Remove(node))
            mapNodeIds.Remove(node.GetID());
    }

    /// <summary>
    /// Pops a map node off the bucket. The node is removed.
    /// </summary>
    public MapNodeData Pop()
    {
        // Uses the rewards RNG stream; the upper bound is exclusive, so with 3 nodes the index is
        // 0 to 2. An empty bucket must be checked with IsEmpty first.
        int itemIndex = RandomManager.Range(0, mapNodes.Count, RngId.Rewards);
        MapNodeData nodeToReturn = mapNodes[itemIndex];
        mapNodes.RemoveAt(itemIndex);
        mapNodeIds.RemoveAt(itemIndex);

        return nodeToReturn;
    }

    public bool LoadFromFile(AllGameData allGameData, SaveManager saveManager)
    {
        // The mapNodes list is only a getter with no setter, which means
        // if we try to take its reference, it would be null.
        // Instead we must create a new list here.
        mapNodes = mapNodes ?? new List<MapNodeData>();
        mapNodes.Clear();
        foreach (string mapNodeId in mapNodeIds)
        {
            MapNodeData data = allGameData.FindMapNodeData(mapNodeId);
            if (data == null)
            {
                Log.Error(LogGroups.Save, $"Failed to find map node with ID {mapNodeId} while loading save file.");
                return false;
            }
            mapNodes.Add(data);
        }
        return true; 
    }
}
