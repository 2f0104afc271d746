using System;
using System.Collections.Generic;
using System.IO;
using I2.Loc;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// Loads the shipped game content from data/assets/: every *.json file there holds an array of assets, each
/// an object with its "type" (the asset class), its "name", and the values of its serialized fields.
/// A field that refers to another asset gives that asset's name or id. All assets are created first,
/// then filled, so the references between them resolve in any order. The language sources in
/// data/localization/ are loaded too.
/// </summary>
public static class GameDataLoader
{
	public static Dictionary<string, UnityEngine.Object> Load(string dataDirectory)
	{
		Dictionary<string, UnityEngine.Object> assets = new Dictionary<string, UnityEngine.Object>();
		List<(ScriptableObject asset, JObject fields)> pending = new List<(ScriptableObject, JObject)>();
		foreach (string path in Directory.GetFiles(Path.Combine(dataDirectory, "assets"), "*.json", SearchOption.AllDirectories))
		{
			foreach (JObject entry in JArray.Parse(File.ReadAllText(path)))
			{
				string typeName = (string)entry["type"];
				Type type = typeof(AllGameData).Assembly.GetType(typeName) ?? throw new InvalidDataException($"{path}: no asset type {typeName}");
				ScriptableObject asset = ScriptableObject.CreateInstance(type);
				asset.name = (string)entry["name"];
				entry.Remove("type");
				entry.Remove("name");
				assets[asset.name] = asset;
				pending.Add((asset, entry));
			}
		}
		EngineRuntime.ResolveAsset = (type, key) => Find(assets, type, key) ?? Portrait(assets, type, key);
		foreach ((ScriptableObject asset, JObject fields) in pending)
		{
			JsonUtility.FromJsonOverwrite(fields.ToString(), asset);
			if (asset is GameData gameData && !string.IsNullOrEmpty(gameData.GetID()))
			{
				assets[gameData.GetID()] = asset;
			}
		}
		string localization = Path.Combine(dataDirectory, "localization");
		if (Directory.Exists(localization))
		{
			foreach (string path in Directory.GetFiles(localization, "*.json"))
			{
				LocalizationManager.LoadSource(path);
			}
		}
		return assets;
	}

	/// <summary>
	/// The game's story (data/stories/main.json, in the ink stand-in's format) for StoryManager's
	/// storyJson; null when there is none.
	/// </summary>
	public static string ReadStory(string dataDirectory)
	{
		string path = Path.Combine(dataDirectory, "stories", "main.json");
		return File.Exists(path) ? File.ReadAllText(path) : null;
	}

	/// <summary>
	/// A dialogue character's portrait has no art here: it stands as a blank prefab that the asset loading
	/// manager can take (it carries AddressableAssetPrefab). The dialogue screen's places for the speakers are
	/// named after their side.
	/// </summary>
	private static UnityEngine.Object Portrait(Dictionary<string, UnityEngine.Object> assets, Type type, string key)
	{
		if (type == typeof(CharacterDialogueCharacter) && Enum.TryParse(key, out LansaLix.DialogueSide side))
		{
			CharacterDialogueCharacter spot = EngineRuntime.Create<CharacterDialogueCharacter>(key);
			JsonUtility.FromJsonOverwrite($"{{\"dialogueSide\": {(int)side}}}", spot);
			return spot;
		}
		if (type != typeof(GameObject) || string.IsNullOrEmpty(key))
		{
			return null;
		}
		foreach (UnityEngine.Object asset in assets.Values)
		{
			if (asset is DialogueCharacterData character && character.GetVisualPrefabRef()?.RuntimeKey.ToString() == key)
			{
				return ((Component)EngineRuntime.LoadAsset(typeof(AddressableAssetPrefab), key)).gameObject;
			}
		}
		return null;
	}

	private static UnityEngine.Object Find(Dictionary<string, UnityEngine.Object> assets, Type type, string key)
	{
		if (key != null && assets.TryGetValue(key, out UnityEngine.Object asset) && type.IsInstanceOfType(asset))
		{
			return asset;
		}
		return null;
	}
}
