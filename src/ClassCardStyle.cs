/// <summary>
/// Card style per class: 6 is skipped, so Banished through LazarusLeague run from 7 to 11.
/// </summary>
public enum ClassCardStyle {
	None,
	Hellhorned,
	Awoken,
	Remnant,
	Stygian,
	Umbra,
	Banished = 7,
	Pyreborne,
	LunaCoven,
	Underlegion,
	LazarusLeague
}
