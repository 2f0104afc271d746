/*
 * Conditions a dialogue can require, each with an explicit value from 0 to 10. The explicit
 * numbers keep each value fixed even if entries are reordered.
 */
namespace LansaLix {
    public enum DialogueConditionType {
        CompletedDialogue = 0,
        UnlockedClan = 1, 
        ClanLevel = 2,
        NumRunsPlayed = 3,
        WonAtCovenantLevel = 4,
        PreviousRunWasVictory = 5,
        PreviousRunWasDefeat = 6,
        PreviousRunWasTrueFinalBossVictory = 7,
        PreviousRunMainClan = 8,
        PreviousRunMainClanChampion = 9,
        PreviousRunAlliedClan = 10 
    };
}
