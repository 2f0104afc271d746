/// <summary>
/// Game rules that relics switch on when acquired (see RuleModifyingRelicAcquiredRelicEffectParams).
/// </summary>
public class RelicModifiedRules
{
	private bool towerHealingDisabled;

	public bool GetTowerHealingDisabled()
	{
		return towerHealingDisabled;
	}

	public void SetTowerHealingDisabled(bool disabled)
	{
		towerHealingDisabled = disabled;
	}
}
