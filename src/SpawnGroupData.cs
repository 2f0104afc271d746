/*
 * Holds a battle's configured spawn entries and turns them into the list of characters to spawn.
 * Each entry either stands in for a supplied boss character, always spawns, or depends on whether
 * its required covenant is among the active covenant states, with SuppressSpawn reversing that
 * dependence. The group also carries an optional localized wave message.
 */
using System.Collections.Generic;
using Malee;
using UnityEngine;

/// <summary>
/// Data container for grouping the hostile spawns in the battle
/// </summary>
[System.Serializable]
public sealed class SpawnGroupData
{
    /// <summary>
    /// A single configured spawn slot, exposed only through read-only properties.
    /// </summary>
    [System.Serializable]
    public sealed class CharacterDataContainer
    {
        [SerializeField]
        [TooltipAttribute("If Required Covenant is set, Character wont spawn (nor in successive Covenant levels)")]
        private bool suppressSpawn;

        [SerializeField]
        [SpaceAttribute(5)]
        private bool useBossCharacter;

        [SerializeField]
        private CharacterData characterData;
        
        [SerializeField]
        [SpaceAttribute(5)]
        private CovenantData requiredCovenant;

        public bool SuppressSpawn
        {
            get
            {
                return suppressSpawn;
            }
        }

        public bool UseBossCharacter
        {
            get
            {
                return useBossCharacter;
            }
        }

        public CharacterData Character
        {
            get
            {
                return characterData;
            }
        }

        public CovenantData Covenant
        {
            get
            {
                return requiredCovenant;
            }
        }
    }

    [System.Serializable]
    public sealed class CharacterDataContainerList : ReorderableArray<CharacterDataContainer>
    {
    }

    /// <summary>
    /// True if any entry stands in for the boss character.
    /// </summary>
    public bool HasBossCharacter()
    {
        foreach (var characterDataContainer in characterDataContainerList)
        {
            if (characterDataContainer.UseBossCharacter)
            {
                return true;
            }
        }
        return false;
    }

    [SerializeField]
    private bool hasWaveMessage;
    [SerializeField]
    [LocalizedTextKey(allowNew: false)]
    private string waveMessageKey;
    
    public bool HasWaveMessage()
    {
        return hasWaveMessage;
    }

    public string GetWaveMessage()
    {
        return waveMessageKey.Localize();
    }

    /// <summary>
    /// Entries are handled in list order, and boss entries add the given bossCharacter even when it
    /// is null. The list is sized to the entry count, but skipped entries make it shorter.
    /// </summary>
    public List<CharacterData> GetCharacters(IReadOnlyList<CovenantState> covenantStates, CharacterData bossCharacter)
    {
        // ensure it is not null (default value)
        covenantStates = covenantStates ?? new List<CovenantState>();

        var charactersToSpawn = new List<CharacterData>(characterDataContainerList.Count);
        
        foreach (var characterDataContainer in characterDataContainerList)
        {
            if (characterDataContainer.UseBossCharacter)
            {
                charactersToSpawn.Add(bossCharacter);
                continue;
            }

            if (characterDataContainer.Covenant == null)
            {
                charactersToSpawn.Add(characterDataContainer.Character);
                continue;
            }
            
            // If the entry's covenant is active, the flag becomes SuppressSpawn; otherwise it
            // stays !SuppressSpawn. With SuppressSpawn false, the entry spawns only when its
            // covenant is active; with SuppressSpawn true, it spawns only when the covenant is not
            // active.
            bool suppressSpawn = !characterDataContainer.SuppressSpawn;
            foreach (var covenant in covenantStates)
            {
                // Matching compares each state's relic data id with the required covenant's id,
                // and the first match ends the search.
                if (covenant.GetRelicDataID() == characterDataContainer.Covenant.GetID())
                {
                    // only check for spawning if covenant is activated
                    suppressSpawn = characterDataContainer.SuppressSpawn;
                    break;
                }
            }

            if (suppressSpawn)
            {
                continue;
            }

            charactersToSpawn.Add(characterDataContainer.Character);
        }

        return charactersToSpawn;
    }
    
    /// <summary>
    /// Entries without a character are skipped, and boss entries add their own configured
    /// character, not a boss character. Any duplicates are handled by the collection passed in.
    /// </summary>
    public void CollectReferencedCharacters(ICollection<CharacterData> collected)
    {
        foreach (var container in characterDataContainerList)
        {
            if (container.Character == null)
            {
                continue;
            }
            collected.Add(container.Character);
        }
    }

    /// <summary>
    /// Every method reads this list in order, and GetCharacters keeps that order in its result.
    /// </summary>
    [SerializeField] [Reorderable(null, "Character", null)]
    private CharacterDataContainerList characterDataContainerList = new CharacterDataContainerList();
}
