/*
 * Situations that can trigger a dialogue; both relate to the outpost.
 */
namespace LansaLix {
    public enum DialogueTriggerType {
        EnteringOutpost,
        OptionalOutpostAppearance,
    };
}
