using System;
using System.Collections.Generic;
using System.IO;
using Ink.Runtime;
using LansaLix;
using LansaLix.Logging;
using UnityEngine;

/// <summary>
/// Holds the Ink story of the game and its variables, and keeps its state on disk under the
/// persistent data path between sessions. The story's external functions are the ink state
/// inspector's, which reads the run once the save and relic managers are there.
/// </summary>
public sealed class StoryManager : MonoBehaviour, IProvider, IClient
{
	/// <summary>
	/// Reads and writes the story's variables.
	/// </summary>
	public sealed class InkVariableWriter
	{
		private readonly Story story;

		public InkVariableWriter(Story story)
		{
			this.story = story;
		}

		/// <summary>
		/// The default value of T for a variable the story does not have.
		/// </summary>
		public T GetVariable<T>(string variableName)
		{
			object value = story.variablesState[variableName];
			return value == null ? default : (T)Convert.ChangeType(value, typeof(T));
		}

		public void SetVariable(string variableName, object value)
		{
			story.variablesState[variableName] = value;
		}

		public void SaveCurrentStory()
		{
			try
			{
				Directory.CreateDirectory(Application.persistentDataPath);
				File.WriteAllText(StatePath, story.state.ToJson());
			}
			catch (Exception exception)
			{
				Log.Error(LogGroups.Ink, $"StoryManager: could not write {StatePath}: {exception.Message}");
			}
		}
	}

	private const string EmptyStoryJson = "{\"knots\":{},\"variables\":{}}";

	[SerializeField]
	private string storyJson;

	[SerializeField]
	private List<CardUpgradeMaskData> inkStateInspectorFilters = new List<CardUpgradeMaskData>();

	[SerializeField]
	private List<SpellMergeRewardData> spellMergeRewards = new List<SpellMergeRewardData>();

	private InkStateInspector inkStateInspector;
	private SaveManager saveManager;
	private RelicManager relicManager;

	private static string StatePath => Path.Combine(Application.persistentDataPath, "story_state.json");

	public InkVariableWriter InkWriter { get; private set; }

	public Story Story { get; private set; }

	private void Awake()
	{
		Story = new Story(string.IsNullOrEmpty(storyJson) ? EmptyStoryJson : storyJson);
		if (File.Exists(StatePath))
		{
			Story.state.LoadJson(File.ReadAllText(StatePath));
		}
		InkWriter = new InkVariableWriter(Story);
		inkStateInspector = new InkStateInspector(inkStateInspectorFilters, spellMergeRewards);
		inkStateInspector.BindInkMethods(Story);
	}

	private void Start()
	{
		DepInjector.AddProvider(this);
	}

	private void OnDestroy()
	{
		DepInjector.Remove<StoryManager>(this);
	}

	public void NewProviderAvailable(IProvider newProvider)
	{
		DepInjector.MapProvider(newProvider, ref saveManager);
		DepInjector.MapProvider(newProvider, ref relicManager);
		if (saveManager != null && relicManager != null)
		{
			inkStateInspector.Initialize(saveManager, relicManager);
		}
	}

	public void NewProviderFullyInstalled(IProvider newProvider)
	{
	}

	public void ProviderRemoved(IProvider removeProvider)
	{
		DepInjector.UnmapProvider(removeProvider, ref saveManager);
		DepInjector.UnmapProvider(removeProvider, ref relicManager);
	}
}
