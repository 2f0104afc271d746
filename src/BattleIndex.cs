/// <summary>
/// Which battle of a multi-battle stop is being fought; single battles are None.
/// </summary>
public enum BattleIndex
{
	None = 0,
	Double_City_Triple
}
