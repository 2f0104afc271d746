using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The sounds of a card or unit by cue: "Cast", "Play", "UnitAbility", "Reserve"...
/// </summary>
public sealed class CoreSoundEffectData : GameData
{
	[Serializable]
	public sealed class Cue
	{
		public string name;

		public List<string> sounds = new List<string>();
	}

	[SerializeField]
	private List<Cue> cues = new List<Cue>();

	public bool HasCue(string cueName)
	{
		return cues.Exists(cue => cue.name == cueName);
	}
}
