using LansaLix;
using LansaLix.Logging;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

public class AssetLoadingManager : MonoBehaviour, IProvider, IClient
{
    public const int PrefabIdNone = 0;

    #region Types

    public delegate bool DoesOwnerPassFilter(IAddressableAssetOwner owner);

    public enum AssetStatus
    {
        Init,
        Loading,
        Loaded,
        Failed
    }
    // Test to see whether this speeds things up.
    private const bool neverUnloadCardsAndCharacters = true;

    [SerializeField] private AssetLoadingData _assetLoadingData;
    private class AssetInfo
    {
        public AssetInfo(AssetReference assetRef, int prefabId)
        {
            runtimeKey = assetRef.RuntimeKey;
            assetDebugName = assetRef.DebugName;
            ownerCount = 1;
            this.prefabId = prefabId;
        }
        public bool Loading => status == AssetStatus.Loading;
        public bool Loaded => status == AssetStatus.Loaded;
        public bool Failed => status == AssetStatus.Failed;
        public Hash128 runtimeKey;
        public UnityEngine.Object asset;
        public AddressableAssetPrefab.PrefabType prefabType;
        public int ownerCount;
        public int instCount;
        public AssetStatus status;
        public bool allowDanglingInstances;
        public int prefabId;
        public string assetDebugName;
    }

    private class AsyncOpFailed<T> : AsyncOperationBase<T> where T : UnityEngine.Object
    {
        public AsyncOpFailed<T> Init(AssetReferenceT<T> assetRef)
        {
            Key = assetRef.RuntimeKey;
            m_Result = default(T);
            m_Status = AsyncOperationStatus.Failed;
            return this;
        }
    }
    
    #endregion

    #region Fields

    public static readonly string CARD_GROUP = "CardPrefabs";
    public static readonly string CHARACTER_GROUP = "CharacterPrefabs";

    private LansaLix.GameVFXManager _gameVfxManager;
    private HashSet<IAddressableAssetOwner> _assetOwnersLoaded = new HashSet<IAddressableAssetOwner>();
    private Dictionary<Hash128, AssetInfo> _assetsLoaded = new Dictionary<Hash128, AssetInfo>(200);
    private Dictionary<GameObject, AssetInfo> _prefabAssetsLoaded = new Dictionary<GameObject, AssetInfo>(200);
    private int _nextPrefabId = 1;

    private int _numLoadingTasksRunning;
    private bool _hasLoadedBundlesAlwaysLoaded;
    private bool _allLoaded;
    private bool _loading;

    private int _numPoolOwnerLoadingRefsInUse;
    private Dictionary<IAddressableAssetOwner, List<AssetReference>> _tempOwnerLoadingInfo = new Dictionary<IAddressableAssetOwner, List<AssetReference>>(100);
    private List<List<AssetReference>> _poolOwnerLoadingRefs = new List<List<AssetReference>>(100);
    private List<AssetReference> _tempOwnerLoadingRefs = new List<AssetReference>(4);
    private List<AssetReference> _tempOwnerUnloadingRefs = new List<AssetReference>(4);

    #endregion

    #region Methods

    #region Core
    
    public static bool SuppressLogs { get; set; } = false;
    private static AssetLoadingManager _singletonInst;

    public void Start()
    {
        _singletonInst = this;
        DepInjector.AddProvider(this);

        _assetLoadingData.BundlesAlwaysLoaded.RegisterHook();
    }

    private void OnDestroy()
    {
        DepInjector.Remove(this);
    }
    
    public static AssetLoadingManager GetInst()
    {
        return _singletonInst;
    }

    public static string ModifyAssetBundlePath(string path)
    {
        const string dlcLoadFormat = "DlcLoadPath";
        const string dlcFormat = "DLC_";

        // the DLC_# in bundle names is dynamic based on runtime DLC install state
        if (path.StartsWith(dlcLoadFormat, StringComparison.InvariantCultureIgnoreCase))
        {
            // split the path
            char[] pathSeparators = { '/', '\\' };
            string[] pathElements = path.Split(pathSeparators, StringSplitOptions.RemoveEmptyEntries);
            int dlcId;
            if (pathElements.Length >= 5
                && pathElements[0].Equals(dlcLoadFormat, StringComparison.InvariantCultureIgnoreCase)
                && pathElements[3].StartsWith(dlcFormat)
                && int.TryParse(pathElements[3].Substring(dlcFormat.Length), out dlcId)
                && Enum.IsDefined(typeof(DLC), dlcId))
            {
                path = System.IO.Path.Combine(AppManager.PlatformServices.GetDlcRuntimePath((DLC)dlcId), System.IO.Path.Combine(pathElements.Skip(1).ToArray()));
            }
        }
        return path;
    }

    #endregion
    
    #region API

    public bool IsLoading()
    {
        return _loading;
    }

    public void LoadClassSelectionAssets(DoesOwnerPassFilter filterFn, Action callback = null)
    {
        LoadOwners(callback, delegate (HashSet<IAddressableAssetOwner> ownersToLoad)
        {
            // Load all class Cards
            foreach (ClassData classData in _assetLoadingData.AllGameData.GetBalanceData().GetClassDatas())
            {
                ownersToLoad.UnionWith(classData.GetAllChampionCards());
                ownersToLoad.UnionWith(classData.GetAllStarterCards());
            }
        }, filterFn, delegate (HashSet<IAddressableAssetOwner> ownersToUnload)
        {
        }, null);
    }
    
    public void LoadClassAssets(ClassData mainClass, ClassData subClass, List<CardData> cardsInDeck, List<CardData> storyCards, List<CardData> relicCards, List<CardData> alwaysLoadedCards, IReadOnlyList<CardState> boxedCardStates, SaveManager saveManager, DoesOwnerPassFilter filterFn, Action callback = null)
    {
        LoadOwners(callback, delegate (HashSet<IAddressableAssetOwner> ownersToLoad)
        {
            // Collect Cards
            HashSet<CardData> cardsToLoad = new HashSet<CardData>();
            foreach (CardPool cardPoolAlwaysLoad in _assetLoadingData.CardPoolsAlwaysLoad)
            {
                for (int i = 0; i < cardPoolAlwaysLoad.GetNumCards(); ++i)
                {
                    cardsToLoad.Add(cardPoolAlwaysLoad.GetCardAtIndex(i));
                }
            }

            foreach (CardPool cardPool in _assetLoadingData.CardPoolsAll)
            {
                cardsToLoad.UnionWith(CardPoolHelper.GetCardsToLoadForClass(cardPool, mainClass, subClass, saveManager));
            }

            if (cardsInDeck != null)
            {
                cardsToLoad.UnionWith(cardsInDeck);
            }
            
            if (storyCards != null)
            {
                cardsToLoad.UnionWith(storyCards);
            }

            if (relicCards != null)
            {
                cardsToLoad.UnionWith(relicCards);
            }

            if (alwaysLoadedCards != null)
            {
                cardsToLoad.UnionWith(alwaysLoadedCards);
            }

            foreach (CardState cardState in boxedCardStates)
            {
                cardsToLoad.Add(saveManager.GetAllGameData().FindCardData(cardState.GetCardDataID()));
            }

            CardData.AddCardsReferencedByCards(cardsToLoad, _assetLoadingData.BalanceData);
            
            ownersToLoad.UnionWith(cardsToLoad);
            foreach (CardData cardToLoad in cardsToLoad)
            {
                ownersToLoad.Add(GameObjectUtil.OrNull(cardToLoad)?.VfxAddressablesOwner);
            }
        
            // no need to check mainClass or subClass RequiredDLC because we already filtered out non-installed DLC cards
        }, filterFn, delegate (HashSet<IAddressableAssetOwner> ownersToUnload)
        {
            // do not need to unload any previously loaded assets
        }, null);
    }

    // loadCardVfx: By contract we also need to load Card Named VFX and their bundles.
    public void LoadAdditionalCards(List<CardData> additionalCards, bool loadSpawnedCharacters = true, bool loadCardVfx = true, DoesOwnerPassFilter filterFn = null, Action callback = null)
    {
        LoadOwners(callback, delegate (HashSet<IAddressableAssetOwner> ownersToLoad)
        {
            HashSet<CardData> cardsToLoad = new HashSet<CardData>(additionalCards);
            CardData.AddCardsReferencedByCards(cardsToLoad, _assetLoadingData.BalanceData);
            
            ownersToLoad.UnionWith(cardsToLoad);

            if (loadSpawnedCharacters)
            {
                HashSet<CharacterData> spawnedCharsToLoad = new HashSet<CharacterData>();
                foreach (CardData cardToLoad in cardsToLoad)
                {
                    cardToLoad.CollectReferencedCharacters(spawnedCharsToLoad, _assetLoadingData.BalanceData);
                }

                CharacterData.AddCharactersReferencedByCharacters(spawnedCharsToLoad);
                
                ownersToLoad.UnionWith(spawnedCharsToLoad);
            }
            
            if (loadCardVfx)
            {
                foreach (CardData cardToLoad in cardsToLoad)
                {
                    ownersToLoad.Add(GameObjectUtil.OrNull(cardToLoad)?.VfxAddressablesOwner);
                }
            }
        }, filterFn, null, null);
    }

    public void LoadAdditionalCharacters(List<CharacterData> additionalCharacters, bool loadCharacterVfx = true, DoesOwnerPassFilter filterFn = null, Action callback = null)
    {
        LoadOwners(callback, delegate (HashSet<IAddressableAssetOwner> ownersToLoad)
        {
            HashSet<CharacterData> charactersToLoad = new HashSet<CharacterData>(additionalCharacters);
            CharacterData.AddCharactersReferencedByCharacters(charactersToLoad);
            
            ownersToLoad.UnionWith(charactersToLoad);
        
            if (loadCharacterVfx)
            {
                foreach (CharacterData additionalCharacter in additionalCharacters)
                {
                    ownersToLoad.Add(GameObjectUtil.OrNull(additionalCharacter)?.VfxAddressablesOwner);
                }
            }
        }, filterFn, null, null);
    }

    public void LoadTrainAssets(TrainData trainData, List<RoomData> roomDatas, DoesOwnerPassFilter filterFn, Action callback = null)
    {
        HashSet<IAddressableAssetOwner> roomsToLoad = new HashSet<IAddressableAssetOwner>();
        roomsToLoad.Add(trainData.GetPyreRoom());
        roomsToLoad.UnionWith(roomDatas);

        HashSet<IAddressableAssetOwner> roomsLoaded = new HashSet<IAddressableAssetOwner>();
        CollectLoaded<RoomData>(roomsLoaded);

        bool unloadAllRooms = !roomsToLoad.SetEquals(roomsLoaded);
        
        LoadOwners(callback, delegate (HashSet<IAddressableAssetOwner> ownersToLoad)
        {
            ownersToLoad.Add(trainData);
            if (unloadAllRooms)
            {
                ownersToLoad.UnionWith(roomsToLoad);
            }
        }, filterFn, delegate (HashSet<IAddressableAssetOwner> ownersToUnload)
        {
            // potentially want to not unload the train data if unloading all the other rooms, but I don't think there is ever a time when we want to unload all the other rooms but not also unload the train (used to be true but I think the code has always destroyed the train)

            CollectLoaded<TrainData>(ownersToUnload);
        }, delegate (HashSet<IAddressableAssetOwner> ownersToUnload)
        {
            if (unloadAllRooms)
            {
                ownersToUnload.UnionWith(roomsLoaded);
            }
        });
    }

    // Avoids hitches loading the scenario visuals later
    public void LoadScenarioAssets(ScenarioData scenarioData, CharacterData bossCharacterData, CharacterData pyreCharacterData, BossRoomVfxData bossRoomVfxData, IReadOnlyList<CardState> boxedCardStates,
        ICollection<CharacterSubstitution> characterSubstitutions, DoesOwnerPassFilter filterFn, Action callback = null)
    {
        LoadOwners(callback, delegate (HashSet<IAddressableAssetOwner> ownersToLoad)
        {
            // Always load these Characters
            HashSet<CharacterData> charactersToLoad = new HashSet<CharacterData>();
            charactersToLoad.UnionWith(_assetLoadingData.CharactersAlwaysLoad);
            charactersToLoad.Add(pyreCharacterData);
            
            // Load Characters required by the player's Deck
            IEnumerable<IAddressableAssetOwner> cardsLoaded = CollectLoaded<CardData>();
            foreach (IAddressableAssetOwner cardLoaded in cardsLoaded)
            {
                (cardLoaded as CardData).CollectReferencedCharacters(charactersToLoad, _assetLoadingData.BalanceData);
            }

            CharacterData.CollectReferencedBoxedCardCharacters(charactersToLoad, boxedCardStates);

            // Load Characters required by the boss camp scenario
            scenarioData.CollectReferencedCharacters(charactersToLoad);
            ReplaceCharactersWithSubstitutions(charactersToLoad, characterSubstitutions);
            CharacterData.AddCharactersReferencedByCharacters(charactersToLoad);
            
            ownersToLoad.UnionWith(charactersToLoad);
        
            ownersToLoad.Add(scenarioData.GetBackgroundData());
            foreach (CharacterData characterToLoad in charactersToLoad)
            {
                ownersToLoad.Add(GameObjectUtil.OrNull(characterToLoad)?.VfxAddressablesOwner);
            }

            ownersToLoad.Add(bossRoomVfxData.FindAffinityVfxData(bossCharacterData?.GetBossTitanAffinity() ?? TitanAffinity.Entropy));
        }, filterFn, delegate (HashSet<IAddressableAssetOwner> ownersToUnload)
        {
            CollectLoaded<BackgroundData>(ownersToUnload);
            CollectLoaded<BossRoomAffinityVfxData>(ownersToUnload);
        }, null);
    }
    
    public void LoadCharacterFromCard(CardData card, bool loadCharacterVfx, Action callback = null)
    {
        LoadOwners(callback, delegate (HashSet<IAddressableAssetOwner> ownersToLoad)
        {
            // Collect Characters
            HashSet<CharacterData> charactersToLoad = new HashSet<CharacterData>();
            card.CollectReferencedCharacters(charactersToLoad, _assetLoadingData.BalanceData);
            
            ownersToLoad.UnionWith(charactersToLoad);
            
            if (loadCharacterVfx)
            {
                foreach (CharacterData characterToLoad in charactersToLoad)
                {
                    ownersToLoad.Add(GameObjectUtil.OrNull(characterToLoad)?.VfxAddressablesOwner);
                }
            }
        }, null, null, null);
    }

    // used for the train gallery
    public void LoadCharactersFromCurrentlyLoadedCards(Action callback = null)
    {
        LoadOwners(callback, delegate (HashSet<IAddressableAssetOwner> ownersToLoad)
        {
            HashSet<CharacterData> charactersToLoad = new HashSet<CharacterData>();
            
            IEnumerable<IAddressableAssetOwner> cardsLoaded = CollectLoaded<CardData>();
            foreach (IAddressableAssetOwner cardLoaded in cardsLoaded)
            {
                (cardLoaded as CardData).CollectReferencedCharacters(charactersToLoad, _assetLoadingData.BalanceData);
            }
            
            ownersToLoad.UnionWith(charactersToLoad);

            foreach (CharacterData characterToLoad in charactersToLoad)
            {
                ownersToLoad.Add(GameObjectUtil.OrNull(characterToLoad)?.VfxAddressablesOwner);
            }
            
            // no need to check RequiredDLC because we already filtered out non-installed DLC cards
        }, null, null, null);
    }
    
    public void LoadCardsForCompendium(IEnumerable<CardData> compendiumCards, DoesOwnerPassFilter filterFn, Action callback = null)
    {
        LoadOwners(callback, delegate (HashSet<IAddressableAssetOwner> ownersToLoad)
        {
            if (compendiumCards != null)
            {
                ownersToLoad.UnionWith(compendiumCards);
            }
        }, filterFn, null, null);
    }

    public void LoadCardsForRunSummary(IEnumerable<CardData> cards, Action callback = null)
    {
        LoadOwners(callback, delegate (HashSet<IAddressableAssetOwner> ownersToLoad)
        {
            if (cards != null)
            {
                ownersToLoad.UnionWith(cards);
            }
        }, null, null, null);
    }


    public void LoadCharactersForCompendium(IReadOnlyList<CharacterData> compendiumCharacters, DoesOwnerPassFilter filterFn, Action callback = null)
    {
        LoadOwners(callback, delegate (HashSet<IAddressableAssetOwner> ownersToLoad)
        {
            if (compendiumCharacters != null)
            {
                ownersToLoad.UnionWith(compendiumCharacters);
            }
        }, filterFn, null, null);
    }
    
    public void LoadCharacterDialogue(DialogueData dialogueData, Action callback = null)
    {
        LoadOwners(callback, delegate (HashSet<IAddressableAssetOwner> ownersToLoad)
        {
            ownersToLoad.Add(dialogueData);
        }, null, delegate (HashSet<IAddressableAssetOwner> ownersToUnload)
        {
            CollectLoaded<DialogueData>(ownersToUnload);
        }, null);
    }

    public void UnloadCharacterDialogue()
    {
        HashSet<IAddressableAssetOwner> ownersToUnload = new HashSet<IAddressableAssetOwner>();
        CollectLoaded<DialogueData>(ownersToUnload);

        UnloadAll(ownersToUnload);
    }

    public void LoadStoryEvent(StoryEventData storyEventData, Action callback = null)
    {
        LoadOwners(callback, delegate (HashSet<IAddressableAssetOwner> ownersToLoad)
        {
            ownersToLoad.Add(storyEventData);
        }, null, delegate (HashSet<IAddressableAssetOwner> ownersToUnload)
        {
            CollectLoaded<StoryEventData>(ownersToUnload);
        }, null);
    }

    public void UnloadStoryEvent()
    {
        HashSet<IAddressableAssetOwner> ownersToUnload = new HashSet<IAddressableAssetOwner>();
        CollectLoaded<StoryEventData>(ownersToUnload);

        UnloadAll(ownersToUnload);
    }
    

    #endregion
    
    #region Implementation

    private void LoadOwners(Action callback, Action<HashSet<IAddressableAssetOwner>> collectOwners, DoesOwnerPassFilter doesPassFilterFn, Action<HashSet<IAddressableAssetOwner>> collectPotentiallyUnload, Action<HashSet<IAddressableAssetOwner>> collectDefinitelyUnload)
    {
        HashSet<IAddressableAssetOwner> ownersToLoad = new HashSet<IAddressableAssetOwner>();

        // Collect Owners to load
        collectOwners?.Invoke(ownersToLoad);

        if (doesPassFilterFn != null)
        {
            ownersToLoad.RemoveWhere(delegate (IAddressableAssetOwner owner)
            {
                return !doesPassFilterFn(owner);
            });
        }

        if (CoreUtil.IsEditor())
        {
            // Remove destroyed UnityEngine.Object owners (may have been removed from scripts in the editor)
            ownersToLoad.RemoveWhere(delegate (IAddressableAssetOwner owner)
            {
                return owner is UnityEngine.Object ownerObject && ownerObject == null;
            });
        }
        
        // Collect potential owners to unload and remove the always loaded
        HashSet<IAddressableAssetOwner> ownersToUnload = new HashSet<IAddressableAssetOwner>();

        if (collectPotentiallyUnload != null)
        {
            collectPotentiallyUnload(ownersToUnload);
            
            // Remove owners that are being loaded anyway
            ownersToUnload.ExceptWith(ownersToLoad);
        }
        
        // Add owners to definitely unload
        if (collectDefinitelyUnload != null)
        {
            collectDefinitelyUnload(ownersToUnload);
        }
        
        if (CoreUtil.IsEditor())
        {
            // Remove destroyed UnityEngine.Object owners (may have been removed from scripts in the editor)
            ownersToUnload.RemoveWhere(delegate (IAddressableAssetOwner owner)
            {
                return owner is UnityEngine.Object ownerObject && ownerObject == null;
            });
        }
        
        // Unload any assets that aren't being loaded
        UnloadAll(ownersToUnload);
        
        // Load owners
        LoadAll(ownersToLoad, delegate(List<IAddressableAssetOwner> failedToLoad)
        {
            callback?.Invoke();
        });
    }

    private HashSet<IAddressableAssetOwner> CollectLoaded<T>() where T : IAddressableAssetOwner
    {
        HashSet<IAddressableAssetOwner> ownersLoaded = new HashSet<IAddressableAssetOwner>(_assetOwnersLoaded);
        ownersLoaded.RemoveWhere(delegate(IAddressableAssetOwner owner)
        {
            return !(owner is T);
        });

        return ownersLoaded;
    }

    private void CollectLoaded<T>(HashSet<IAddressableAssetOwner> ownersToUnload) where T : IAddressableAssetOwner
    {
        ownersToUnload.UnionWith(CollectLoaded<T>());
    }

    static void ConvertAllToOwnerList<T>(ICollection<IAddressableAssetOwner> collectionDest, ICollection<T> collectionSrc) where T : IAddressableAssetOwner
    {
        foreach (T item in collectionSrc)
        {
            if (item != null)
            {
                collectionDest.Add(item);
            }
        }
    }

    public static bool IsOwnerInBaseGameOrInstalledDlc(IAddressableAssetOwner owner, SaveManager saveManager)
    {
        CardData card = owner as CardData;
        if (card != null)
        {
            return saveManager.IsDlcInstalled(card.GetRequiredDLC());
        }

        RoomData room = owner as RoomData;
        return room == null || saveManager.IsDlcInstalled(room.GetRequiredDLC());
    }

    static void ReplaceCharactersWithSubstitutions(HashSet<CharacterData> charactersToLoad, ICollection<CharacterSubstitution> characterSubstitutions)
    {
        foreach (CharacterSubstitution characterSubstitution in characterSubstitutions)
        {
            foreach (CharacterSubstitution.Entry substitutionEntry in characterSubstitution.Entries)
            {
                if (charactersToLoad.Contains(substitutionEntry.UnitBefore))
                {
                    charactersToLoad.Remove(substitutionEntry.UnitBefore);
                    charactersToLoad.Add(substitutionEntry.UnitAfter);
                }
            }
        }
    }
    
    #endregion
    
    #region Queries

    public int GetNumLoaded<T>() where T : IAddressableAssetOwner
    {
        int count = 0;
        foreach (IAddressableAssetOwner owner in _assetOwnersLoaded)
        {
            if (owner is T)
            {
                count++;
            }
        }
        
        return count;
    }
    
    public bool IsLoaded(IAddressableAssetOwner owner)
    {
        return _assetOwnersLoaded.Contains(owner);
    }

    public bool AreAllLoaded(IEnumerable<IAddressableAssetOwner> owners)
    {
        foreach (IAddressableAssetOwner owner in owners)
        {
            if (!IsLoaded(owner))
            {
                return false;
            }
        }

        return true;
    }
    
    private bool IsAssetOwnerLoaded(IAddressableAssetOwner assetOwner)
    {
        if (assetOwner == null)
        {
            return false;
        }

        return _assetOwnersLoaded.Contains(assetOwner);
    }

    private bool IsAssetLoaded(Hash128 runtimeKey)
    {
        _assetsLoaded.TryGetValue(runtimeKey, out AssetInfo info);
        if (info == null)
        {
            return false;
        }

        return info.Loaded;
    }

    #endregion
    
    #region Load

    // Use temp owner dict here in case we found owners that
    // weren't loaded by caller during the load

    // Concerning threading, waiting for each asset to load synchronously
    // really sucks in big scenes as a lot of time is wasted

    private void LoadAll(ICollection<IAddressableAssetOwner> ownersToLoadList, Action<List<IAddressableAssetOwner>> completedCallback = null)
    {
        StartCoroutine(LoadAllCoroutine(ownersToLoadList, completedCallback));
    }

    private IEnumerator LoadAllCoroutine(ICollection<IAddressableAssetOwner> ownersToLoad, Action<List<IAddressableAssetOwner>> completedCallback)
    {
        Log.Assert(!_loading, LogGroups.AssetLoading, $"AssetLoadingManger: !{nameof(_loading)}");
        if (_loading)
        {
            CallCompletedCallback(ownersToLoad, completedCallback);
            
            yield break;
        }
        _loading = true;
        
        Log.Assert(_numLoadingTasksRunning == 0, LogGroups.AssetLoading, $"AssetLoadingManger: {nameof(_numLoadingTasksRunning)} == 0");
        _numLoadingTasksRunning = 0;
        
        _tempOwnerLoadingInfo.Clear();
        _numPoolOwnerLoadingRefsInUse = 0;
        
        if (!_hasLoadedBundlesAlwaysLoaded)
        {
            StartLoad(_assetLoadingData.BundlesAlwaysLoaded);
            _hasLoadedBundlesAlwaysLoaded = true;
        }

        foreach (IAddressableAssetOwner ownerToLoad in ownersToLoad)
        {
            StartLoad(ownerToLoad);
        }

        yield return new WaitUntil(delegate ()
        {
            return _numLoadingTasksRunning <= 0;
        });

        foreach (KeyValuePair<IAddressableAssetOwner, List<AssetReference>> pair in _tempOwnerLoadingInfo)
        {
            FinishLoad(pair.Key, pair.Value);
        }

        // Assertions
        foreach (KeyValuePair<IAddressableAssetOwner, List<AssetReference>> pair in _tempOwnerLoadingInfo)
        {
            IAddressableAssetOwner owner = pair.Key;
            List<AssetReference> assetRefList = pair.Value;
            foreach (AssetReference assetRef in assetRefList)
            {
                if (!_assetsLoaded.TryGetValue(assetRef.RuntimeKey, out AssetInfo info))
                {
                    continue;
                }
                Log.Assert(!info.Failed || (info.ownerCount == 0), LogGroups.AssetLoading, $"AssetLoadingManger: StartLoad: if the entry failed to load, we keep it around with an ownerCount of zero");
            }
        }
        
        _loading = false;
        CallCompletedCallback(ownersToLoad, completedCallback);
    }

    private void CallCompletedCallback(ICollection<IAddressableAssetOwner> ownersToLoad, Action<List<IAddressableAssetOwner>> completedCallback)
    {
        if (completedCallback != null)
        {
            List<IAddressableAssetOwner> failedToLoad = new List<IAddressableAssetOwner>(ownersToLoad.Count);
            foreach (IAddressableAssetOwner owner in ownersToLoad)
            {
                if (!IsAssetOwnerLoaded(owner))
                {
                    failedToLoad.Add(owner);
                }
            }
        
            completedCallback(failedToLoad);
        }
    }
    
    // When loading a prefab, it and its assets must be loaded for any instantiations (the prefab and its refd assets stay in memory for life of app),
    // so we consider this the asset owner.  Here, we only look at the top level prefab refs, and let the
    // caller work the references recursively through the prefab (gameobjects, components, nested assets, etc.)
    private void StartLoad(IAddressableAssetOwner assetOwner)
    {
        Log.Assert(_loading, LogGroups.AssetLoading, $"AssetLoadingManger: StartLoad {nameof(_loading)}");

        if ((assetOwner == null) || IsAssetOwnerLoaded(assetOwner))
        {
            return;
        }

        List<AssetReference> assetRefList = AddOwnerLoadingToTempDict(assetOwner);

        _tempOwnerLoadingRefs.Clear();
        assetOwner.GetAddressableAssets(_tempOwnerLoadingRefs);
        foreach (AssetReference assetRef in _tempOwnerLoadingRefs)
        {
            if (assetRef != null)
            {
                if (assetRef.RuntimeKey.isValid)
                {
                    // Keep our own copy of the owner's asset references -- the owner's list may get updated for VFXS that are
                    // adding/removing from pools
                    assetRefList.Add(assetRef);

                    bool fakeFailure = false;
                    float fakeLoadingTime = 0f;
                    StartLoad(assetRef, assetOwner, fakeFailure, fakeLoadingTime);
                }
            }
        }
    }

    // Here, we're told all recursive references (especially pool/asset ref arrays) have been discovered, so it's time
    // to collect all sub-asset-references (asset owned by another asset) collected within the owners.  This deferment
    // is necessary since we need to know what started being and what has been loaded completely.
    private void FinishLoad(IAddressableAssetOwner assetOwner, List<AssetReference> assetRefList)
    {
        Log.Assert(_loading, LogGroups.AssetLoading, $"AssetLoadingManger: FinishLoad {nameof(_loading)}");

        foreach (AssetReference assetRef in assetRefList)
        {
            FinishLoad(assetRef, assetOwner);
        }

        if (AreAllAssetsLoaded(assetRefList))
        {
            _assetOwnersLoaded.Add(assetOwner);
        }
        else
        {
            // The owner failed to load one or more its assets, therefore don't collect so that we don't keep a dangling asset around (ownerCount >= 1 and nobody cares)
            foreach (AssetReference assetRef in assetRefList)
            {
                if (IsAssetLoaded(assetRef.RuntimeKey))
                {
                    Unload(assetRef, assetOwner, false);
                }
            }

            Log.Warning(LogGroups.AssetLoading, $"Failed to load [{assetOwner.GetAssetKey()}]");
        }
    }

    // Some asset references in the owner are fake ones created for gameobjects, and they aren't really assets.  We use the
    // dictionary to cache duplicates and as a remembrance of what we've already loaded.
    private void StartLoad(AssetReference assetRef, IAddressableAssetOwner assetOwner, bool fakeFailure, float fakeLoadingTime)
    {
        if (assetRef is AssetReferenceSprite)
        {
            StartLoad(assetRef as AssetReferenceSprite, assetOwner, fakeFailure, fakeLoadingTime);
            return;
        }

        if (assetRef is AssetReferenceGameObject)
        {
            StartLoad(assetRef as AssetReferenceGameObject, assetOwner, fakeFailure, fakeLoadingTime);
            return;
        }

        if (assetRef is AssetReferenceScriptableObject)
        {
            StartLoad(assetRef as AssetReferenceScriptableObject, assetOwner, fakeFailure, fakeLoadingTime);
            return;
        }

        Log.Error(LogGroups.AssetLoading, $"Unknown AssetReference type [{assetRef.DebugName}]");
    }

    private void StartLoad<T>(AssetReferenceT<T> assetRef, IAddressableAssetOwner assetOwner, bool fakeFailure, float fakeLoadingTime) where T : UnityEngine.Object
    {
        Log.Assert(_loading, LogGroups.AssetLoading, $"AssetLoadingManger: StartLoad {nameof(_loading)}");
        Log.Assert(assetRef != null && assetRef.RuntimeKey.isValid, LogGroups.AssetLoading, $"AssetLoadingManger: StartLoad ({nameof(assetRef)} != null) && {nameof(assetRef)}.{nameof(assetRef.RuntimeKey)}.isValid");
        if (assetRef == null || !assetRef.RuntimeKey.isValid)
        {
            return;
        }

        Log.Info(LogGroups.AssetLoading, "Load asset beg " + Path.GetFileName(assetRef.DebugName) + " " + assetOwner.GetAssetKey());
        
        AssetInfo info = null; 
        _assetsLoaded.TryGetValue(assetRef.RuntimeKey, out info);
        if (info != null)
        {
            if (!info.Failed && info.ownerCount == 0)
            {
                // This could legit happen if we stop loading due to being fake loading and unrecognized bundles, but we want to draw
                // attention in case there were legit dangling entries floating around before at runtime.
                Log.Warning(LogGroups.AssetLoading, $"AssetLoadingManger: StartLoad: if the entry loaded, we expect its ownerCount to be > 0 [DDI] - [{assetRef.DebugName}] [{assetOwner.GetAssetKey()}]");
            }

            info.ownerCount++;
        }
        else
        {
            info = new AssetInfo(assetRef, _nextPrefabId++);
            _assetsLoaded[assetRef.RuntimeKey] = info;
        }
        
        if (!info.Loading && !info.Loaded)
        {
            Log.Assert(info.ownerCount == 1 || !info.Loaded && info.ownerCount >= 1, LogGroups.AssetLoading, $"AssetLoadingManger: StartLoad {nameof(info)}.ownerCount == 1 || (!{nameof(info)}.Loaded && {nameof(info)}.ownerCount >= 1)");
            Log.Assert(info.asset == null, LogGroups.AssetLoading, $"AssetLoadingManger: StartLoad {nameof(info)}.asset == null");

            info.status = AssetStatus.Loading;
            _numLoadingTasksRunning++;
            
            // In Editor mode, addressables have not been generated at all for the editor.
            if (IsEditorMode())
            {
                ;
                // Let Unity's hacky addressables editor mode find it instead
            }
            else
            {
                // The bundle has to exist in the player addressables storage
                string bundleNameOut = null;
                if (!Addressables.HasResourceLocation(assetRef.RuntimeKey, out bundleNameOut))
                {
                    if (string.IsNullOrEmpty(bundleNameOut))
                    {
                        Log.Error(LogGroups.AssetLoading, $"AssetLoadingManger: {assetRef.DebugName} must be made Addressable.  It failed to load because it wasn't in an Addressables package.");
                    }
                    else
                    {
                        Log.Warning(LogGroups.AssetLoading, $"AssetLoadingManger: {assetRef.DebugName} bundle {bundleNameOut} not found.  Is it DLC that isn't installed?");
                    }

                    OnAssetDoneLoading(info, new AsyncOpFailed<T>().Init(assetRef), fakeFailure, fakeLoadingTime);
                    return;
                }
                
                IAsyncOperation<T> asyncOp = Addressables.LoadAsset<T>(info.runtimeKey);

                // ReSharper disable RedundantCast
                if (asyncOp.Status == AsyncOperationStatus.Failed)
                // ReSharper restore RedundantCast
                {
                    OnAssetDoneLoading(info, asyncOp, fakeFailure, fakeLoadingTime);
                }
                else
                {
                    asyncOp.Completed += delegate(IAsyncOperation<T> op)
                    {
                        OnAssetDoneLoading(info, op, fakeFailure, fakeLoadingTime);
                    };

                    Log.Assert(asyncOp.Status == AsyncOperationStatus.None, LogGroups.AssetLoading, $"AssetLoadingManger: StartLoad {nameof(asyncOp)}.Status == {nameof(AsyncOperationStatus)}.{AsyncOperationStatus.None}");
                }
            }
        }
    }
    
    private void OnAssetDoneLoading<T>(AssetInfo info, IAsyncOperation<T> asyncOp, bool fakeFailure, float fakeLoadingTime) where T : UnityEngine.Object
    {
        if (fakeLoadingTime > 0f)
        {
            StartCoroutine(DelayedAssetDoneLoading(info, asyncOp, fakeFailure, fakeLoadingTime));
            return;
        }

        _numLoadingTasksRunning--;
        Log.Assert(_numLoadingTasksRunning >= 0, LogGroups.AssetLoading, $"AssetLoadingManger: OnAssetDoneLoading: {nameof(_numLoadingTasksRunning)} >= 0");
        if (_numLoadingTasksRunning < 0)
        {
            _numLoadingTasksRunning = 0;
        }

        SetAssetInfoAsset(info, asyncOp.Result);

        // ReSharper disable RedundantCast
        Log.Assert(asyncOp.Status == AsyncOperationStatus.Succeeded || asyncOp.Status == AsyncOperationStatus.Failed, LogGroups.AssetLoading, $"AssetLoadingManger: OnAssetDoneLoading: ({nameof(asyncOp)}.Status == {nameof(AsyncOperationStatus)}.{AsyncOperationStatus.Succeeded}) || ({nameof(asyncOp)}.Status == {nameof(AsyncOperationStatus)}.{AsyncOperationStatus.Failed})");
        // ReSharper restore RedundantCast

        info.status = asyncOp.Status == AsyncOperationStatus.Succeeded ? AssetStatus.Loaded : AssetStatus.Failed;
    }
     
    private void FinishLoad(AssetReference assetRef, IAddressableAssetOwner assetOwner)
    {
        AssetInfo info = _assetsLoaded[assetRef.RuntimeKey];
        if (!info.Loaded)
        {
            info.ownerCount--;
            Log.Warning(LogGroups.AssetLoading, $"Failed to load {info.assetDebugName}");
        }

        Log.Assert(info.Loaded == (info.asset != null), LogGroups.AssetLoading, $"AssetLoadingManger: FinishLoad: {nameof(info)}.{nameof(info.Loaded)} == ({nameof(info)}.{nameof(info.asset)} != null)");
        if (info.Loaded)
        {
            assetRef.SetAsset(info.asset);
        }

        Log.Info(LogGroups.AssetLoading, "Load asset end " + Path.GetFileName(assetRef.DebugName) + " " + assetOwner.GetAssetKey() + (!info.Loaded ? " Failed" : ""));
    }

    #endregion
    
    #region Unload

    private void UnloadAll(ICollection<IAddressableAssetOwner> ownersToLoad)
    {
        foreach (IAddressableAssetOwner ownerToLoad in ownersToLoad)
        {
            UnloadAll(ownerToLoad);
        }
    }
    
    private void UnloadAll(IAddressableAssetOwner assetOwner)
    {
        if (assetOwner == null || !IsAssetOwnerLoaded(assetOwner))
        {
            return;
        }

        _tempOwnerUnloadingRefs.Clear();
        assetOwner.GetAddressableAssets(_tempOwnerUnloadingRefs);
        foreach (AssetReference assetRef in _tempOwnerUnloadingRefs)
        {
            Unload(assetRef, assetOwner, false);
        }

        // Even if the owner doesn't have any assets, it may have instances
        _assetOwnersLoaded.Remove(assetOwner);
        
        Log.Info(LogGroups.AssetLoading, $"Unloaded [{assetOwner.GetAssetKey()}]");
    }
    
    private bool Unload(AssetReference assetRef, IAddressableAssetOwner assetOwner, bool simulate)
    {
        if (assetRef == null || (!assetRef.RuntimeKey.isValid || assetRef.Asset == null))
        {
            return true;
        }

        Log.Info(LogGroups.AssetLoading, "Unload asset beg " + Path.GetFileName(assetRef.DebugName) + " " + assetOwner.GetAssetKey());
        
        // null out ref
        UnityEngine.Object asset = assetRef.Asset;
        assetRef.SetAsset(null);

        AssetInfo info;
        _assetsLoaded.TryGetValue(assetRef.RuntimeKey, out info);
        if (info == null)
        {
            Log.Error(LogGroups.AssetLoading, $"No asset entry for asset being unloaded {assetRef}");
            return true;
        }
        
        Log.Assert(!info.Loading, LogGroups.AssetLoading, $"AssetLoadingManger: Unload: the caller has to make sure that it's waited for loading to be done before it tries to unload the asset");
        Log.Assert(!info.Failed, LogGroups.AssetLoading, $"AssetLoadingManger: Unload: if it failed to load, the {nameof(assetRef)}.{nameof(assetRef.Asset)} should have been null (we expect that it wasn't assigned an asset)");
        if (info.Failed || info.Loading)
        {
            return true;
        }

        Log.Assert(info.Loaded, LogGroups.AssetLoading, $"AssetLoadingManger: Unload: {nameof(info)}.{nameof(info.Loaded)}");
        Log.Assert(info.asset == asset, LogGroups.AssetLoading, $"AssetLoadingManger: Unload: this entry's asset should be the one that the {nameof(assetRef)} had");
        
        info.ownerCount--;
        Log.Assert(info.ownerCount >= 0, LogGroups.AssetLoading, $"AssetLoadingManger: Unload: {nameof(info)}.{nameof(info.ownerCount)} >= 0");
        if (info.ownerCount < 0)
        {
            info.ownerCount = 0;
        }
        
        // dereference in entry or if none left: unload actual asset
        if (info.ownerCount == 0)
        {
            if (info.instCount > 0 && !info.allowDanglingInstances)
            {
                // The instantiation could be destroyed after this point.  Then as they destroy, they'll check to see
                // if the asset can be unloaded.

                // When Store() is called, all registered callbacks are called (instanced ones on CachedInstance get invoked and
                // then the cleanup callbacks that can destroy the instances).  This is done even if the asset bundle isn't loaded and
                // the object is just going to be stored -- you need it alive.  I believe the cleanup should happen the next frame
                // after Store() is called and assets are being released.
                Log.Warning(LogGroups.AssetLoading, $"Unloading asset {assetRef.DebugName} failed.  It has {info.instCount} instances in scene.  We expect that soon this instance will be destroyed so that this asset unloads.");
                return false;
            }

            UnloadAsset(info);
        }
        
        Log.Info(LogGroups.AssetLoading, "Unload asset end " + Path.GetFileName(assetRef.DebugName) + " " + assetOwner.GetAssetKey());
        return true;
    }

    private void UnloadAsset(AssetInfo info)
    {
        Log.Assert(info.Loaded, LogGroups.AssetLoading, $"AssetLoadingManger: UnloadAsset: {nameof(info)}.{nameof(info.Loaded)}");
        Log.Assert(info.ownerCount == 0 && (info.instCount == 0 || info.allowDanglingInstances), LogGroups.AssetLoading, $"AssetLoadingManger: UnloadAsset: ({nameof(info)}.{nameof(info.ownerCount)} == 0) && ({nameof(info)}.{nameof(info.instCount)} == 0)");

        if (!IsEditorMode())
        {
            Addressables.ReleaseAsset(info.asset);
        }
        
        SetAssetInfoAsset(info, null);
        
        _assetsLoaded.Remove(info.runtimeKey);
    }

    private void SetAssetInfoAsset(AssetInfo info, UnityEngine.Object asset)
    {
        if (info.asset == asset)
        {
            return;
        }
        
        RemovePrefabAsset(info.asset as GameObject, info);
        AddPrefabAsset(asset as GameObject, info);
        info.asset = asset;
    }
    
    private bool AreAllAssetsLoaded(List<AssetReference> assetRefList)
    {
        foreach (AssetReference assetRef in assetRefList)
        {
            if (!IsAssetLoaded(assetRef.RuntimeKey))
            {
                return false;
            }
        }
        return true;
    }

    #endregion

    #region Temporary Lists

    private List<AssetReference> AddOwnerLoadingToTempDict(IAddressableAssetOwner assetOwner)
    {
        Log.Assert(!_tempOwnerLoadingInfo.ContainsKey(assetOwner), LogGroups.AssetLoading, $"AssetLoadingManger: AddOwnerLoadingToTempDict: !{nameof(_tempOwnerLoadingInfo)}.{nameof(_tempOwnerLoadingInfo.ContainsKey)}({nameof(assetOwner)})");
        
        if (_numPoolOwnerLoadingRefsInUse >= _poolOwnerLoadingRefs.Count)
        {
            _poolOwnerLoadingRefs.Add(new List<AssetReference>(4));
        }
        
        List<AssetReference> assetRefList = _poolOwnerLoadingRefs[_numPoolOwnerLoadingRefsInUse];
        _numPoolOwnerLoadingRefsInUse++;
        assetRefList.Clear();

        _tempOwnerLoadingInfo[assetOwner] = assetRefList;

        return assetRefList;
    }

    #endregion
    
    #region Prefab
    
    private void AddPrefabAsset(GameObject prefab, AssetInfo info)
    {
        if (prefab == null)
        {
            return;
        }
        
        if (_prefabAssetsLoaded.TryGetValue(prefab, out var inf))
        {
            if (info != inf)
            {
                Log.Error(LogGroups.AssetLoading, $"Entry [{inf.assetDebugName}] already exists for prefab [{prefab.name}].  It is not set to entry [{info.assetDebugName}]");
            }

            return;
        }

        _prefabAssetsLoaded[prefab] = info;
        
        // set a property on the prefab identifying it as an addressable one
        AddressableAssetPrefab addressablePrefab = prefab.GetComponent<AddressableAssetPrefab>();
        addressablePrefab.SetPrefabId(info.prefabId);
        info.prefabType = addressablePrefab.GetPrefabType();

        // Allow visual effects to stay around as long as they want, they have special pool management to destroy
        // GameObject if not used for a while
        if (info.prefabType == AddressableAssetPrefab.PrefabType.Vfx)
        {
            // PC-17150 VFX will always get destroyed with at least SpriteRenderer lacking references to material/shader (sprites are off the debris list to destroy)
            info.allowDanglingInstances = true;
        }
    }

    private void RemovePrefabAsset(GameObject prefab, AssetInfo info)
    {
        if (prefab == null)
        {
            return;
        }
        
        if (_prefabAssetsLoaded.TryGetValue(prefab, out var inf))
        {
            if (info != inf)
            {
                Log.Error(LogGroups.AssetLoading, $"Entry [{inf.assetDebugName}] for prefab [{prefab.name}] was expected to be [{info.assetDebugName}]");
                return;
            }

            _prefabAssetsLoaded.Remove(prefab);

            if (info.prefabType == AddressableAssetPrefab.PrefabType.Vfx)
            {
                // If we enable VFX to be destroyed via the above condition in RemovePrefabAsset,
                // we need to check for any such pooled instances and clean them up as it's critical they don't
                // get used again after materials and other refs are released...
                _gameVfxManager?.DestroyAddressablePool(info.prefabId);
            }
        }
        else
        {
            Log.Error(LogGroups.AssetLoading, $"An entry for prefab not found [{prefab.name}] [{info.assetDebugName}]");
        }
    }

    public GameObject Instantiate(GameObject prefab, Vector3 position, Quaternion rotation, Transform parent = null)
    {
        return InstantiateAsset(prefab, () => UnityEngine.Object.Instantiate(prefab, position, rotation, parent));
    }
    
    public GameObject Instantiate(GameObject prefab, Transform parent = null, bool instantiateInWorldSpace = false)
    {
        return InstantiateAsset(prefab, () => UnityEngine.Object.Instantiate(prefab, parent, instantiateInWorldSpace));
    }
    
    private GameObject InstantiateAsset(GameObject prefab, Func<GameObject> instantiateFn)
    {
        if (prefab == null)
        {
            return null;
        }
        
        _prefabAssetsLoaded.TryGetValue(prefab, out AssetInfo info);
        AddressableAssetPrefab addressablePrefab = prefab.GetComponent<AddressableAssetPrefab>();
        if (info == null || addressablePrefab == null || addressablePrefab.GetPrefabId() == 0)
        {
            if (info != null && addressablePrefab == null)
            {
                // Since we already have entered a DDI state if we reach this point, avoid spamming
                Log.Error(LogGroups.AssetLoading, $"Normal instantiation of an addressable asset that has no {nameof(AddressableAssetPrefab)} component [{info.assetDebugName}]");
            }
            
            if (info == null && addressablePrefab != null && Application.isPlaying)
            {
                // There are expected prefabs loaded, such as PyreHill and BasicAbilityProjectile which should be ignored.
                if (!prefab.name.Contains("fallback", StringComparison.OrdinalIgnoreCase))
                {
                    Log.Error(LogGroups.AssetLoading, $"Normal instantiation of a prefab that has an {nameof(AddressableAssetPrefab)} component but hasn't been loaded by the manager [{prefab.name}]");
                }
            }
            
            // common for non-addressable assets (e.g. not added to AddressableAssetData)
            return instantiateFn();
        }

        if (!info.Loaded)
        {
            Log.Error(LogGroups.AssetLoading, $"Failed to instantiate asset {info.assetDebugName}.  It isn't fully loaded [{info.status}].");
            return null;
        }

        info.instCount++;
        
        GameObject instance = instantiateFn();
        instance.GetComponent<AddressableAssetPrefab>().SetAssetRuntimeKey(info.runtimeKey, info.assetDebugName, info.prefabId);

        return instance;
    }

    public void NotifyDestroyInst(Hash128 assetRuntimeKey, string debugName, AddressableAssetPrefab.PrefabType prefabType)
    {
        AssetInfo info = null;
        _assetsLoaded.TryGetValue(assetRuntimeKey, out info);
        if (info != null)
        {
            info.instCount--;
            Log.Assert(info.instCount >= 0, LogGroups.AssetLoading, $"AssetLoadingManger: NotifyDestroyInst: {nameof(info)}.{nameof(info.instCount)} >= 0");
            if (info.instCount < 0)
            {
                info.instCount = 0;
            }
            
            if (info.Loaded && info.ownerCount == 0 && info.instCount == 0)
            {
                UnloadAsset(info);
                Log.Warning(LogGroups.AssetLoading, $"Prefab instance [{debugName}] was dangling");
            }
        }
        else
        {
            if (prefabType != AddressableAssetPrefab.PrefabType.Vfx)
            {
                // VFX instances can be insts of prefabs created before we set up AssetLoadingManager, so many
                // won't be found in _assetsLoaded.
                Log.Error(LogGroups.AssetLoading, $"Failed to find entry for destroyed inst [{assetRuntimeKey}] [{debugName}]");
            }
        }
    }

    #endregion
    
    #region Misc
    
    public List<CardPool> GetCardPoolsAlwaysLoad()
    {
        return _assetLoadingData?.CardPoolsAlwaysLoad;
    }
    
    // ReSharper disable UnusedParameter.Local
    // ReSharper disable UnusedParameter.Local
    private bool IsEditorMode()
    {
#if UNITY_EDITOR
        const bool enableNewAssetLoading = false;
#else
        const bool enableNewAssetLoading = false;
#endif
        return enableNewAssetLoading;
    }

    private IEnumerator DelayedAssetDoneLoading<T>(AssetInfo info, IAsyncOperation<T> asyncOp, bool fakeFailure, float fakeLoadingTime) where T : UnityEngine.Object
    {
        if (fakeLoadingTime > 0f)
        {
            yield return new WaitForSeconds(fakeLoadingTime);
        }

        OnAssetDoneLoading(info, asyncOp, fakeFailure, 0f);
    }
    
    public void NewProviderAvailable(IProvider newProvider)
    {
        DepInjector.MapProvider(newProvider, ref _gameVfxManager);
    }

    public void NewProviderFullyInstalled(IProvider provider)
    {
    }

    public void ProviderRemoved(IProvider removeProvider)
    {
        DepInjector.UnmapProvider(removeProvider, ref _gameVfxManager);
    }

    #endregion
    
    #region Report

    public void Dump()
    {
        Log.Debug(LogGroups.AssetLoading, $"AssetLoadingManager Report:");
        Log.Debug(LogGroups.AssetLoading, $"Assets: [{_assetsLoaded.Count}]");

        bool empty = true;
        foreach (KeyValuePair<Hash128, AssetInfo> pair in _assetsLoaded)
        {
            empty = false;
            Log.Debug(LogGroups.AssetLoading, $"    [{pair.Value.assetDebugName}], ownerCount [{pair.Value.ownerCount}], instCount [{pair.Value.instCount}], status [{pair.Value.status}]");
        }
        if (empty)
        {
            Log.Debug(LogGroups.AssetLoading, $"    none");
        }
        
        Log.Debug(LogGroups.AssetLoading, $"Prefab insts:");
        empty = true;
        foreach (KeyValuePair<Hash128, AssetInfo> pair in _assetsLoaded)
        {
            if (pair.Value.instCount > 0)
            {
                empty = false;
                Log.Debug(LogGroups.AssetLoading, $"    [{pair.Value.assetDebugName}], ownerCount [{pair.Value.ownerCount}], instCount [{pair.Value.instCount}], status [{pair.Value.status}]");
            }
        }
        if (empty)
        {
            Log.Debug(LogGroups.AssetLoading, $"    none");
        }
        
        Log.Debug(LogGroups.AssetLoading, $"Dangling assets:");
        empty = true;
        foreach (KeyValuePair<Hash128, AssetInfo> pair in _assetsLoaded)
        {
            if (pair.Value.Loaded && pair.Value.ownerCount < 1)
            {
                empty = false;
                Log.Debug(LogGroups.AssetLoading, $"    [{pair.Value.assetDebugName}], ownerCount [{pair.Value.ownerCount}], instCount [{pair.Value.instCount}], status [{pair.Value.status}]");
            }
        }
        if (empty)
        {
            Log.Debug(LogGroups.AssetLoading, $"    none");
        }
    }

    #endregion
    
    public string GetStatusSummary()
    {
        int cardsLoaded = 0;
        int charsLoaded = 0;
        int otherLoaded = 0;
        foreach (IAddressableAssetOwner assetOwner in _assetOwnersLoaded)
        {
            if (assetOwner is CardData)
            {
                cardsLoaded++;
            }
            else if (assetOwner is CharacterData)
            {
                charsLoaded++;
            }
            else
            {
                otherLoaded++;
            }
        }
        
        int cardsTotal = _assetLoadingData.AllGameData.GetAllCardData().Count;
        int charsTotal = _assetLoadingData.AllGameData.GetAllCharacterData().Count;
        
        return $"Assets loaded: cards {cardsLoaded}/{cardsTotal}, characters {charsLoaded}/{charsTotal}, other {otherLoaded}";
    }
    #endregion
}
