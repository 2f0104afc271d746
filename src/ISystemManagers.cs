/*
 * Puts getters for the game's system-level managers behind one interface: preferences, screens,
 * sound, VFX, replay, popups, time scale and camera.
 */
using UnityEngine;
using LansaLix;

/// <summary>
/// Extends IHasUnityObjectNullCheck, so every implementer must also satisfy that contract.
/// </summary>
public interface ISystemManagers : IHasUnityObjectNullCheck
{
    PreferencesManager GetPreferencesManager();
    ScreenManager GetScreenManager();
    SoundManager GetSoundManager();
    GameVFXManager GetGameVfxManager();
    ReplayManager GetReplayManager();
    PopupNotificationManagerScreenSpace GetPopupNotificationManagerScreenSpace();
    TimeScaleManager GetTimeScaleManager();
    SceneVFXManager GetSceneVfxManager();
    PopupNotificationManager GetPopupNotificationManager();
    CameraControls GetGameCamera();
}
