/*
 * Holds the generated map of one run: a NodeState per distance, each with one or two branch groups
 * of map nodes and a chosen scenario index, plus the current distance and loop index, card-draft
 * rarity buckets for the main class and subclass, and named reward sub-buckets. Setup builds the
 * map from RunData by filtering the random map node containers and popping nodes from them
 * distance by distance, picking scenarios with the SetupRun random stream. After the object is
 * read from a save, LoadMapNodesFromFile must run to resolve the stored nodes, dropping any that
 * fail. Lookups by distance go through GetNodeStateAtDistance, which returns null and may log a
 * warning when a distance has no NodeState.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using LansaLix;
using LansaLix.Logging;

[System.Serializable]
public sealed class RunState
{
    /// <summary>
    /// Returned for a missing scenario or chosen branch, and used by GetMapNodesAtDistanceOfType to
    /// mean no index was given.
    /// </summary>
    public const int INVALID_INDEX = -1;

    /// <summary>
    /// Each value is a single bit so values can be combined; for example MainClass | SubClass is 3.
    /// </summary>
    [System.Flags]
    public enum ClassType : byte
    {
        None = 0,
        MainClass = 1 << 0,
        SubClass = 1 << 1,
        NonClass = 1 << 2,
    }

    public struct SetupData
    {
        public int loopIndex;
        public RunData runData;
        public List<RelicState> covenantsAndMutators;
        public List<DLC> enabledDlcs;
    }

    [SerializeField] private int loopIndex;
    /// <summary>
    /// -1 means no current distance yet; Setup sets it to 0 and IncrementDistance moves it forward
    /// one step.
    /// </summary>
    [SerializeField] private int distance = -1;
    
    [SerializeField] private List<NodeState> nodes = new List<NodeState>();

    [SerializeField] private CardDraftRarityBucket draftRarityBucketMainClass = new CardDraftRarityBucket();
    [SerializeField] private CardDraftRarityBucket draftRarityBucketSubclass = new CardDraftRarityBucket();

    // Key: a string ID for a reward bucket
    // Value: The sub-bucket of MapNodeData
    // This is used as an array since Unity doesn't handle serializing Dictionary
    [SerializeField] private List<SerializableRewardSubBucket> rewardSubBuckets = new List<SerializableRewardSubBucket>();
    [SerializeField] private bool hasChosenToFightTfb;

    /// <summary>
    /// The same bucket data goes into both buckets, so main class and subclass drafts start from
    /// identical rarity data.
    /// </summary>
    public void AddCardDraftRarityDataToRun(List<CardDraftRarityBucketData> bucketData)
    {
        this.draftRarityBucketMainClass.AddBucketData(bucketData);
        this.draftRarityBucketSubclass.AddBucketData(bucketData);
    }

    public int GetLoopIndex() => this.loopIndex;

    public int GetCurrentDistance() => this.distance;

    /// <summary>
    /// One NodeState per distance, so the length is 0 before Setup.
    /// </summary>
    public int GetRunLength() => this.nodes.Count;

    public void SetDistance(int setDistance)
    {
        this.distance = setDistance;
    }
    public void IncrementDistance()
    {
        this.distance++;
    }

    /// <summary>
    /// Passes canBeFinalSection so asking for the slot one past the last distance logs nothing; any
    /// distance without a NodeState reports a single branch.
    /// </summary>
    public int GetNumBranchesAtDistance(int distance)
    {
        NodeState nodeState = this.GetNodeStateAtDistance(distance, true);
        return (nodeState != null) ? nodeState.mapNodes.Count : 1;
    }

    /// <summary>
    /// Counts completed loops as full run lengths plus the current distance, with loops 0 and 1
    /// both adding no full loops. For example loopIndex 3, 8 distances and distance 2 gives max(0,
    /// 2) * 8 + 2 = 18.
    /// </summary>
    public int GetEndlessBattlesWon()
    {
        int loopsNumBattlesWon = UnityEngine.Mathf.Max(0, this.GetLoopIndex() - 1);
        int runLength = this.GetRunLength();
        return (loopsNumBattlesWon * runLength) + this.GetCurrentDistance();
    }

    /// <summary>
    /// Collects the nodes of type T in one branch at a distance. A branch past the last is clamped
    /// to the last, so branch 1 at a distance that does not branch reads branch 0. When index is
    /// given the result is narrowed to that one node, or emptied with an error if index is outside
    /// the typed list; the Location is built only for that message.
    /// </summary>
    private List<T> GetMapNodesAtDistanceOfType<T>(int distance, int branch, int index = INVALID_INDEX) where T : MapNodeData
    {
        var foundTypedNodes = new List<T>();
        NodeState nodeState = this.GetNodeStateAtDistance(distance);
        if (nodeState != null)
        {
            List<MapNodeData> mapNodes = nodeState.mapNodes[UnityEngine.Mathf.Min(branch, nodeState.mapNodes.Count - 1)].Nodes;
            {
                foreach (MapNodeData mapNode in mapNodes)
                {
                    if (mapNode is T typedMapNode)
                    {
                        foundTypedNodes.Add(typedMapNode);
                    }
                }
            }
            if (index != INVALID_INDEX)
            {
                var location = new RewardState.Location(distance, branch, index);
                if (foundTypedNodes.HasIndex(index))
                {
                    T foundNode = foundTypedNodes[index];
                    foundTypedNodes.Clear();
                    foundTypedNodes.Add(foundNode);
                }
                else
                {
                    Log.Error(LogGroups.Gameplay, $"Tried to get map node at {location}, but index out of range. Returned list is of size {foundTypedNodes.Count}");
                    foundTypedNodes.Clear();
                }
            }
        }
        return foundTypedNodes;
    }

    public List<RandomMapDataContainer> RandomMapNodesAtDistance(int distance, int branch)
    {
        return GetMapNodesAtDistanceOfType<RandomMapDataContainer>(distance, branch);
    }

    public List<RewardNodeData> RewardsAtDistance(int distance, int branch)
    {
        return GetMapNodesAtDistanceOfType<RewardNodeData>(distance, branch);
    }

    public List<StoryEventPoolData> EventsAtDistance(int distance, int branch)
    {
        return GetMapNodesAtDistanceOfType<StoryEventPoolData>(distance, branch);
    }

    /// <summary>
    /// Merchants are the only nodes looked up by position, so this list holds at most one merchant.
    /// </summary>
    public List<MerchantData> MerchantsAtDistance(int distance, int branch, int index)
    {
        return GetMapNodesAtDistanceOfType<MerchantData>(distance, branch, index);
    }

    public int GetScenarioIndexAtCurrentDistance()
    {
        return GetScenarioIndex(this.distance);
    }

    /// <summary>
    /// Gives INVALID_INDEX when the distance has no NodeState; otherwise the position Setup picked
    /// in that distance's scenario list.
    /// </summary>
    public int GetScenarioIndex(int atDistance)
    {
        NodeState state = GetNodeStateAtDistance(atDistance);
        if (state == null)
        {
            return INVALID_INDEX;
        }
        return state.scenarioIndex;
    }

    public CardDraftRarityBucket GetMainClassCardRarityBucket()
    {
        return draftRarityBucketMainClass;
    }

    public CardDraftRarityBucket GetSubclassCardRarityBucket()
    {
        return draftRarityBucketSubclass;
    }

    /// <summary>
    /// Linear search returning the first bucket with a matching id, or null. AddMapNodeBucket does
    /// not check for an existing id, so a later bucket added under the same id is never returned
    /// here.
    /// </summary>
    public MapNodeBucket GetMapNodeBucket(string id)
    {
        foreach (SerializableRewardSubBucket serializableSubBucket in this.rewardSubBuckets)
        {
            if (serializableSubBucket.rewardId == id)
            {
                return serializableSubBucket.bucket;
            }
        }

        return null;
    }

    public void AddMapNodeBucket(string id, MapNodeBucket mapNodeBucket)
    {
        var subBucket = new SerializableRewardSubBucket()
        {
            rewardId = id,
            bucket = mapNodeBucket
        };
        this.rewardSubBuckets.Add(subBucket);
    }

    /// <summary>
    /// Rebuilds the whole map: sets loopIndex, puts distance at 0, clears old nodes, filters the
    /// containers, then creates one NodeState per distance in RunData order.
    /// </summary>
    public void Setup(RunState.SetupData setupData)
    {
        RunData runData = setupData.runData;

        this.loopIndex = setupData.loopIndex;
        this.distance = 0;

        Log.Info(LogGroups.Gameplay, "Running RunState.Setup for " + runData.name);

        this.nodes.Clear();

        List<MapNodeBucketContainer> randomMapNodeData = runData.GetRandomMapNodeData();
        // Walks backwards so RemoveAt does not shift entries not yet checked. A container is
        // removed when it lacks a required DLC, covenant or mutator, has an excluded covenant or
        // mutator, or is not meant for this loop; each kept container is initialized before any
        // node is popped.
        for (int index = randomMapNodeData.Count - 1; index >= 0; --index)
        {
            MapNodeBucketContainer container = randomMapNodeData[index];
            bool removeBucket = !container.HasRequiredDlcs(setupData.enabledDlcs)
                || !container.HasRequiredCovenantOrMutator(setupData.covenantsAndMutators)
                || container.HasExcludedCovenantOrMutator(setupData.covenantsAndMutators)
                || !container.IsLoopInRange(setupData.loopIndex);
            if (!removeBucket)
            {
                container.Initialize();
            }
            else
            {
                randomMapNodeData.RemoveAt(index);
            }
        }

        int numDistances = runData.GetNumDistances();
        for (int ii = 0; ii < numDistances; ++ii)
        {
            var distanceData = runData.GetDistanceData(ii);
            NodeState state = new NodeState();
            // A distance that will branch gets two branch groups, otherwise one; each node popped
            // below goes into every group, so both branches start with the same nodes.
            int branchCount = distanceData.WillBranch() ? 2 : 1;
            for (int jj = 0; jj < branchCount; ++jj)
            {
                state.mapNodes.Add(new NodeState.BranchGroup());
            }

            // Keeps to one banner node per distance: once a banner is placed, a later container
            // that pops a banner pops again up to 20 times looking for a non-banner node or
            // running out. If all 20 retries still give banners, the last banner popped is used.
            bool hasAddedBannerNode = false;
            foreach (MapNodeBucketContainer container in randomMapNodeData)
            {
                if (container.DistanceInRange(ii))
                {
                    MapNodeData popped = container.Bucket.Pop();
                    if (popped != null && popped.GetIsBannerNode())
                    {
                        if (hasAddedBannerNode)
                        {
                            const int maxRetries = 20;
                            for (int ri = 0; ri < maxRetries; ++ri)
                            {
                                popped = container.Bucket.Pop();
                                if (popped == null || !popped.GetIsBannerNode())
                                {
                                    break;
                                }
                            }
                        }
                        else
                        {
                            hasAddedBannerNode = true;
                        }
                    }

                    // A container in range that yields no node is logged and skipped; the distance
                    // still gets its NodeState.
                    if (popped != null)
                    {
                        for (int jj = 0; jj < branchCount; ++jj)
                        {
                            state.mapNodes[jj].Add(popped);
                        }
                    }
                    else
                    {
                        Log.Error(LogGroups.Gameplay, $"Failed to get map node at distance {ii} for run state setup.");
                    }
                }
            }

            // indices holds 0..n-1 for the n scenarios, so the random pick maps straight back to a
            // scenario position; with 3 scenarios the stored index is 0, 1 or 2.
            var scenarios = new List<ScenarioData>();
            var indices = new List<int>();
            distanceData.GetAllScenarioDatas(scenarios);
            for (int jj = 0; jj < scenarios.Count; ++jj)
            {
                indices.Add(jj);
            }

            int randIndex = GetRandomValidIndex(indices);
            int randScenario = indices[randIndex];
            state.scenarioIndex = randScenario;

            this.nodes.Add(state);
        }
    }

    public bool IsSetUp()
    {
        return this.nodes.Count > 0;
    }

    /// <summary>
    /// Runs after loading from file and walks both lists backwards, so removing a node or reward
    /// bucket that fails to load does not skip the next entry.
    /// </summary>
    public void LoadMapNodesFromFile(AllGameData allGameData, SaveManager saveManager)
    {
        for (int idx = this.nodes.Count - 1; idx >= 0; idx--)
        {
            if (this.nodes[idx].LoadFromFile(allGameData, saveManager) == false)
            {
                this.nodes.RemoveAt(idx);
            }
        }

        for (int index = this.rewardSubBuckets.Count - 1; index >= 0; --index)
        {
            if (this.rewardSubBuckets[index].LoadFromFile(allGameData, saveManager) == false)
            {
                this.rewardSubBuckets.RemoveAt(index);
            }
        }
    }

    /// <summary>
    /// Rejects a missing distance or a branch index at or above the branch count, logging an error
    /// and changing nothing; otherwise it replaces that branch's previous randomized nodes with the
    /// given list instead of appending.
    /// </summary>
    public void AddRandomizedMapNodesToDistance(int distance, int branch, List<MapNodeData> nodes)
    {
        var state = this.GetNodeStateAtDistance(distance);
        if (state == null)
        {
            Log.Error(LogGroups.Gameplay, $"No distance node exists in run state for distance {distance}");
            return;
        }

        if (GetNumBranchesAtDistance(distance) <= branch)
        {
            Log.Error(LogGroups.Gameplay, $"No branch index {branch} exists in run state for distance {distance}");
            return;
        }

        var branchGroup = state.mapNodes[branch];
        branchGroup.ResetRandomizedNodes();
        branchGroup.AddRandomizedNodes(nodes);
    }

    /// <summary>
    /// Uses the current distance; with no NodeState there it does nothing beyond the warning
    /// GetNodeStateAtDistance may log.
    /// </summary>
    public void SetChosenBranchAtCurrentDistance(int branch)
    {
        var state = GetNodeStateAtDistance(distance);
        if (state != null)
            state.chosenBranch = branch;
    }

    /// <summary>
    /// Reads the list directly, so an out-of-range distance returns INVALID_INDEX without the
    /// warning GetNodeStateAtDistance would log.
    /// </summary>
    public int GetChosenBranchAtDistance(int distance)
    {
        if (nodes.HasIndex(distance))
        {
            return nodes[distance].chosenBranch;
        }
        return INVALID_INDEX;
    }

    public bool HasChosenToFightTfb() => this.hasChosenToFightTfb;

    /// <summary>
    /// Only ever set to true here; Setup does not reset it either.
    /// </summary>
    public void SetChosenToFightTfb()
    {
        this.hasChosenToFightTfb = true;
    }

    /// <summary>
    /// Ignores null entries, picks one of the rest with the SetupRun random stream, and returns its
    /// position in the original list via IndexOf, so duplicates map to the first match. Returns
    /// INVALID_INDEX for a null list or one with no non-null items.
    /// </summary>
    private int GetRandomValidIndex<T>(List<T> dataList)
    {
        List<T> filteredDataList = dataList?.Where(d => d != null).ToList();

        if (filteredDataList == null || filteredDataList.Count == 0)
        {
            return INVALID_INDEX;
        }

        T randomValidItem = filteredDataList.RandomElement(rngId: RngId.SetupRun);
        int randomIndex = dataList.IndexOf(randomValidItem);
        return randomIndex;
    }

    /// <summary>
    /// The warning is skipped while nothing is set up, and for the slot one past the last distance
    /// when canBeFinalSection is set; either way null is returned.
    /// </summary>
    public NodeState GetNodeStateAtDistance(int distance, bool canBeFinalSection = false)
    {
        if (!CoreUtil.INRANGE(distance, 0, nodes.Count - 1))
        {
            bool isFinalSectionRequested = canBeFinalSection && distance == nodes.Count;
            if (IsSetUp() && !isFinalSectionRequested)
            {
                Log.Warning(LogGroups.Gameplay, "No NodeState has been set up in RunState for distance " + distance);
            }
            return null;
        }

        return nodes[distance];
    }

    public override string ToString()
    {
        return IEnumerableUtility.Print(nodes);
    }
}
