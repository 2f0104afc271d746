/// <summary>
/// Kinds of reward, with Gold first at 0 through TfbUnlock at 9.
/// </summary>
public enum RewardType {
	Gold,
	Health,
	Card,
	Relic,
	Generic,
	Enhancer,
	EnemyRelic,
	Mutator,
	DragonsHoard,
    TfbUnlock,
}
