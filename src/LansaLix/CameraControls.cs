using LansaLix.Logging;
using UnityEngine;

namespace LansaLix
{
	/// <summary>
	/// The game camera. Without rendering it keeps its position and the shakes asked of it.
	/// </summary>
	public sealed class CameraControls : MonoBehaviour, IProvider
	{
		public Camera mainCamera;

		public CharacterState.DamageShake LastShake { get; private set; } = CharacterState.DamageShake.NONE;

		public Vector3 MainCameraPosition => mainCamera != null ? mainCamera.transform.position : transform.position;

		private void Start()
		{
			DepInjector.AddProvider(this);
		}

		private void OnDestroy()
		{
			DepInjector.Remove<CameraControls>(this);
		}

		/// <summary>
		/// True when the camera has no target left to move to; without rendering it reaches each one
		/// at once.
		/// </summary>
		public bool CheckFocusListEmpty()
		{
			return true;
		}

		/// <summary>
		/// Shakes only when the player allows camera shake.
		/// </summary>
		public void DoDamageShake(bool shakeEnabled, CharacterState.DamageShake shake)
		{
			if (!shakeEnabled || shake == CharacterState.DamageShake.NONE)
			{
				return;
			}
			LastShake = shake;
			Log.Info(LogGroups.Gameplay, $"CameraControls: {shake} shake");
		}
	}
}
