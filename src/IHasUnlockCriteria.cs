/// <summary>
/// Pairs a string ID with the UnlockCriteria that belongs to it.
/// </summary>
public interface IHasUnlockCriteria
{
	string GetID();

	UnlockCriteria GetUnlockCriteria();
}
