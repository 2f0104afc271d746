/// <summary>
/// Activity details for a multiplayer session; both player counts start at -1 until assigned.
/// </summary>
public class MultiplayerActivityData
{
	public string ConnectionString { get; set; }

	public string PlayerId { get; set; }

	public int CurrentPlayers { get; set; } = -1;

	public int MaxPlayers { get; set; } = -1;

}
