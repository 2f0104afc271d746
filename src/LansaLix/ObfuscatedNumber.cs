using System.Threading;

namespace LansaLix
{
	/// <summary>
	/// An integer kept in memory mixed with a key of its own, so that a memory scanner looking for a displayed
	/// value (health, damage) does not find it. Value reads and writes the plain number.
	/// </summary>
	public sealed class ObfuscatedNumber
	{
		private static int nextKey = 0x5A3C96E1;

		private readonly int key;
		private int stored;

		public ObfuscatedNumber(int value)
		{
			key = Interlocked.Add(ref nextKey, 0x2545F491) | 1;
			Value = value;
		}

		public int Value
		{
			get { return stored ^ key; }
			set { stored = value ^ key; }
		}

		public override string ToString()
		{
			return Value.ToString();
		}
	}
}
