using LansaLix;

/// <summary>
/// Run state that a DLC keeps in the run save.
/// </summary>
public interface IDlcSaveData
{
	DLC GetDlc();
}
