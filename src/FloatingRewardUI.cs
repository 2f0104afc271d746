/*
 * Declares only the data a floating reward shows: text and icon.
 */
using UnityEngine;

public class FloatingRewardUI : MonoBehaviour
{
	public class Data
	{
		public string text;
		public Sprite icon;
	}
}
