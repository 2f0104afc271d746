/// <summary>
/// Kinds of save data, with explicit values from 0 to 2.
/// </summary>
public enum SaveDataType {
    None = 0,
    SaveData = 1,
    RunAggregateData = 2
}
