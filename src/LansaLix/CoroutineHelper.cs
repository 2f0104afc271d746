using System.Collections;
using UnityEngine;

namespace LansaLix
{
	public static class CoroutineHelper
	{
		private const float FramesPerSecond = 60f;

		/// <summary>
		/// Waits the given scaled time, or as many frames as that time holds at 60 frames a second, whichever
		/// ends first, so that a slow frame rate does not stretch the delay.
		/// </summary>
		public static IEnumerator DelayForTimeOrFrameEquivalent(float seconds)
		{
			float endTime = Time.time + seconds;
			int endFrame = Time.frameCount + Mathf.CeilToInt(seconds * FramesPerSecond);
			while (Time.time < endTime && Time.frameCount < endFrame)
			{
				yield return null;
			}
		}
	}
}
