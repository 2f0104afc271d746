/*
 * Holds one checklist change: its feature, clan ids, old and new values and DLC, which checklist
 * views filter by clan and animate.
 */
using LansaLix;
using UnityEngine;

public sealed class ChecklistChangeData
{
    public ChecklistFeature feature;

    public string mainClassId = string.Empty;

    public string subClassId = string.Empty;

    public int oldValue;

    public int newValue;

    public int level;

    public bool isTfbVictory;

    public DLC dlc;

    public override string ToString()
    {
        return $"{feature} ({mainClassId}): {oldValue} -> {newValue}";
    }
}
