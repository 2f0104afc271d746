/*
 * Routes game audio requests to a CoreAudioSystem on the same object, filtering them by
 * save-manager modes and the player's audio preferences. Start finds the audio system, registers
 * this manager with DepInjector and subscribes handlers to static signals, and OnDestroy removes
 * each of those subscriptions. PreferencesManager and SaveManager come in later through
 * NewProviderAvailable, and most play and music methods read saveManager, so they rely on that
 * having happened. Volumes are recomputed from GameAudioSettings whenever preferences or window
 * focus change. Callers can open gates that suppress repeated cues, and battle music is drawn from
 * a bucket so no track repeats until the bucket is used up.
 */
using System;
using System.Collections.Generic;
using LansaLix;
using LansaLix.Audio;
using LansaLix.Logging;
using UnityEngine;

/// <summary>
/// Controls all game sounds.
/// Interfaces with platform specific sound engines.
/// Plays back and observes mixing/looping song data.
///
/// Uses LansaLix.Audio.CoreAudioSystem as per Core for general
/// sound playback logic and manages game specific audio settings.
/// </summary>
public class SoundManager : MonoBehaviour, IProvider, IClient
{
    /// <summary>
    /// Raw mute flags and volumes; HandleAudioPreferencesChanged combines them into the final sfx
    /// and music levels.
    /// </summary>
    [Serializable]
    public struct GameAudioSettings
    {
        public bool sfxMuted;
        public bool musicMuted;
        public bool globalMuted;
        public bool mutedInBackground;
        public float sfxVolume;
        public float musicVolume;
        public float globalVolume;

        /// <summary>
        /// Nothing is muted, and both channels start at full, so the effective sfx and music volume
        /// is 1 × 0.7 = 0.7.
        /// </summary>
        public static GameAudioSettings CreateDefault()
        {
            return new()
            {
                sfxMuted = false,
                musicMuted = false,
                globalMuted = false,
                mutedInBackground = false,
                // Arbitrary custom values.
                sfxVolume = 1f,
                musicVolume = 1f,
                globalVolume = .7f,
            };
        }
    }
    /// <summary>
    /// Dispatched with the localized track name each time PlayBattleMusic starts a track.
    /// </summary>
    public static Signal<string> BattleMusicChanged = new Signal<string>();

    
    /// <summary>
    /// Localized name of the battle track last started by PlayBattleMusic; StopMusic sets it to
    /// null, and PlayMusic leaves it unchanged.
    /// </summary>
    public string currentTrackName { get; private set; }

    /// <summary>
    /// publicTrackNameKey is a localization key for the name shown to players; trackNameData is the
    /// name passed to the audio system and matched by GetBattleMusicTrack.
    /// </summary>
    [Serializable]
    public struct BattleMusicTrack
    {
        [SerializeField]
        [LocalizedTextKey(allowNew: false)]
        public string publicTrackNameKey;
        [SerializeField]
        public string trackNameData;
    }
    
    /// <summary>
    /// PlayOnHighlighted and PlayOnSelected map these values to cues; NONE plays nothing, and
    /// Custom highlights like Normal but clicks with the component's own trigger name.
    /// </summary>
    public enum ButtonAudioType
    {
        NONE,
        Normal,
        Heavy,
        Cancel,
        Start,
        HUD,
        Merchant,
        Custom,
        Light,
        VeryLight,
        VeryHeavy,
        CancelLight,
        CancelVeryLight,
        CancelHeavy,
    }


    /// <summary>
    /// The pool for random battle music; all of it is copied into the bucket each time the bucket
    /// runs empty.
    /// </summary>
    [SerializeField]
    private List<BattleMusicTrack> battleMusicTracks = new List<BattleMusicTrack>();
    /// <summary>
    /// Tracks not yet drawn in the current cycle; it starts empty, so the first random
    /// PlayBattleMusic call fills it.
    /// </summary>
    private List<BattleMusicTrack> battleMusicTrackRandomBucket = new List<BattleMusicTrack>();

    /// <summary>
    /// Searched only when PlayBattleMusic gets a track name override; these tracks never enter the
    /// random draw.
    /// </summary>
    [SerializeField]
    private List<BattleMusicTrack> bossBattleMusicTracks = new List<BattleMusicTrack>();

    /// <summary>
    /// Assigned in Start; if the component is missing it stays null, and the calls made through it
    /// will fail.
    /// </summary>
    private CoreAudioSystem audioSystem;
    /// <summary>
    /// Null until NewProviderAvailable maps it; a PlaySfx call with isMusicEffect set reads it
    /// without a null check.
    /// </summary>
    private PreferencesManager preferencesManager;
    private SaveManager saveManager;

    public static CoreSymbolTable<ButtonAudioType> controlSymbolTable = new CoreSymbolTable<ButtonAudioType>();

    /// <summary>
    /// Filtering is on while at least one gate id returned by IgnoreDuplicateSoundCues has not been
    /// released.
    /// </summary>
    private bool ignoreDuplicateCues => (existingSoundGates.Count > 0);
    /// <summary>
    /// Names of cues played while filtering is on; a name in this list is skipped until the last
    /// gate is released or ResetDuplicateIgnore runs.
    /// </summary>
    private List<string> playedSoundCues = new List<string>();
    private HashSet<int> existingSoundGates = new HashSet<int>();
    /// <summary>
    /// Only ever incremented, and ResetDuplicateIgnore does not reset it, so a gate id is not
    /// handed out twice.
    /// </summary>
    private int _currentSoundGateId = 0;

    /// <summary>
    /// Returned in place of a gate in preview mode; releasing it does nothing.
    /// </summary>
    public static readonly int INVALID_SOUND_GATE = -1;

    private void Start()
    {
        audioSystem = GetComponent<CoreAudioSystem>();
        if (audioSystem == null)
        {
            // Startup continues after this error, so only audio is affected.
            Log.Error(LogGroups.Audio, "Missing CoreAudioSystem component on sound manager. Audio will fail to function.");
        }

        DepInjector.AddProvider(this);

        UISignals.GameUITriggered.AddListener(OnGameUITriggered);
        CoreSignals.ControlMappingTriggered.AddListener(OnInputMappingSignaled);
        CoreSignals.DamageAppliedPlaySound.AddListener(OnDamageApplied);

        PlaySfxSignal.AddListener(PlaySfxForget);
        // Both signals bind to PlaySfxForget, and overload resolution picks the one- or
        // two-argument version to match each signal's listener type.
        PlaySfxPrioritySignal.AddListener(PlaySfxForget);
        PlaySfxDataSignal.AddListener(PlaySfxDataForget);
        PlayButtonActivatedSfxSignal.AddListener(PlayButtonActivatedSfx);
        PlayMusicStingerSignal.AddListener(PlayMusicStingerForget);
        PlaySfxTagSignal.AddListener(PlayAllSfxByTag);
        StopSfxTagSignal.AddListener(StopAllSfxByTag);
        StopMusicSignal.AddListener(StopMusic);
    }

    /// <summary>
    /// The signals are static and outlive this component, so each listener added in Start has a
    /// matching removal here.
    /// </summary>
    private void OnDestroy()
    {
        DepInjector.Remove(this);

        // This listener is added in NewProviderAvailable, not Start; OrNull covers the case where
        // no PreferencesManager was ever mapped.
        preferencesManager.OrNull()?.audioPreferencesChanged.RemoveListener(HandleAudioPreferencesChanged);

        UISignals.GameUITriggered.RemoveListener(OnGameUITriggered);
        CoreSignals.ControlMappingTriggered.RemoveListener(OnInputMappingSignaled);
        CoreSignals.DamageAppliedPlaySound.RemoveListener(OnDamageApplied);

        PlaySfxSignal.RemoveListener(PlaySfxForget);
        PlaySfxPrioritySignal.RemoveListener(PlaySfxForget);
        PlaySfxDataSignal.RemoveListener(PlaySfxDataForget);
        PlayButtonActivatedSfxSignal.RemoveListener(PlayButtonActivatedSfx);
        PlayMusicStingerSignal.RemoveListener(PlayMusicStingerForget);
        PlaySfxTagSignal.RemoveListener(PlayAllSfxByTag);
        StopSfxTagSignal.RemoveListener(StopAllSfxByTag);
        StopMusicSignal.RemoveListener(StopMusic);
    }

    public void NewProviderAvailable(IProvider newProvider)
    {
        // Current settings are applied straight after subscribing, so the volumes are right before
        // any change event fires.
        if (DepInjector.MapProvider<PreferencesManager>(newProvider, ref preferencesManager))
        {
            preferencesManager.audioPreferencesChanged.AddListener(HandleAudioPreferencesChanged);
            HandleAudioPreferencesChanged(preferencesManager.AudioSettings);
       }

        // SaveManager needs no subscription; the play and music methods read its modes each time
        // they run.
        DepInjector.MapProvider<SaveManager>(newProvider, ref saveManager);
    }

    public void NewProviderFullyInstalled(IProvider provider)
    {
    }

    public void ProviderRemoved(IProvider removeProvider)
    {
    }

    /// <summary>
    /// Checks run in this order: preview mode, duplicate cue, then a music effect while music is
    /// muted or at zero volume. A cue is recorded only after it passes every check, so a stinger
    /// skipped for muted music does not block a later play of the same cue. Each skipped call
    /// returns a new empty handle.
    /// </summary>
    public AudioHandle PlaySfx(string cueName,
        AudioSfxPriority priority = AudioSfxPriority.Normal, bool isMusicEffect = false)
    {
        if (saveManager.PreviewMode)
        {
            return new AudioHandle();
        }

        if (ignoreDuplicateCues && playedSoundCues.Contains(cueName))
        {
            return new AudioHandle();
        }

        // Mathf.Approximately also treats a music volume within floating-point tolerance of zero
        // as silent.
        if (isMusicEffect && (preferencesManager.MusicAudioMuted || Mathf.Approximately(preferencesManager.MusicAudioVolume, 0)))
        {
            return new AudioHandle();
        }

        if (ignoreDuplicateCues)
        {
            playedSoundCues.Add(cueName);
        }
        return audioSystem.PlaySfx(cueName, priority, isMusicEffect);
    }

    /// <summary>
    /// Same preview and duplicate gating as the handle-returning overload, without the music-mute
    /// check; no handle is returned.
    /// </summary>
    public void PlaySfx(string cueName, CoreSoundEffectData soundData)
    {
        if (saveManager.PreviewMode)
        {
            return;
        }

        if (ignoreDuplicateCues && playedSoundCues.Contains(cueName))
        {
            return;
        }

        if (ignoreDuplicateCues)
        {
            playedSoundCues.Add(cueName);
        }
        audioSystem.PlaySfx(cueName, soundData);
    }

    public void StopSfx(AudioHandle handle)
    {
        // A short fade prevents clicks, e.g. when level is longer than fadeTime.
        audioSystem.StopSfx(handle, 0.1f); 
    }

    /// <summary>
    /// Only playing is blocked in preview mode; StopAllSfxByTag has no such check, so sounds can
    /// still be stopped.
    /// </summary>
    public void PlayAllSfxByTag(string tagName)
    {
        if (saveManager.PreviewMode)
        {
            return;
        }

        audioSystem.PlayAllSfxByTag(tagName);
    }

    public void StopAllSfxByTag(string tagName)
    {
        // A short fade prevents clicks, e.g. when level is longer than fadeTime.
        audioSystem.StopAllSfxByTag(tagName, 0.1f);
    }

    /// <summary>
    /// The volume is passed through without clamping.
    /// </summary>
    public void SetSfxVolume(AudioHandle sfxHandle, float volumeZeroToOne)
    {
        audioSystem.SetSfxVolume(sfxHandle, volumeZeroToOne);
    }

    public void SetSfxPaused(bool paused)
    {
        audioSystem.SetSfxPaused(paused);
    }

    public bool IsSfxPaused()
    {
        return audioSystem.IsSfxPaused();
    }

    public string GetCurrentMusicTrackName()
    {
        return audioSystem.GetCurrentMusicTrackName();
    }

    /// <summary>
    /// Ignored while the save manager is undoing or restarting a battle, so whatever music is
    /// playing carries on.
    /// </summary>
    public void PlayMusic(string trackName, float crossfadeTimeSeconds = 0, float scheduledTimeToPlay = 0)
    {
        if (saveManager.UndoMode == UndoMode.Undo || saveManager.IsInRestartBattleMode)
        {
            return;
        }

        audioSystem.PlayMusic(trackName, crossfadeTimeSeconds, scheduledTimeToPlay);
    }

    /// <summary>
    /// With no override, a track is drawn from the bucket and removed from it. For example, with
    /// tracks A, B and C, the first call fills the bucket with all three and might draw B; the next
    /// two calls draw from A and C; the fourth call finds the bucket empty and refills it. Like
    /// PlayMusic, this is skipped during undo or battle restart.
    /// </summary>
    public void PlayBattleMusic(float crossfadeTimeSeconds = 0, string trackNameOverride = null)
    {
        if (saveManager.UndoMode == UndoMode.Undo || saveManager.IsInRestartBattleMode)
        {
            return;
        }

        BattleMusicTrack track;

        if (!string.IsNullOrEmpty(trackNameOverride))
        {
            // Lookup the battle track if possible.
            track = GetBattleMusicTrack(trackNameOverride);
        }
        else
        {
            if (battleMusicTrackRandomBucket.Count == 0)
            {
                battleMusicTrackRandomBucket.AddRange(battleMusicTracks);
            }

            track = battleMusicTrackRandomBucket[RandomManager.Range(0, battleMusicTrackRandomBucket.Count, RngId.NonDeterministic)];
            // Remove drops the first entry equal to the drawn struct, so that entry cannot be
            // drawn again until the bucket refills.
            battleMusicTrackRandomBucket.Remove(track);
        }

        audioSystem.PlayMusic(track.trackNameData, crossfadeTimeSeconds);
        // The key is localized twice, once for currentTrackName and once for the signal payload.
        currentTrackName = track.publicTrackNameKey.Localize();
        BattleMusicChanged.Dispatch(track.publicTrackNameKey.Localize());
    }

    /// <summary>
    /// The default fade-out is 0.25 seconds; currentTrackName is cleared only if the stop goes
    /// through.
    /// </summary>
    public void StopMusic(float stopTimeSeconds = 0.25f)
    {
        if (saveManager.UndoMode == UndoMode.Undo || saveManager.IsInRestartBattleMode)
        {
            return;
        }

        audioSystem.StopMusic(stopTimeSeconds);
        currentTrackName = null;
    }

    /// <summary>
    /// The override time is passed through unchanged; Single.MinValue is what the audio system
    /// receives when no time is given.
    /// </summary>
    public void TransitionToSnapshot(string snapshotNameForCurrentMusic, float overrideTransitionTime = Single.MinValue)
    {
        audioSystem.TransitionToSnapshot(snapshotNameForCurrentMusic, overrideTransitionTime);
    }

    #region Ignore Duplicates
    /// <summary>
    /// This clears gates and recorded cues at once, turning filtering off even while callers still
    /// hold gate ids; releasing those ids later just removes nothing.
    /// </summary>
    public void ResetDuplicateIgnore()
    {
        existingSoundGates.Clear();
        playedSoundCues.Clear();
    }

    /// <summary>
    /// For example, the first call returns 0 and the second returns 1; filtering stays on until
    /// both have been released.
    /// </summary>
    public int IgnoreDuplicateSoundCues()
    {
        if (saveManager.PreviewMode)
        {
            return INVALID_SOUND_GATE;
        }

        int soundGateId = _currentSoundGateId;
        existingSoundGates.Add(soundGateId);
        _currentSoundGateId++;
        return soundGateId;
    }

    /// <summary>
    /// Once the last gate is gone, the recorded cues are cleared, so the next gated section starts
    /// with an empty list. Releasing an id that is unknown or already released removes nothing.
    /// </summary>
    public void ReleaseIgnoreDuplicateCuesHandle(int soundGateId)
    {
        // Translation - If the value that we need to release is set to the default value, then we just return it.
        if (soundGateId == INVALID_SOUND_GATE)
        {
            return;
        }

        existingSoundGates.Remove(soundGateId);
        if (!ignoreDuplicateCues)
        {
            playedSoundCues.Clear();
        }
    }
    #endregion

    public void DebugFillListOfPlayingSfx(List<string> listToFill)
    {
        audioSystem.DebugFillListOfPlayingSfx(listToFill);
    }

    private void HandleAudioPreferencesChanged(SoundManager.GameAudioSettings settings)
    {
        // Volume for sound is a product of the individual and global volumes.
        var globalVol = settings.globalMuted
            || (settings.mutedInBackground && !Application.isFocused)
                ? 0f
                : settings.globalVolume;
        float sfxVol = (settings.sfxMuted ? 0f : settings.sfxVolume) * globalVol;
        float musicVol = (settings.musicMuted ? 0f : settings.musicVolume) * globalVol;

        audioSystem.SetSfxVolume(sfxVol);
        audioSystem.SetMusicVolume(musicVol);
    }

    /// <summary>
    /// Recomputing on focus changes is what makes mutedInBackground take effect; nothing happens
    /// before preferences are mapped.
    /// </summary>
    private void OnApplicationFocus(bool hasFocus)
    {
        if (preferencesManager != null)
        {
            HandleAudioPreferencesChanged(preferencesManager.AudioSettings);
        }
    }

    /// <summary>
    /// Only poison damage plays a sound, sent straight to the audio system, so preview and
    /// duplicate filtering do not apply.
    /// </summary>
    private void OnDamageApplied(Damage.Type damageType)
    {
        if (damageType == Damage.Type.Poison)
        {
            audioSystem.PlaySfx("Combat_Debuff");
        }
    }
    
    /// <summary>
    /// Static signals let other code request sounds without holding a reference to this manager;
    /// the handlers are attached in Start.
    /// </summary>
    public static Signal<string> PlaySfxSignal = new Signal<string>();
    public static Signal<string, AudioSfxPriority> PlaySfxPrioritySignal = new Signal<string, AudioSfxPriority>();
    public static Signal<string, CoreSoundEffectData> PlaySfxDataSignal = new Signal<string, CoreSoundEffectData>();
    public static Signal<string> PlayMusicStingerSignal = new Signal<string>();
    public static Signal<IGameUIComponent> PlayButtonActivatedSfxSignal = new Signal<IGameUIComponent>();
    public static Signal<string> PlaySfxTagSignal = new Signal<string>();
    public static Signal<string> StopSfxTagSignal = new Signal<string>();
    public static Signal<float> StopMusicSignal = new Signal<float>();

    /// <summary>
    /// These wrappers drop the returned handle so they match the signal listener signatures.
    /// </summary>
    private void PlaySfxForget(string cueName)
    {
        PlaySfx(cueName);
    }
    
    private void PlaySfxForget(string cueName, AudioSfxPriority priority = AudioSfxPriority.Normal)
    {
        PlaySfx(cueName, priority);
    }
    
    private void PlaySfxDataForget(string cueName, CoreSoundEffectData soundEffectData)
    {
        PlaySfx(cueName, soundEffectData);
    }

    /// <summary>
    /// Played as a music effect, so a stinger is silenced whenever music is muted or at zero
    /// volume.
    /// </summary>
    private void PlayMusicStingerForget(string cueName)
    {
        PlaySfx(cueName, isMusicEffect: true);
    }

    /// <summary>
    /// Linear search, regular tracks first and boss tracks second; the first match wins. With no
    /// match, a warning is logged and a default track whose strings are null is returned.
    /// </summary>
    private BattleMusicTrack GetBattleMusicTrack(string trackNameData)
    {
        for (int i = 0; i < battleMusicTracks.Count; ++i)
        {
            if (battleMusicTracks[i].trackNameData == trackNameData)
            {
                return battleMusicTracks[i];
            }
        }

        for (int i = 0; i < bossBattleMusicTracks.Count; ++i)
        {
            if (bossBattleMusicTracks[i].trackNameData == trackNameData)
            {
                return bossBattleMusicTracks[i];
            }
        }

        Log.Warning(LogGroups.Audio, "Could not find Battle track with name data: " + trackNameData);
        return new BattleMusicTrack();
    }

    private void OnGameUITriggered(CoreInputControlMapping mapping, IGameUIComponent component)
    {
        // Only the OldUI_Select mapping plays a highlight cue.
        if (mapping.GetID() == (uint)CoreInputControlMapping.InputControlId.OldUI_Select)
        {
            PlayOnHighlighted(component.GetButtonHighlightedAudioType());
        }
    }

    private void OnInputMappingSignaled(CoreInputControlMapping mapping)
    {
        // Flips the global mute preference; the toggle is ignored until a PreferencesManager has
        // been mapped.
        if (mapping.GetID() == (uint)GameInputControlMapping.InputControlId.ToggleAudioMute && preferencesManager != null)
        {
            preferencesManager.GlobalAudioMuted = !preferencesManager.GlobalAudioMuted;
        }
    }

    /// <summary>
    /// Highlights use four cues: Custom, Normal, Cancel, HUD and Merchant share the normal one, and
    /// each cancel variant shares the cue of its weight.
    /// </summary>
    private void PlayOnHighlighted(ButtonAudioType audioType)
    {
        switch (audioType)
        {
            case ButtonAudioType.NONE:
                break;

            case ButtonAudioType.Custom:
            case ButtonAudioType.Normal:
            case ButtonAudioType.Cancel:
            case ButtonAudioType.HUD:
            case ButtonAudioType.Merchant:
            {
                audioSystem.PlaySfx("UI_HighlightNormal");

                break;
            }


            case ButtonAudioType.Light:
            case ButtonAudioType.CancelLight:
            {
                audioSystem.PlaySfx("UI_HighlightLight");

                break;
            }

            case ButtonAudioType.VeryLight:
            case ButtonAudioType.CancelVeryLight:
            {
                audioSystem.PlaySfx("UI_HighlightVeryLight");

                break;
            }

            case ButtonAudioType.Heavy:
            case ButtonAudioType.Start:
            case ButtonAudioType.VeryHeavy:
            case ButtonAudioType.CancelHeavy:
            {
                audioSystem.PlaySfx("UI_HighlightHeavy");

                break;
            }
        }
    }

    private void PlayButtonActivatedSfx(IGameUIComponent component)
    {
        // A null component plays nothing.
        if (component == null)
        {
            return;
        }

        PlayOnSelected(component.GetButtonSelectedAudioType(), component.GetButtonSelectedCustomTrigger());
    }

    /// <summary>
    /// Each audio type has its own click cue; Custom plays whatever trigger name the component
    /// supplies.
    /// </summary>
    private void PlayOnSelected(ButtonAudioType audioType, string customTriggerName)
    {
        switch (audioType)
        {
            case ButtonAudioType.NONE:
                break;

            case ButtonAudioType.VeryLight:
            {
                audioSystem.PlaySfx("UI_ClickVeryLight");

                break;
            }

            case ButtonAudioType.Light:
            {
                audioSystem.PlaySfx("UI_ClickLight");

                break;
            }

            case ButtonAudioType.Normal:
            {
                audioSystem.PlaySfx("UI_Click");

                break;
            }

            case ButtonAudioType.Heavy:
            {
                audioSystem.PlaySfx("UI_ClickHeavy");

                break;
            }

            case ButtonAudioType.VeryHeavy:
            {
                audioSystem.PlaySfx("UI_ClickVeryHeavy");

                break;
            }
                
            case ButtonAudioType.Start:
            {
                // Switch builds use their own start-game cue.
                string soundCue = CoreUtil.IsSwitchBuild() ? "UI_StartGame_PlatformSwitch" : "UI_StartGame";
                audioSystem.PlaySfx(soundCue);

                break;
            }

            case ButtonAudioType.CancelVeryLight:
            {
                audioSystem.PlaySfx("UI_CancelVeryLight");

                break;
            }

            case ButtonAudioType.CancelLight:
            {
                audioSystem.PlaySfx("UI_CancelLight");

                break;
            }

            case ButtonAudioType.Cancel:
            {
                audioSystem.PlaySfx("UI_Cancel");

                break;
            }

            case ButtonAudioType.CancelHeavy:
            {
                audioSystem.PlaySfx("UI_CancelHeavy");

                break;
            }

            case ButtonAudioType.HUD:
            {
                audioSystem.PlaySfx("UI_PlayButtonSelected_HUD");

                break;
            }

            case ButtonAudioType.Merchant:
            {
                audioSystem.PlaySfx("UI_Purchase");

                break;
            }

            case ButtonAudioType.Custom:
            {
                audioSystem.PlaySfx(customTriggerName);

                break;
            }
        }
    }
}
