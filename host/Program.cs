using System;

/// <summary>
/// The program's start: builds the main scene, runs the engine's frames, and takes the player's
/// actions from standard input, one a line (see GameSession.Do). It ends when the game quits or the
/// input ends.
/// </summary>
public static class Program
{
	public static int Main(string[] args)
	{
		GameSession session = GameSession.Start(MainScene.DefaultDataDirectory(), Console.Out);
		string line;
		while (!session.QuitRequested && (line = Console.In.ReadLine()) != null)
		{
			session.Do(line);
		}
		session.End();
		return 0;
	}
}
