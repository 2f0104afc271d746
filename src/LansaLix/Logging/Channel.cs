namespace LansaLix.Logging
{
	/// <summary>
	/// A log group as an element of a channel list: a log line sent to several channels names each of them.
	/// </summary>
	public readonly struct Channel
	{
		public readonly LogGroups group;

		public Channel(LogGroups group)
		{
			this.group = group;
		}

		public static implicit operator Channel(LogGroups group)
		{
			return new Channel(group);
		}
	}
}
