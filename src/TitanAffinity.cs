/// <summary>
/// Titan affinity choices: None is 0, followed by three affinities.
/// </summary>
public enum TitanAffinity {
    None,
    Entropy,
    Savagery,
    Dominion
}
