using System.Collections.Generic;
using LansaLix.Logging;
using UnityEngine;

namespace LansaLix.Audio
{
	/// <summary>
	/// Stands in for the sound engine: it plays nothing and logs each cue, music track and snapshot the
	/// SoundManager asks for, with the volume it would play at (music stingers play on the music's
	/// volume), keeping the state that it reads back.
	/// </summary>
	public class CoreAudioSystem : MonoBehaviour
	{
		private readonly HashSet<string> playingTags = new HashSet<string>();
		private int nextHandleId = 1;
		private string currentMusicTrack;
		private bool sfxPaused;
		private float sfxVolume = 1f;
		private float musicVolume = 1f;

		public AudioHandle PlaySfx(string cueName, AudioSfxPriority priority = AudioSfxPriority.Normal, bool isMusicEffect = false)
		{
			AudioHandle handle = new AudioHandle(nextHandleId++);
			Log.Info(LogGroups.Audio, $"[audio] sfx {cueName} (priority {priority}{(isMusicEffect ? ", music stinger" : "")}, volume {(isMusicEffect ? musicVolume : sfxVolume)})");
			return handle;
		}

		public void PlaySfx(string cueName, CoreSoundEffectData soundData)
		{
			PlaySfx(cueName);
		}

		public void StopSfx(AudioHandle handle, float fadeTime)
		{
			Log.Info(LogGroups.Audio, $"[audio] stop sfx {handle.id} over {fadeTime}s");
		}

		public void PlayAllSfxByTag(string tagName)
		{
			playingTags.Add(tagName);
			Log.Info(LogGroups.Audio, $"[audio] play tag {tagName}");
		}

		public void StopAllSfxByTag(string tagName, float fadeTime)
		{
			if (playingTags.Remove(tagName))
			{
				Log.Info(LogGroups.Audio, $"[audio] stop tag {tagName} over {fadeTime}s");
			}
		}

		public void SetSfxVolume(AudioHandle sfxHandle, float volumeZeroToOne)
		{
			Log.Info(LogGroups.Audio, $"[audio] sfx {sfxHandle.id} volume {volumeZeroToOne}");
		}

		public void SetSfxVolume(float volume)
		{
			sfxVolume = volume;
			Log.Info(LogGroups.Audio, $"[audio] sfx volume {volume}");
		}

		public void SetMusicVolume(float volume)
		{
			musicVolume = volume;
			Log.Info(LogGroups.Audio, $"[audio] music volume {volume}");
		}

		public void SetSfxPaused(bool paused)
		{
			sfxPaused = paused;
			Log.Info(LogGroups.Audio, $"[audio] sfx {(paused ? "paused" : "resumed")}");
		}

		public bool IsSfxPaused()
		{
			return sfxPaused;
		}

		public string GetCurrentMusicTrackName()
		{
			return currentMusicTrack;
		}

		public void PlayMusic(string trackName, float crossfadeTimeSeconds = 0, float scheduledTimeToPlay = 0)
		{
			currentMusicTrack = trackName;
			Log.Info(LogGroups.Audio, $"[audio] music {trackName} (crossfade {crossfadeTimeSeconds}s, at {scheduledTimeToPlay}, volume {musicVolume})");
		}

		public void StopMusic(float stopTimeSeconds)
		{
			Log.Info(LogGroups.Audio, $"[audio] stop music {currentMusicTrack} over {stopTimeSeconds}s");
			currentMusicTrack = null;
		}

		public void TransitionToSnapshot(string snapshotName, float overrideTransitionTime)
		{
			Log.Info(LogGroups.Audio, $"[audio] snapshot {snapshotName}");
		}

		/// <summary>
		/// The stand-in knows no lengths: only the tagged sounds, which play until stopped, count.
		/// </summary>
		public void DebugFillListOfPlayingSfx(List<string> listToFill)
		{
			listToFill.AddRange(playingTags);
		}
	}
}
