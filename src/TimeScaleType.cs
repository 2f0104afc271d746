/// <summary>
/// Kinds of time scale setting: continuing an undo, replay, cheat and kill cam.
/// </summary>
public enum TimeScaleType
{
    ContinueUndo,
    Replay,
    Cheat,
    KillCam
}
