/// <summary>
/// The lines a unit may say during battle.
/// </summary>
public sealed class CharacterChatterData : GameData
{
}
