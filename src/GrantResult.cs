/// <summary>
/// What a grant gave: the data's ID and asset name and what kind of reward it was. An empty result
/// (no ID) means the player took nothing.
/// </summary>
public sealed class GrantResult
{
	public readonly string id;
	public readonly string assetName;
	public readonly string rewardType;

	public GrantResult()
	{
	}

	public GrantResult(string id, string assetName, string rewardType)
	{
		this.id = id;
		this.assetName = assetName;
		this.rewardType = rewardType;
	}
}
