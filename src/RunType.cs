/// <summary>
/// Kinds of run. None is -1, so Daily is 0 and MalickaChallenge is 5.
/// </summary>
public enum RunType { 
    None = -1, //Never started
    Daily,
    Class,
    Share,
    Custom,
    EditorSaveGame,
    MalickaChallenge
}
