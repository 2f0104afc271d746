using System;

namespace LansaLix
{
	/// <summary>
	/// The version of the build that wrote a save.
	/// </summary>
	[Serializable]
	public class BuildVersion
	{
		public const string UnknownNumber = "unknown";

		public string number;

		public BuildVersion(string number)
		{
			this.number = number;
		}

		public BuildVersion Copy()
		{
			return new BuildVersion(number);
		}

		public static BuildVersion CreateUnknownVersion()
		{
			return new BuildVersion(UnknownNumber);
		}
	}
}
