namespace LansaLix.Networking
{
	/// <summary>
	/// Why a call to a server failed: the HTTP status when the server answered (0 when it could not be reached)
	/// and a message.
	/// </summary>
	public readonly struct NetworkErrorInformation
	{
		public readonly int statusCode;
		public readonly string message;

		public NetworkErrorInformation(int statusCode, string message)
		{
			this.statusCode = statusCode;
			this.message = message;
		}

		public override string ToString()
		{
			return statusCode == 0 ? message : "HTTP " + statusCode + ": " + message;
		}
	}
}
