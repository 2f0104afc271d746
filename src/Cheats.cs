/// <summary>
/// Developer cheats switched on for the session; none is saved.
/// </summary>
public sealed class Cheats
{
	public bool UnlimitedEmber { get; set; }
	public bool MonsterGodMode { get; set; }
	public bool HeroGodMode { get; set; }
	public bool PyreGodMode { get; set; }
	public bool ForceTFBUnlocked { get; set; }
}
