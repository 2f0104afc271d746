/*
 * A plain value pair, base and modified, with a highlight flag.
 */
using UnityEngine;

public class BattleResourceIncreaseDisplay : MonoBehaviour
{
	public struct Data
	{
		public int baseValue;
		public int modifiedValue;
		public bool highlightModification;
	}
}
