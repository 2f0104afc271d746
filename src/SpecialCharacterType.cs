/// <summary>
/// Special character categories with explicit values, with None at 0.
/// </summary>
public enum SpecialCharacterType : int
{
    None = 0,
    HarderOuterTrainBossCharacter = 1,
    TreasureAndTraitorCharacters = 2
}
