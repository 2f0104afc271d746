/// <summary>
/// How much of a room's capacity a team uses: count is the summed size of its units.
/// </summary>
public struct CapacityInfo
{
	public int count;
	public int max;
}
