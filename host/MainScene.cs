using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using LansaLix;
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
		typeof(GameOverScreen),
		typeof(ChallengeProgressScreen),
		typeof(CompendiumScreen),
		typeof(UnlockScreen),
		typeof(Dialog),
		typeof(LansaLix.CharacterDialogueScreen),
	};

	/// <summary>
	/// Components that sit on the same object as a scene component, as the scene puts them there.
	/// </summary>
	private static readonly Dictionary<Type, Type> Companions = new Dictionary<Type, Type>
	{
		{ typeof(SoundManager), typeof(LansaLix.Audio.CoreAudioSystem) },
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
		foreach (Type type in SceneComponents)
		{
			GameObject go = new GameObject(type.Name);
			go.SetActive(false);
			if (Companions.TryGetValue(type, out Type companion))
			{
				go.AddComponent(companion);
			}
			scene[type] = go.AddComponent(type);
			objects.Add(go);
		}
		foreach (Component component in scene.Values)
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
			EngineRuntime.FillSerializedFields(component);
		}
		BuildTrain((RoomManager)scene[typeof(RoomManager)]);
		foreach (GameObject go in objects)
		{
			go.SetActive(true);
		}
		return (AllGameManagers)scene[typeof(AllGameManagers)];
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
