/*
 * The level written at the start of each log line.
 */
namespace LansaLix.Logging
{
	public enum LogType
	{
		Debug,
		Info,
		Warning,
		Error,
		Assert,
		Exception
	}
}
