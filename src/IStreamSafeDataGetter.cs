/*
 * Supplies the player's display name, which depends on streamer mode, and color.
 */
using UnityEngine;

public interface IStreamSafeDataGetter {
    string GetPlayerName(bool isStreamerMode);

    Color GetPlayerColor();
}
