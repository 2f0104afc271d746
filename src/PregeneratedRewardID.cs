/// <summary>
/// Names a reward slot by where it is offered (merchant or node, distance, branch, slot), so the
/// same slot draws the same rewards each time it is generated.
/// </summary>
public readonly struct PregeneratedRewardID
{
	public readonly string sourceId;
	public readonly int distance;
	public readonly int branch;
	public readonly int index;

	public PregeneratedRewardID(GameData source, int distance, int branch, int index)
	{
		sourceId = source != null ? source.GetID() : string.Empty;
		this.distance = distance;
		this.branch = branch;
		this.index = index;
	}

	public override string ToString()
	{
		return $"{sourceId}_{distance}_{branch}_{index}";
	}
}
