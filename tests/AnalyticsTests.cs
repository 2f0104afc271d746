/*
 * Analytics is checked end to end: a tracked event is kept in Analytics.Recorded, written to the
 * log and appended as one JSON line to analytics.jsonl under Application.persistentDataPath. The
 * games are driven by story dialogues and by a battle lost on purpose, and two tests replace the
 * surroundings: one swaps in a platform that turns sending off, the other points the game at a
 * local HTTP server that grants the authorization token. Records reads the file back so it can be
 * compared with the in-memory list.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using LansaLix;
using LansaLix.Analytics;
using LansaLix.Networking;
using LansaLix.Platform;
using UnityEngine;
using Xunit;

public class AnalyticsTests
{
	/// <summary>
	/// A missing file reads as no records, so a test can compare against an empty array instead of
	/// failing on the file.
	/// </summary>
	private static string[] Records()
	{
		string path = Path.Combine(Application.persistentDataPath, "analytics.jsonl");
		return File.Exists(path) ? File.ReadAllLines(path) : new string[0];
	}

	[Fact]
	public void ATrackedEventReachesTheLogTheRecordsAndTheFile()
	{
		using LogCapture log = new LogCapture();
		using TestGame game = new TestGame();
		// Only records made after this count are searched, so anything recorded earlier in the
		// game's start does not match.
		int recordedBefore = Analytics.Recorded.Count;

		OutpostSteps.FinishStoryDialogues(game);

		string record = Analytics.Recorded.Skip(recordedBefore).Single(json => json.Contains("\"event\":\"DialogueSeen\""));
		Assert.Contains("\"string1\":\"dialogue-intro\"", record);
		Assert.Contains("\"producerId\":\"local-player\"", record);
		Assert.Contains("Tracked DialogueSeen " + record, log.Text);
		Assert.Contains(record, File.ReadAllLines(Path.Combine(Application.persistentDataPath, "analytics.jsonl")));
	}

	[Fact]
	public void ABattlesStartAndTheRunLostInItAreTrackedWithTheRunsProperties()
	{
		using TestGame game = new TestGame();
		game.StartRun();
		game.EnterBattle();
		// Adjusting the tower by minus its current HP brings it to zero, e.g. 30 and -30; the
		// following wait lets the lost battle and the run's end be tracked.
		game.Managers.GetCoreManagers().GetPlayerManager().AdjustTowerHP(-game.Managers.GetSaveManager().GetTowerHP(), true);
		game.Do("wait 60");

		string[] records = Records();
		string start = Assert.Single(records, record => record.Contains("\"event\":\"BattleStart\""));
		Assert.Contains("\"producerId\":\"local-player\"", start);
		Assert.Contains("\"runType\":\"Class\",\"mainClassId\":\"class-hearthkin\"", start);
		Assert.Contains("\"string1\":\"Lost\"", Assert.Single(records, record => record.Contains("\"event\":\"BattleEnd\"")));
		string end = Assert.Single(records, record => record.Contains("\"event\":\"RunEnd\""));
		Assert.Contains("\"string1\":\"Lost\"", end);
		Assert.Contains("\"bool1\":true", end);
		// The file holds exactly the recorded records in the same order, so nothing tracked was
		// left unwritten or written twice.
		Assert.Equal(records, Analytics.Recorded);
	}

	[Fact]
	public void NothingIsSentWhenThePlatformSaysNo()
	{
		// A fresh folder for persistent data keeps the check that no analytics file exists from
		// seeing another test's file.
		string folder = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
		Environment.SetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH", folder);
		MainScene.Build(MainScene.DefaultDataDirectory());
		// The scene is built first so a platform provider exists to be removed; the replacement is
		// then set on AppManager and registered with DepInjector in its place.
		DepInjector.Remove<IPlatformServices>(AppManager.PlatformServices);
		AppManager.PlatformServices = new PlatformWithoutAnalytics();
		DepInjector.AddProvider(AppManager.PlatformServices);
		try
		{
			// 300 frames let the game boot, then ten dialogue advances with 60 frames each give
			// the game moments at which it could track an event.
			for (int i = 0; i < 300; i++)
			{
				EngineRuntime.RunFrame();
			}
			for (int i = 0; i < 10; i++)
			{
				InputManager.Inst.TriggerInput(InputManager.Controls.AdvanceDialogue);
				for (int frame = 0; frame < 60; frame++)
				{
					EngineRuntime.RunFrame();
				}
			}

			Assert.True(Analytics.IsNone());
			Assert.Empty(Analytics.Recorded);
			Assert.False(File.Exists(Path.Combine(folder, "analytics.jsonl")));
		}
		finally
		{
			// Teardown runs even when an assertion fails: the engine is reset, the test platform
			// is unregistered and the temporary folder is deleted.
			EngineRuntime.Reset();
			DepInjector.Remove<IPlatformServices>(AppManager.PlatformServices);
			Directory.Delete(folder, true);
		}
	}

	[Fact]
	public void TheBootIsTrackedOnceTheServerGrantsTheAuthorizationToken()
	{
		// Port 0 makes the system pick a free port; the listener is stopped right away so
		// HttpListener can bind that port.
		TcpListener portFinder = new TcpListener(IPAddress.Loopback, 0);
		portFinder.Start();
		int port = ((IPEndPoint)portFinder.LocalEndpoint).Port;
		portFinder.Stop();
		using HttpListener server = new HttpListener();
		server.Prefixes.Add($"http://127.0.0.1:{port}/");
		server.Start();
		// The server answers a single request: the token for /auth/token and an empty object for
		// any other path. GetContext blocks until that request arrives.
		Task granting = Task.Run(() =>
		{
			HttpListenerContext context = server.GetContext();
			byte[] answer = Encoding.UTF8.GetBytes(context.Request.Url.AbsolutePath == "/auth/token" ? "{\"token\":\"granted\"}" : "{}");
			context.Response.OutputStream.Write(answer, 0, answer.Length);
			context.Response.Close();
		});
		// The game reads this variable for its server address; it is cleared in finally so later
		// tests don't reach the closed listener.
		Environment.SetEnvironmentVariable("GAME_SERVER_URL", $"http://127.0.0.1:{port}");
		try
		{
			using TestGame game = new TestGame();
			Stopwatch clock = Stopwatch.StartNew();
			// Frames run one at a time, with a short sleep so the background request can complete,
			// until a record appears or 5 seconds pass.
			while (!Analytics.Recorded.Any() && clock.ElapsedMilliseconds < 5000)
			{
				game.Session.RunFrames(1);
				Thread.Sleep(1);
			}

			// Exactly one record exists once the token is granted, and it is the Boot event.
			Assert.Contains("\"event\":\"Boot\"", Assert.Single(Analytics.Recorded));
		}
		finally
		{
			Environment.SetEnvironmentVariable("GAME_SERVER_URL", null);
		}
	}

	/// <summary>
	/// The local platform, where the player has turned the sending of analytics off.
	/// </summary>
	private sealed class PlatformWithoutAnalytics : IPlatformServices
	{
		/// <summary>
		/// Every member except ShouldSendAnalytics is passed on to a local platform, events
		/// included through add and remove.
		/// </summary>
		private readonly LocalPlatformServices local = new LocalPlatformServices();

		public event Action PlayerIDChanged { add { local.PlayerIDChanged += value; } remove { local.PlayerIDChanged -= value; } }
		public event Action PlayerIDInitialized { add { local.PlayerIDInitialized += value; } remove { local.PlayerIDInitialized -= value; } }
		public PlatformSaveDir SaveDir => local.SaveDir;
		public IMultiplayerActivity MultiplayerActivity => local.MultiplayerActivity;
		public bool PlatformHasEverTriedToInitialize() => local.PlatformHasEverTriedToInitialize();
		public bool HasPlayerID() => local.HasPlayerID();
		public bool IsPlayerIDNeededForPlay() => local.IsPlayerIDNeededForPlay();
		public string GetPlayerUniquePlatformID() => local.GetPlayerUniquePlatformID();
		public string GetPlayerDisplayName() => local.GetPlayerDisplayName();
		public void ShowAcquirePlayerIdDialog(ScreenManager screenManager, Action onDone) => local.ShowAcquirePlayerIdDialog(screenManager, onDone);
		public bool SupportsFeature(PlatformFeature feature) => local.SupportsFeature(feature);
		public bool IsDlcInstalled(DLC dlc) => local.IsDlcInstalled(dlc);
		public string GetDlcRuntimePath(DLC dlc) => local.GetDlcRuntimePath(dlc);
		public string GetAuthorizationPlatformName() => local.GetAuthorizationPlatformName();
		public void GetAuthSessionTicket(Action<string> onSuccess, Action<string> onFailure) => local.GetAuthSessionTicket(onSuccess, onFailure);
		public bool ShouldSendAnalytics() => false;
	}
}
