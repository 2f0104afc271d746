/*
 * Dialogue playback speeds, from Normal at 0 to Instant at 2.
 */
namespace LansaLix {
    public enum DialogueSpeed {
        Normal,
        Fast,
        Instant,
    };
}
