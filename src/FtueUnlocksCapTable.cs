using System.Collections.Generic;

/// <summary>
/// Keeps the first-time tutorial run from unlocking anything: each tracked value that gates a
/// clan or pyre heart is held one below the lowest amount that would unlock one.
/// </summary>
public sealed class FtueUnlocksCapTable
{
	private readonly Dictionary<MetagameSaveData.TrackedValue, int> caps = new Dictionary<MetagameSaveData.TrackedValue, int>();

	public void Initialize(BalanceData balanceData)
	{
		caps.Clear();
		foreach (ClassData classData in balanceData.GetClassDatas())
		{
			AddCriteria(classData.GetUnlockCriteria());
		}
		foreach (CharacterData pyreHeart in balanceData.GetPyreHeartCharacterDatas())
		{
			AddCriteria(pyreHeart.GetPyreHeartData()?.GetUnlockData());
		}
	}

	private void AddCriteria(UnlockCriteria criteria)
	{
		if (criteria == null)
		{
			return;
		}
		MetagameSaveData.TrackedValue trackedValue = criteria.GetUnlockCondition();
		if (!trackedValue.ShouldFtueCapProgress())
		{
			return;
		}
		int cap = System.Math.Max(0, criteria.GetParamInt() - 1);
		if (!caps.TryGetValue(trackedValue, out int existing) || cap < existing)
		{
			caps[trackedValue] = cap;
		}
	}

	public int CapValue(MetagameSaveData.TrackedValue trackedValue, int value)
	{
		if (caps.TryGetValue(trackedValue, out int cap) && value > cap)
		{
			return cap;
		}
		return value;
	}
}
