/*
 * Acts as the scene-wide registry of game managers: on Start it registers itself with DepInjector,
 * and the NewProviderAvailable and ProviderRemoved callbacks then fill or clear one field per
 * manager type as providers come and go. Eleven gameplay managers are also copied into the nested
 * CoreGameManagers struct, which GetCoreManagers and GetGameRunManagers hand out behind
 * interfaces, while the remaining managers are reached only through this object's own getters. The
 * struct reports readiness purely by null checks, so callers test
 * AreMainSceneOnlyManagersInitialized before asking for core managers. Other code finds the
 * registry through the static Instance, which is set only between Start and OnDestroy.
 */
using LansaLix;
using LansaLix.Logging;
using UnityEngine;

public sealed partial class AllGameManagers : MonoBehaviour, global::IProvider, global::IClient, ISystemManagers, IHasUnityObjectNullCheck {
    /// <summary>
    /// Assigned in the Inspector; Start copies it into coreGameManagers, because the struct keeps
    /// its own separate field and cannot read this one.
    /// </summary>
    [SerializeField]
    [AssertNotNull]
    private AllGameData allGameData;
    private AssetLoadingManager assetLoadingManager;
    private SaveManager saveManager;
    private PreferencesManager preferencesManager;
    private InputManager inputManager;
    private LanguageManager languageManager;
    private GameStateManager gameStateManager;
    private AchievementManager achievementManager;
    private StoryManager storyManager;
    private ScreenManager screenManager;
    private SoundManager soundManager;
    private GameVFXManager gameVfxManager;
    private StatusEffectManager statusEffectManager;
    private CardStatistics cardStatistics;
    private RelicManager relicManager;
    /// <summary>
    /// There is no getter for playerManager on this class; it can only be reached through
    /// coreGameManagers via GetCoreManagers or GetGameRunManagers.
    /// </summary>
    private PlayerManager playerManager;
    private ReplayManager replayManager;
    private PopupNotificationManagerScreenSpace popupNotificationManagerScreenSpace;
    private TimeScaleManager timeScaleManager;
    private ScenarioManager scenarioManager;
    private CombatManager combatManager;
    private HeroManager heroManager;
    private MonsterManager monsterManager;
    private RoomManager roomManager;
    private CardManager cardManager;
    private CameraControls gameCamera;
    private PopupNotificationManager popupNotificationManager;
    private SceneVFXManager sceneVfxManager;
    private HandUI handUI;
    /// <summary>
    /// Starts as a default struct with every field null, so IsInitialized stays false until all
    /// eleven mirrored managers have been mapped. Being a struct held in a field, it is updated in
    /// place by the assignments in the provider callbacks.
    /// </summary>
    private CoreGameManagers coreGameManagers;
    /// <summary>
    /// Null before Start has run and again after OnDestroy, so code reading it during scene load or
    /// teardown must allow for null.
    /// </summary>
    public static AllGameManagers Instance {
        get;
        private set;
    }

    public AllGameData GetAllGameData() {
        return allGameData;
    }

    public SaveManager GetSaveManager() {
        return saveManager;
    }

    public PreferencesManager GetPreferencesManager() {
        return preferencesManager;
    }

    public RelicManager GetRelicManager() {
        return relicManager;
    }

    public StatusEffectManager GetStatusEffectManager() {
        return statusEffectManager;
    }

    public AssetLoadingManager GetAssetLoadingManager() {
        return assetLoadingManager;
    }

    public InputManager GetInputManager() {
        return inputManager;
    }

    public LanguageManager GetLanguageManager() {
        return languageManager;
    }

    public GameStateManager GetGameStateManager() {
        return gameStateManager;
    }

    public AchievementManager GetAchievementManager() {
        return achievementManager;
    }

    public StoryManager GetStoryManager() {
        return storyManager;
    }

    public CardStatistics GetCardStatistics() {
        return cardStatistics;
    }

    public ScenarioManager GetScenarioManager() {
        return scenarioManager;
    }

    public CombatManager GetCombatManager() {
        return combatManager;
    }

    public HeroManager GetHeroManager() {
        return heroManager;
    }

    public MonsterManager GetMonsterManager() {
        return monsterManager;
    }

    public RoomManager GetRoomManager() {
        return roomManager;
    }

    public CardManager GetCardManager() {
        return cardManager;
    }

    public HandUI GetHandUI() {
        return handUI;
    }

    /// <summary>
    /// True only once all eleven mirrored managers are non-null; this is the check to make before
    /// calling GetCoreManagers.
    /// </summary>
    public bool AreMainSceneOnlyManagersInitialized() {
        return coreGameManagers.IsInitialized();
    }

    public ICoreGameManagers GetCoreManagers() {
        Log.Assert(coreGameManagers.IsInitialized(), LogGroups.Engine, "[AllGameManagers] Call to GetCoreManagers() before initialization has completed. Is the Main.scene loaded?");
        // The cast boxes a copy of the struct, so the returned object holds the manager references
        // as they were at this call; managers mapped or removed afterwards are not visible through
        // it, which is a reason to fetch it again rather than keep it.
        return (ICoreGameManagers)coreGameManagers;
    }

    /// <summary>
    /// Requires only the five run-level managers (save, relic, player, card statistics, status
    /// effect), so this check can pass while combat, hero, monster, room, card or hand UI managers
    /// are still missing. The return converts the struct to the interface the same way, handing out
    /// a copy.
    /// </summary>
    public IGameRunManagers GetGameRunManagers() {
        Log.Assert(coreGameManagers.IsGameRunManagersInitialized(), LogGroups.Engine, "[AllGameManagers] Call to GetGameRunManagers() before initialization has completed. Is the Main.scene loaded?");
        return coreGameManagers;
    }

    /// <summary>
    /// This class implements ISystemManagers itself, so the getters on this class serve as that
    /// interface.
    /// </summary>
    public ISystemManagers GetSystemManagers() {
        return this;
    }

    public ScreenManager GetScreenManager() {
        return screenManager;
    }

    public SoundManager GetSoundManager() {
        return soundManager;
    }

    public GameVFXManager GetGameVfxManager() {
        return gameVfxManager;
    }

    public ReplayManager GetReplayManager() {
        return replayManager;
    }

    public PopupNotificationManagerScreenSpace GetPopupNotificationManagerScreenSpace() {
        return popupNotificationManagerScreenSpace;
    }

    public TimeScaleManager GetTimeScaleManager() {
        return timeScaleManager;
    }

    public SceneVFXManager GetSceneVfxManager() {
        return sceneVfxManager;
    }

    public PopupNotificationManager GetPopupNotificationManager() {
        return popupNotificationManager;
    }

    public CameraControls GetGameCamera() {
        return gameCamera;
    }

    private void Start() {
        Log.Info(LogGroups.Engine, "AllGameManagers.Start()", LogOptions.None);
        // Instance and the struct's allGameData are both set before this object is added as a
        // provider.
        Instance = this;
        coreGameManagers.allGameData = allGameData;
        DepInjector.AddProvider(this);
    }

    private void OnDestroy() {
        Log.Info(LogGroups.Engine, "AllGameManagers.OnDestroy()", LogOptions.None);
        // Deregisters first, then clears Instance so later lookups see no registry.
        DepInjector.Remove<AllGameManagers>(this);
        Instance = null;
    }

    /// <summary>
    /// Runs for each provider that becomes available. For each of the eleven gameplay managers, a
    /// successful MapProvider call (it returns true) copies the field's current value into
    /// coreGameManagers, and that is what eventually makes the readiness checks pass. Example: once
    /// save, relic, player, card statistics and status effect managers have arrived,
    /// GetGameRunManagers passes its check, while GetCoreManagers still waits on combat, hero,
    /// monster, room, card and hand UI.
    /// </summary>
    public void NewProviderAvailable(IProvider newProvider) {
        if (DepInjector.MapProvider(newProvider, ref saveManager)) {
            coreGameManagers.saveManager = saveManager;
        }

        if (DepInjector.MapProvider(newProvider, ref relicManager)) {
            coreGameManagers.relicManager = relicManager;
        }

        if (DepInjector.MapProvider(newProvider, ref playerManager)) {
            coreGameManagers.playerManager = playerManager;
        }

        if (DepInjector.MapProvider(newProvider, ref cardStatistics)) {
            coreGameManagers.cardStatistics = cardStatistics;
        }

        if (DepInjector.MapProvider(newProvider, ref statusEffectManager)) {
            coreGameManagers.statusEffectManager = statusEffectManager;
        }

        if (DepInjector.MapProvider(newProvider, ref combatManager)) {
            coreGameManagers.combatManager = combatManager;
        }

        if (DepInjector.MapProvider(newProvider, ref heroManager)) {
            coreGameManagers.heroManager = heroManager;
        }

        if (DepInjector.MapProvider(newProvider, ref monsterManager)) {
            coreGameManagers.monsterManager = monsterManager;
        }

        if (DepInjector.MapProvider(newProvider, ref roomManager)) {
            coreGameManagers.roomManager = roomManager;
        }

        if (DepInjector.MapProvider(newProvider, ref cardManager)) {
            coreGameManagers.cardManager = cardManager;
        }

        if (DepInjector.MapProvider(newProvider, ref handUI)) {
            coreGameManagers.handUI = handUI;
        }

        // These managers are kept only in this class's fields; the struct has no slot for them.
        DepInjector.MapProvider(newProvider, ref preferencesManager);
        DepInjector.MapProvider(newProvider, ref assetLoadingManager);
        DepInjector.MapProvider(newProvider, ref screenManager);
        DepInjector.MapProvider(newProvider, ref soundManager);
        DepInjector.MapProvider(newProvider, ref inputManager);
        DepInjector.MapProvider(newProvider, ref languageManager);
        DepInjector.MapProvider(newProvider, ref gameVfxManager);
        DepInjector.MapProvider(newProvider, ref replayManager);
        DepInjector.MapProvider(newProvider, ref storyManager);
        DepInjector.MapProvider(newProvider, ref gameStateManager);
        DepInjector.MapProvider(newProvider, ref achievementManager);
        DepInjector.MapProvider(newProvider, ref scenarioManager);
        DepInjector.MapProvider(newProvider, ref gameCamera);
        DepInjector.MapProvider(newProvider, ref popupNotificationManager);
        DepInjector.MapProvider(newProvider, ref popupNotificationManagerScreenSpace);
        DepInjector.MapProvider(newProvider, ref timeScaleManager);
        DepInjector.MapProvider(newProvider, ref sceneVfxManager);
    }

    /// <summary>
    /// No work is needed here; all mapping happens in NewProviderAvailable.
    /// </summary>
    public void NewProviderFullyInstalled(IProvider newProvider) { }

    /// <summary>
    /// Mirrors NewProviderAvailable: when an unmap succeeds for a gameplay manager, the struct's
    /// copy is set to null, which turns IsInitialized false again and, for the first five,
    /// IsGameRunManagersInitialized as well.
    /// </summary>
    public void ProviderRemoved(IProvider removeProvider) {
        if (DepInjector.UnmapProvider(removeProvider, ref saveManager)) {
            coreGameManagers.saveManager = null;
        }

        if (DepInjector.UnmapProvider(removeProvider, ref relicManager)) {
            coreGameManagers.relicManager = null;
        }

        if (DepInjector.UnmapProvider(removeProvider, ref playerManager)) {
            coreGameManagers.playerManager = null;
        }

        if (DepInjector.UnmapProvider(removeProvider, ref cardStatistics)) {
            coreGameManagers.cardStatistics = null;
        }

        if (DepInjector.UnmapProvider(removeProvider, ref statusEffectManager)) {
            coreGameManagers.statusEffectManager = null;
        }

        if (DepInjector.UnmapProvider(removeProvider, ref combatManager)) {
            coreGameManagers.combatManager = null;
        }

        if (DepInjector.UnmapProvider(removeProvider, ref heroManager)) {
            coreGameManagers.heroManager = null;
        }

        if (DepInjector.UnmapProvider(removeProvider, ref monsterManager)) {
            coreGameManagers.monsterManager = null;
        }

        if (DepInjector.UnmapProvider(removeProvider, ref roomManager)) {
            coreGameManagers.roomManager = null;
        }

        if (DepInjector.UnmapProvider(removeProvider, ref cardManager)) {
            coreGameManagers.cardManager = null;
        }

        if (DepInjector.UnmapProvider(removeProvider, ref handUI)) {
            coreGameManagers.handUI = null;
        }

        DepInjector.UnmapProvider(removeProvider, ref preferencesManager);
        DepInjector.UnmapProvider(removeProvider, ref assetLoadingManager);
        DepInjector.UnmapProvider(removeProvider, ref screenManager);
        DepInjector.UnmapProvider(removeProvider, ref soundManager);
        DepInjector.UnmapProvider(removeProvider, ref inputManager);
        DepInjector.UnmapProvider(removeProvider, ref languageManager);
        DepInjector.UnmapProvider(removeProvider, ref gameVfxManager);
        DepInjector.UnmapProvider(removeProvider, ref replayManager);
        DepInjector.UnmapProvider(removeProvider, ref storyManager);
        DepInjector.UnmapProvider(removeProvider, ref gameStateManager);
        DepInjector.UnmapProvider(removeProvider, ref achievementManager);
        DepInjector.UnmapProvider(removeProvider, ref scenarioManager);
        DepInjector.UnmapProvider(removeProvider, ref gameCamera);
        DepInjector.UnmapProvider(removeProvider, ref popupNotificationManager);
        DepInjector.UnmapProvider(removeProvider, ref popupNotificationManagerScreenSpace);
        DepInjector.UnmapProvider(removeProvider, ref timeScaleManager);
        DepInjector.UnmapProvider(removeProvider, ref sceneVfxManager);
    }

    /// <summary>
    /// Gameplay-facing view of the managers, exposed as ICoreGameManagers and IGameRunManagers.
    /// allGameData is left out of both readiness checks, and every getter except GetAllGameData
    /// asserts that its field is non-null, with a message naming the missing field.
    /// </summary>
    private struct CoreGameManagers : ICoreGameManagers, IHasUnityObjectNullCheck, IGameRunManagers {
        public AllGameData allGameData;
        public SaveManager saveManager;
        public RelicManager relicManager;
        public PlayerManager playerManager;
        public CardStatistics cardStatistics;
        public StatusEffectManager statusEffectManager;
        public CombatManager combatManager;
        public HeroManager heroManager;
        public MonsterManager monsterManager;
        public RoomManager roomManager;
        public CardManager cardManager;
        public HandUI handUI;

        public bool IsInitialized() {
            // All eleven manager fields must be set; a single null is enough to return false.
            if (saveManager == null || relicManager == null || playerManager == null || cardStatistics == null || statusEffectManager == null || combatManager == null || heroManager == null || monsterManager == null || roomManager == null || cardManager == null || handUI == null)
                return false;

            return true;
        }

        public bool IsGameRunManagersInitialized() {
            // Subset check over the five managers needed for a game run; the other six are not
            // required here.
            if (saveManager == null || relicManager == null || playerManager == null || cardStatistics == null || statusEffectManager == null)
                return false;

            return true;
        }

        public AllGameData GetAllGameData() {
            return allGameData;
        }

        public SaveManager GetSaveManager() {
            Log.Assert(saveManager != null, LogGroups.Engine, "[AllGameManagers] invalid saveManager param");
            return saveManager;
        }

        public RelicManager GetRelicManager() {
            Log.Assert(relicManager != null, LogGroups.Engine, "[AllGameManagers] invalid relicManager param");
            return relicManager;
        }

        public PlayerManager GetPlayerManager() {
            Log.Assert(playerManager != null, LogGroups.Engine, "[AllGameManagers] invalid playerManager param");
            return playerManager;
        }

        public CardStatistics GetCardStatistics() {
            Log.Assert(cardStatistics != null, LogGroups.Engine, "[AllGameManagers] invalid cardStatistics param");
            return cardStatistics;
        }

        public StatusEffectManager GetStatusEffectManager() {
            Log.Assert(statusEffectManager != null, LogGroups.Engine, "[AllGameManagers] invalid statusEffectManager param");
            return statusEffectManager;
        }

        public CombatManager GetCombatManager() {
            Log.Assert(combatManager != null, LogGroups.Engine, "[AllGameManagers] invalid combatManager param");
            return combatManager;
        }

        public HeroManager GetHeroManager() {
            Log.Assert(heroManager != null, LogGroups.Engine, "[AllGameManagers] invalid heroManager param");
            return heroManager;
        }

        public MonsterManager GetMonsterManager() {
            Log.Assert(monsterManager != null, LogGroups.Engine, "[AllGameManagers] invalid monsterManager param");
            return monsterManager;
        }

        public RoomManager GetRoomManager() {
            Log.Assert(roomManager != null, LogGroups.Engine, "[AllGameManagers] invalid roomManager param");
            return roomManager;
        }

        public CardManager GetCardManager() {
            Log.Assert(cardManager != null, LogGroups.Engine, "[AllGameManagers] invalid cardManager param");
            return cardManager;
        }

        public HandUI GetHandUI() {
            Log.Assert(handUI != null, LogGroups.Engine, "[AllGameManagers] invalid handUI param");
            return handUI;
        }
    }
}
