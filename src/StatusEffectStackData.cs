using System;

/// <summary>
/// A number of stacks of one status effect, by its id.
/// </summary>
[Serializable]
public sealed class StatusEffectStackData
{
	public string statusId;
	public int count;
}
