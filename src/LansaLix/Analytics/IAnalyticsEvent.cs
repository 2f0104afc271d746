namespace LansaLix.Analytics
{
	public interface IAnalyticsEvent
	{
		/// <summary>
		/// The event's name as the analytics records carry it.
		/// </summary>
		string EventName { get; }

		/// <summary>
		/// The event's properties as one JSON object.
		/// </summary>
		string ToJson();
	}
}
