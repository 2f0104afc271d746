/// <summary>
/// Kinds of target highlight, from monster spawn area to teleport area.
/// </summary>
public enum TargetHighlightType
{
    MonsterSpawnArea,
    Character,
    Room,
    Unselected,
    ViewCharacters,
    TeleportArea
}
