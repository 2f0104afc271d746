/*
 * Six platform features, valued zero to five in declared order.
 */
namespace LansaLix
{
	public enum PlatformFeature
	{
		UserLogin,
		AllowUserSwitching,
		BackupFiles,
		AuthTickets,
		DiscordRedirect,
		MuteMusicOnTransitions
	}
}
