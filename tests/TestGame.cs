using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A game started as the program starts it, with its saves and settings in a folder of its own that
/// goes when the test ends. What the game prints is kept in Output.
/// </summary>
public sealed class TestGame : IDisposable
{
	private readonly string persistentDataPath;
	private readonly StringWriter output = new StringWriter();

	public GameSession Session { get; }

	public string Output => output.ToString();

	public AllGameManagers Managers => Session.Managers;

	public TestGame(string persistentDataPath = null)
	{
		this.persistentDataPath = persistentDataPath ?? Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
		Environment.SetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH", this.persistentDataPath);
		Session = GameSession.Start(MainScene.DefaultDataDirectory(), output);
	}

	public bool IsOpen(ScreenName screenName)
	{
		return Session.OpenScreens().Any(screen => screen.GetScreenName() == screenName);
	}

	public void Do(params string[] actions)
	{
		foreach (string action in actions)
		{
			Session.Do(action);
		}
	}

	public void Dispose()
	{
		Session.End();
		if (Directory.Exists(persistentDataPath))
		{
			Directory.Delete(persistentDataPath, true);
		}
	}
}
