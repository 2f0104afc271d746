public sealed partial class SaveManager
{
	public enum VictoryType
	{
		None = 0,
		Victory,
		TrueFinalBoss
	}

	/// <summary>
	/// Both values are read from the save around one change; the new one is read back after
	/// setting, not computed.
	/// </summary>
	public struct GoldChangedSignalData
	{
		public int prevGold;
		public int newGold;
	}

	public struct PyreHPChangedSignalData
	{
		public int prevHP;
		public int newHP;
	}

	public struct DragonsHoardChangedSignalData
	{
		public int prevAmount;
		public int newAmount;
	}
}
