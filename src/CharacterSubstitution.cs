/*
 * A designer-edited asset listing pairs of characters, where each pair says which character is
 * replaced by which, with a lookup by character.
 */
using System;
using System.Collections.Generic;
using LansaLix;
using UnityEngine;

[CreateAssetMenu(fileName = "CharacterSubstitution", menuName = "Hades/CharacterSubstitution", order = 2012)]
public sealed class CharacterSubstitution : ScriptableObject
{
  [Serializable]
  public sealed class Entry
  {
    [SerializeField]
    [AssertNotNull]
    public CharacterData UnitBefore;

    [SerializeField]
    [AssertNotNull]
    public CharacterData UnitAfter;
  }

  [SerializeField]
  private List<Entry> entries = new List<Entry>();

  public IReadOnlyList<Entry> Entries => entries;

  public bool TryGetSubstitution(CharacterData characterToSubstitute, out CharacterData value)
  {
    Boolean result = false;
    value = null;
    foreach (Entry entry in entries)
    {
      // Matches on GetID rather than on the object itself; the first matching entry wins. When
      // nothing matches, the method returns false and value stays null.
      if (!(entry.UnitBefore.GetID() != characterToSubstitute.GetID()))
      {
        value = entry.UnitAfter;
        result = true;
        break;
      }
    }
    return result;
  }
}
