/*
 * Identifiers for DLC; only None is defined, so its value is 0.
 */
namespace LansaLix {
    public enum DLC {
        None
    }
}
