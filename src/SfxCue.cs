/// <summary>
/// Sound cues that code names; each plays under its own name.
/// </summary>
public enum SfxCue
{
	FTUE_DialogOpen,
	UI_Click_MainMenuOpen
}
