using UnityEngine;

public class MeterUI : MonoBehaviour
{
	public class Data
	{
		public int current;
		public int max;
	}
}
