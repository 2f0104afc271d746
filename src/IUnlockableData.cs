/// <summary>
/// Data that unlocks at a level of a linked class, which it reports both as an object and as an ID.
/// </summary>
public interface IUnlockableData {
    ClassData GetLinkedClass();
    string GetLinkedClassID();
    int GetUnlockLevel();
}
