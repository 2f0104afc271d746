/*
 * Awake reads the settings from preferences.json under the persistent data path, keeps the
 * defaults when the file is missing, and falls back to fresh defaults when reading fails. Start
 * then registers the manager with DepInjector, and OnDestroy removes it. Setters change the
 * Settings in memory and rewrite the whole file through Save; the audio mute and game speed
 * setters then dispatch a signal. Graphics settings are handed out by reference and changed in
 * place, so callers must call Save themselves.
 */
using System;
using System.IO;
using LansaLix;
using LansaLix.Logging;
using UnityEngine;

/// <summary>
/// The player's settings, kept on disk under the persistent data path and saved on each change.
/// </summary>
public sealed class PreferencesManager : MonoBehaviour, IProvider
{
	[Serializable]
	public class GraphicsQualitySettings
	{
		public bool msaa = true;
		public bool ambientOcclusion = true;
		public bool motionBlur = true;
		public bool bloom = true;
		public bool fastBloom;
		public bool LightsCastShadows = true;
		public bool IceRefraction = true;
	}

	[Serializable]
	private class Settings
	{
		public SoundManager.GameAudioSettings audio = SoundManager.GameAudioSettings.CreateDefault();
		public SaveManager.GameSpeed gameSpeed = SaveManager.GameSpeed.Normal;
		public DialogueSpeed dialogueSpeed = DialogueSpeed.Normal;
		public bool cameraShakeEnabled = true;
		public int scrollSensitivity = 60;
		public GraphicsQualitySettings graphicsQuality = new GraphicsQualitySettings();
	}

	private const string FileName = "preferences.json";

	private Settings settings = new Settings();

	public Signal<SoundManager.GameAudioSettings> audioPreferencesChanged = new Signal<SoundManager.GameAudioSettings>();
	public Signal<SaveManager.GameSpeed> gameSpeedChanged = new Signal<SaveManager.GameSpeed>();

	public SoundManager.GameAudioSettings AudioSettings => settings.audio;

	public bool GlobalAudioMuted
	{
		get => settings.audio.globalMuted;
		set
		{
			settings.audio.globalMuted = value;
			// The file is written before listeners hear of the change; a failed write is only
			// logged, and the signal still goes out.
			Save();
			audioPreferencesChanged.Dispatch(settings.audio);
		}
	}

	public int ScrollSensitivity
	{
		get => settings.scrollSensitivity;
		set
		{
			settings.scrollSensitivity = value;
			// No signal is sent for scroll sensitivity, so readers must poll the property.
			Save();
		}
	}

	public bool MusicAudioMuted => settings.audio.musicMuted;

	public float MusicAudioVolume => settings.audio.musicVolume;

	public bool CameraShakeEnabled => settings.cameraShakeEnabled;

	public DialogueSpeed DialogueSpeed => settings.dialogueSpeed;

	public GraphicsQualitySettings GraphicsQuality => settings.graphicsQuality;

	public SaveManager.GameSpeed GetGameSpeed()
	{
		return settings.gameSpeed;
	}

	public void SetGameSpeed(SaveManager.GameSpeed gameSpeed)
	{
		// An unchanged speed returns here, so it causes no write and no gameSpeedChanged dispatch.
		if (settings.gameSpeed == gameSpeed)
		{
			return;
		}
		settings.gameSpeed = gameSpeed;
		Save();
		gameSpeedChanged.Dispatch(gameSpeed);
	}

	/// <summary>
	/// Rebuilt on each access from Application.persistentDataPath.
	/// </summary>
	private static string FilePath => Path.Combine(Application.persistentDataPath, FileName);

	private void Awake()
	{
		// Loading in Awake means the settings are in place before Start makes this manager
		// available as a provider.
		Load();
	}

	private void Start()
	{
		DepInjector.AddProvider(this);
	}

	private void OnDestroy()
	{
		DepInjector.Remove<PreferencesManager>(this);
	}

	private void Load()
	{
		// With no file, the defaults from the field initializer stay; nothing is written until the
		// first Save.
		if (!File.Exists(FilePath))
		{
			return;
		}

		try
		{
			// A null result from FromJson falls back to fresh defaults.
			settings = JsonUtility.FromJson<Settings>(File.ReadAllText(FilePath)) ?? new Settings();
			Log.Info(LogGroups.Engine, $"PreferencesManager: settings read from {FilePath}");
		}
		catch (Exception exception)
		{
			Log.Error(LogGroups.Engine, $"PreferencesManager: could not read {FilePath}: {exception.Message}");
			// The unreadable file stays on disk until the next Save overwrites it with these
			// defaults.
			settings = new Settings();
		}
	}

	/// <summary>
	/// Written after a change of the graphics settings, which are changed in place.
	/// </summary>
	public void Save()
	{
		try
		{
			// Creates the folder if it is missing, so the write below does not fail on a fresh
			// install.
			Directory.CreateDirectory(Application.persistentDataPath);
			// The whole object is written pretty-printed each time, never a single field.
			File.WriteAllText(FilePath, JsonUtility.ToJson(settings, true));
		}
		catch (Exception exception)
		{
			// The change stays in memory even when the write fails, so it is lost only at the next
			// start.
			Log.Error(LogGroups.Engine, $"PreferencesManager: could not write {FilePath}: {exception.Message}");
		}
	}
}
