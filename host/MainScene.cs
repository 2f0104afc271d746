using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using LansaLix;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// The main scene, built in code: one object for each manager and screen that the game expects to
/// find, with the references between them set as the scene file sets them. The start and the tests
/// both build the game through here.
/// </summary>
public static class MainScene
{
	/// <summary>
	/// The scene's objects in the order the scene lists them. A manager that refers to another one
	/// through a serialized field gets the one in the scene; every other serialized component field is
	/// filled as a prefab would fill it.
	/// </summary>
	private static readonly Type[] SceneComponents =
	{
		typeof(AllGameManagers),
		typeof(AssetLoadingManager),
		typeof(SaveManager),
		typeof(PreferencesManager),
		typeof(InputManager),
		typeof(LanguageManager),
		typeof(GameStateManager),
		typeof(AchievementManager),
		typeof(StoryManager),
		typeof(ScreenManager),
		typeof(SoundManager),
		typeof(GameVFXManager),
		typeof(StatusEffectManager),
		typeof(CardStatistics),
		typeof(RelicManager),
		typeof(PlayerManager),
		typeof(ReplayManager),
		typeof(PopupNotificationManagerScreenSpace),
		typeof(TimeScaleManager),
		typeof(ScenarioManager),
		typeof(CombatManager),
		typeof(HeroManager),
		typeof(MonsterManager),
		typeof(RoomManager),
		typeof(CardManager),
		typeof(CameraControls),
		typeof(PopupNotificationManager),
		typeof(SceneVFXManager),
		typeof(AnalyticsManager),
		typeof(FileCacheManager),
		typeof(RunHistoryManager),
		typeof(RichPresenceManager),
		typeof(FloatingRewardManager),
		typeof(HandUI),
		typeof(RoomUI),
		typeof(Hud),
		typeof(MainMenuScreen),
		typeof(GameScreen),
		typeof(MapScreen),
		typeof(DeckScreen),
		typeof(BattleIntroScreen),
		typeof(ChampionUpgradeScreen),
		typeof(ElixirDraftScreen),
		typeof(CardDraftScreen),
		typeof(GameOverScreen),
		typeof(ChallengeProgressScreen),
		typeof(CompendiumScreen),
		typeof(TrainCosmeticsScreen),
		typeof(UnlockScreen),
		typeof(Dialog),
		typeof(LansaLix.CharacterDialogueScreen),
		typeof(RewardScreen),
		typeof(StoryEventScreen),
		typeof(CardDetailsScreen),
		typeof(RunSummaryScreen),
		typeof(ChallengeDetailsScreen),
		typeof(DialogueFmvScreen),
		typeof(SettingsScreen),
		typeof(MerchantScreen),
	};

	/// <summary>
	/// Components that sit on the same object as a scene component or one of its parts, as the scene
	/// puts them there.
	/// </summary>
	private static readonly Dictionary<Type, Type> Companions = new Dictionary<Type, Type>
	{
		{ typeof(SoundManager), typeof(LansaLix.Audio.CoreAudioSystem) },
		{ typeof(BattleIntroScreen), typeof(Animator) },
		{ typeof(BossTargetUI), typeof(TooltipProviderComponent) },
	};

	/// <summary>
	/// The first view of a list that a part of a scene object shows (the part's field that holds the
	/// list, and the view's type), as the scene puts it there; the list's items are shown in copies of it.
	/// </summary>
	private static readonly Dictionary<Type, (string list, Type view)> ListViews = new Dictionary<Type, (string, Type)>
	{
		{ typeof(ChallengeRewardsUI), ("itemsParent", typeof(ChallengeRewardsItemUI)) },
	};

	/// <summary>
	/// The clips of the animators the scene puts on its objects: for each trigger, its length and the
	/// animation events sent to the object's scripts when it ends.
	/// </summary>
	private static readonly Dictionary<Type, RuntimeAnimatorController.Clip[]> Animations = new Dictionary<Type, RuntimeAnimatorController.Clip[]>
	{
		{ typeof(BattleIntroScreen), new[] { new RuntimeAnimatorController.Clip("Advance", 0.5f, "HandleOpenAnimationComplete"), new RuntimeAnimatorController.Clip("Close", 0.5f, "HandleCloseAnimationComplete") } },
	};

	public static string DefaultDataDirectory()
	{
		return Environment.GetEnvironmentVariable("GAME_DATA_PATH") ?? Path.Combine(AppContext.BaseDirectory, "data");
	}

	/// <summary>
	/// Loads the data and builds the scene; the engine's first frame starts it.
	/// </summary>
	public static AllGameManagers Build(string dataDirectory)
	{
		Dictionary<string, UnityEngine.Object> assets = GameDataLoader.Load(dataDirectory);
		AppManager.PlatformServices = new LocalPlatformServices();
		DepInjector.AddProvider(AppManager.PlatformServices);
		Dictionary<Type, Component> scene = new Dictionary<Type, Component>();
		List<GameObject> objects = new List<GameObject>();
		GameObject canvas = new GameObject("Canvas");
		canvas.AddComponent<UnityEngine.UI.CanvasScaler>();
		foreach (Type type in SceneComponents)
		{
			GameObject go = new GameObject(type.Name);
			go.SetActive(false);
			if (typeof(UIScreen).IsAssignableFrom(type))
			{
				go.transform.SetParent(canvas.transform, false);
			}
			if (Companions.TryGetValue(type, out Type companion))
			{
				go.AddComponent(companion);
			}
			if (Animations.TryGetValue(type, out RuntimeAnimatorController.Clip[] clips))
			{
				go.GetComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController { clips = new List<RuntimeAnimatorController.Clip>(clips) };
			}
			scene[type] = go.AddComponent(type);
			objects.Add(go);
		}
		foreach (Component component in scene.Values)
		{
			SetReferences(component, scene, assets);
			EngineRuntime.FillSerializedFields(component);
			foreach (Component part in component.GetComponentsInChildren<Component>(true))
			{
				if (part != component && Companions.TryGetValue(part.GetType(), out Type companion))
				{
					part.gameObject.AddComponent(companion);
				}
				if (ListViews.TryGetValue(part.GetType(), out (string list, Type view) listView))
				{
					GameObject view = new GameObject(listView.view.Name);
					view.transform.SetParent(((Component)part.GetType().GetField(listView.list, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(part)).transform, false);
					EngineRuntime.FillSerializedFields(view.AddComponent(listView.view));
				}
				SetReferences(part, scene, assets);
			}
		}
		ApplySceneSettings(scene, dataDirectory);
		BuildTrain((RoomManager)scene[typeof(RoomManager)]);
		AddClanVictoryRows(scene[typeof(CompendiumScreen)], (BalanceData)assets[nameof(BalanceData)]);
		foreach (GameObject go in objects)
		{
			go.SetActive(true);
		}
		return (AllGameManagers)scene[typeof(AllGameManagers)];
	}

	/// <summary>
	/// The values the scene file gives its objects' serialized fields: data/scene.json holds, for each
	/// scene component by type name, its fields as JSON (assets by name). A name of the form
	/// "Type/child/.../ComponentType" sets a component on one of that object's children, or of the
	/// prefab a serialized field of that name holds. The story is read from data/stories.
	/// </summary>
	private static void ApplySceneSettings(Dictionary<Type, Component> scene, string dataDirectory)
	{
		string path = Path.Combine(dataDirectory, "scene.json");
		if (File.Exists(path))
		{
			foreach (JProperty settings in JObject.Parse(File.ReadAllText(path)).Properties())
			{
				string[] names = settings.Name.Split('/');
				Component component = scene.Values.First(c => c.GetType().Name == names[0]);
				if (names.Length > 1)
				{
					Transform child = component.transform;
					for (int i = 1; i < names.Length - 1; i++)
					{
						child = child.Cast<Transform>().FirstOrDefault(t => t.name == names[i]) ?? Prefab(child, names[i]);
					}
					component = child.gameObject.GetComponents<Component>().First(c => c.GetType().Name == names[names.Length - 1]);
				}
				JsonUtility.FromJsonOverwrite(settings.Value.ToString(), component);
			}
		}
		typeof(StoryManager).GetField("storyJson", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(scene[typeof(StoryManager)], GameDataLoader.ReadStory(dataDirectory));
	}

	private static Transform Prefab(Transform owner, string fieldName)
	{
		foreach (Component component in owner.gameObject.GetComponents<Component>())
		{
			if (SerializedFields(component.GetType()).FirstOrDefault(f => f.Name == fieldName)?.GetValue(component) is Component prefab)
			{
				return prefab.transform;
			}
		}
		return null;
	}

	/// <summary>
	/// Points each unset serialized field at the scene's object of its type, or at the data asset named
	/// after its type.
	/// </summary>
	private static void SetReferences(Component component, Dictionary<Type, Component> scene, Dictionary<string, UnityEngine.Object> assets)
	{
		foreach (FieldInfo field in SerializedFields(component.GetType()))
		{
			if (field.GetValue(component) as UnityEngine.Object != null)
			{
				continue;
			}
			if (scene.TryGetValue(field.FieldType, out Component sceneComponent))
			{
				field.SetValue(component, sceneComponent);
			}
			else if (typeof(ScriptableObject).IsAssignableFrom(field.FieldType) && assets.TryGetValue(field.FieldType.Name, out UnityEngine.Object asset))
			{
				field.SetValue(component, asset);
			}
		}
	}

	/// <summary>
	/// The train's rooms, bottom floor first, with the pyre's room on top.
	/// </summary>
	private static void BuildTrain(RoomManager roomManager)
	{
		List<RoomState> rooms = new List<RoomState>();
		for (int i = 0; i < TrainRoomCount; i++)
		{
			GameObject roomObject = new GameObject(i == TrainRoomCount - 1 ? "PyreRoom" : $"Room{i}");
			roomObject.transform.SetParent(roomManager.transform, false);
			RoomState room = i == TrainRoomCount - 1 ? roomObject.AddComponent<PyreRoomState>() : roomObject.AddComponent<RoomState>();
			room.Setup(i, RoomSpawnPoints, RoomSpawnPoints, RoomMonsterCapacity, 0);
			rooms.Add(room);
		}
		typeof(RoomManager).GetField("rooms", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(roomManager, rooms);
	}

	/// <summary>
	/// The fixed rows of a clan's logbook page (ClanChecklistSection): its victories with each other clan.
	/// </summary>
	private static void AddClanVictoryRows(Component compendium, BalanceData balanceData)
	{
		Transform layout = compendium.transform;
		foreach (string name in new[] { "checklistSection", "mainChecklistPage", "firstClanSection", "subclanVictoryLayout" })
		{
			layout = layout.Cast<Transform>().First(t => t.name == name);
		}
		for (int i = 1; i < balanceData.GetClassDatas().Count; i++)
		{
			GameObject row = new GameObject(nameof(SubclanVictoryItem));
			row.transform.SetParent(layout, false);
			EngineRuntime.FillSerializedFields(row.AddComponent<SubclanVictoryItem>());
		}
	}

	private const int TrainRoomCount = 4;
	private const int RoomSpawnPoints = 7;
	private const int RoomMonsterCapacity = 5;

	private static IEnumerable<FieldInfo> SerializedFields(Type type)
	{
		for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
		{
			foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (field.IsPublic || field.IsDefined(typeof(SerializeField), false))
				{
					yield return field;
				}
			}
		}
	}
}
