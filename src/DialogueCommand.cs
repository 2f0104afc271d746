using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A staging command run before a dialogue phrase is shown, such as changing the background or
/// moving a character: its name and its parameters.
/// </summary>
[Serializable]
public sealed class DialogueCommand
{
	[SerializeField]
	private string command;

	[SerializeField]
	private List<string> parameters = new List<string>();

	public string Command => command;

	public IReadOnlyList<string> Parameters => parameters;
}
