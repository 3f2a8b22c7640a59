/*
 * Log levels from analytics up to error, numbered 0 to 3.
 */
namespace Circuit2.Utilities
{
	public enum LogLevel
	{
		Analytics = 0,
		Info = 1,
		QuietError = 2,
		Error = 3,
	}
}
