/// <summary>
/// Predicate set for compendium lists; true means the item is kept visible.
/// </summary>
public abstract class Filter
{
    /// <summary>
    /// Undiscovered cards only have limited information and
    /// this filter cannot be applied to them.
    /// </summary>
    public abstract bool AppliesToUndiscoveredCards { get; }

    public abstract bool FilterCardState(CardState card, SaveManager saveManager);

    public abstract bool FilterCharacterData(CharacterData character, bool isDiscovered, SaveManager saveManager);
}
