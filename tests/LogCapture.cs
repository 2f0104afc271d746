using System;
using System.IO;

/// <summary>
/// Keeps what the game logs (to standard output) while it is held.
/// </summary>
public sealed class LogCapture : IDisposable
{
	private readonly TextWriter previous = Console.Out;
	private readonly StringWriter log = new StringWriter();

	public LogCapture()
	{
		Console.SetOut(log);
	}

	public string Text => log.ToString();

	public void Dispose()
	{
		Console.SetOut(previous);
	}
}
