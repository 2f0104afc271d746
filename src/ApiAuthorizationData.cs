/// <summary>
/// What the game's server needs to hand out an authorization token: who the player is, on which
/// platform, with which build, and the platform's session ticket when there is one.
/// </summary>
public sealed class ApiAuthorizationData
{
	public ApiAuthorizationData(string platformName, string userId, string friendlyName, string apiKey, string sessionTicket, string buildNumber)
	{
		PlatformName = platformName;
		UserId = userId;
		FriendlyName = friendlyName;
		ApiKey = apiKey;
		SessionTicket = sessionTicket;
		BuildNumber = buildNumber;
	}

	public string PlatformName { get; }

	public string UserId { get; }

	public string FriendlyName { get; }

	public string ApiKey { get; }

	public string SessionTicket { get; }

	public string BuildNumber { get; }
}
