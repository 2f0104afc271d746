/// <summary>
/// Undo modes: none, undo, or continue the run.
/// </summary>
public enum UndoMode
{
    None,
    Undo,
    ContinueRun
}
