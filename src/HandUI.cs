using UnityEngine;

public class HandUI : MonoBehaviour
{
	public enum DiscardEffect
	{
		None,
		Default,
		Ephemeral,
		Exhausted,
		PlayedMonster,
		Purged,
	}

	public enum HandVFX
	{
		Frozen,
	}

	public enum DrawSource
	{
		Deck,
		Consume,
	}
}
