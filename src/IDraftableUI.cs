using LansaLix;
using UnityEngine;

/// <summary>
/// An item that a draft screen offers.
/// </summary>
public interface IDraftableUI
{
	GameObject gameObject { get; }

	IGameUIComponent SelectableUI { get; }
}
