using System;
using System.IO;
using Ink.Runtime;
using LansaLix;
using LansaLix.Logging;
using UnityEngine;

/// <summary>
/// Holds the Ink story of the game and its variables, and keeps its state on disk under the
/// persistent data path between sessions.
/// </summary>
public sealed class StoryManager : MonoBehaviour, IProvider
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

	private static string StatePath => Path.Combine(Application.persistentDataPath, "story_state.json");

	public InkVariableWriter InkWriter { get; private set; }

	private void Awake()
	{
		Story story = new Story(string.IsNullOrEmpty(storyJson) ? EmptyStoryJson : storyJson);
		if (File.Exists(StatePath))
		{
			story.state.LoadJson(File.ReadAllText(StatePath));
		}
		InkWriter = new InkVariableWriter(story);
	}

	private void Start()
	{
		DepInjector.AddProvider(this);
	}

	private void OnDestroy()
	{
		DepInjector.Remove<StoryManager>(this);
	}
}
