using System.IO;
using System.Linq;
using LansaLix.Analytics;
using UnityEngine;
using Xunit;

public class AnalyticsTests
{
	[Fact]
	public void ATrackedEventReachesTheLogTheRecordsAndTheFile()
	{
		using LogCapture log = new LogCapture();
		using TestGame game = new TestGame();
		int recordedBefore = Analytics.Recorded.Count;

		OutpostSteps.FinishStoryDialogues(game);

		string record = Analytics.Recorded.Skip(recordedBefore).Single(json => json.Contains("\"event\":\"DialogueSeen\""));
		Assert.Contains("\"string1\":\"dialogue-intro\"", record);
		Assert.Contains("\"producerId\":\"local-player\"", record);
		Assert.Contains("Tracked DialogueSeen " + record, log.Text);
		Assert.Contains(record, File.ReadAllLines(Path.Combine(Application.persistentDataPath, "analytics.jsonl")));
	}
}
