/*
 * Sound-effect priorities; Normal is the only one and PlaySfx's default.
 */
namespace LansaLix.Audio
{
	public enum AudioSfxPriority
	{
		Normal
	}
}
