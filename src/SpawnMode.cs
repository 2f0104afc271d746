/// <summary>
/// Spawn slot choices with explicit values; no member is assigned 2.
/// </summary>
public enum SpawnMode : int {
    None = -1,
    FrontSlot = 0,
    BackSlot = 1,
    SelectedSlot = 3
}
