namespace LansaLix.Audio
{
	/// <summary>
	/// Names one playing sound effect; the default value names none.
	/// </summary>
	public struct AudioHandle
	{
		public readonly int id;

		public AudioHandle(int id)
		{
			this.id = id;
		}
	}
}
