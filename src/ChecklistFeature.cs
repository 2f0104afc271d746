/// <summary>
/// Checklist feature kinds, with None as the zero default and six features after it.
/// </summary>
public enum ChecklistFeature
{
	None,
	CovenantRank,
	ClassUnlock,
	ClassLevel,
	ClanComboVictory,
	CardsMastered,
	BestWinStreak
}
