/*
 * Passed to the logging calls, but Log never reads it.
 */
namespace LansaLix.Logging
{
	public enum LogOptions
	{
		None
	}
}
