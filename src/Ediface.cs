using System;
using System.Collections;
using LansaLix;
using LansaLix.Logging;
using UnityEngine;

/// <summary>
/// The train's building: the doors each floor is left and entered by, and the kill cam that
/// closes in on the last enemy beaten.
/// </summary>
public sealed class Ediface : MonoBehaviour
{
	[SerializeField]
	private float floorHeight = 4f;
	[SerializeField]
	private float doorOffsetX = 6f;
	[SerializeField]
	private bool lowPerformanceTrueFinalBossOutro;
	[SerializeField]
	private float lowPerformanceTrueFinalBossTimingAdjustment = -1f;

	private CharacterState killCamTarget;

	public Vector3 GetExitDoorPosition(int roomIndex)
	{
		return transform.position + new Vector3(doorOffsetX, roomIndex * floorHeight, 0f);
	}

	public Vector3 GetEnterDoorPosition(int roomIndex)
	{
		return transform.position + new Vector3(-doorOffsetX, roomIndex * floorHeight, 0f);
	}

	public bool IsKillCamActivated()
	{
		return killCamTarget != null;
	}

	/// <summary>
	/// The camera closes in on the beaten unit and tells, a frame later, that it has arrived.
	/// </summary>
	public void ActivateKillCam(CharacterState killedCharacter, HeroManager heroManager)
	{
		killCamTarget = killedCharacter;
		Log.Info(LogGroups.Gameplay, $"Ediface: kill cam on {killedCharacter}");
		StartCoroutine(ArriveAtKillCamTarget());
	}

	private IEnumerator ArriveAtKillCamTarget()
	{
		yield return null;
		CoreSignals.CameraArrivedAtDestination.Dispatch();
	}

	public IEnumerator TransitionKillCamera(CharacterState killedCharacter, float holdTime, Action onComplete)
	{
		yield return new WaitForSeconds(holdTime);
		onComplete?.Invoke();
	}

	public void DeactivateKillCam()
	{
		killCamTarget = null;
	}

	public bool UseLowPerformanceTFBOutro()
	{
		return lowPerformanceTrueFinalBossOutro;
	}

	public float LowPerformanceTFBTimingAdjustment()
	{
		return lowPerformanceTrueFinalBossTimingAdjustment;
	}

	public void SetTrueFinalBossDefeatedVfxActive(bool active)
	{
		Log.Info(LogGroups.Gameplay, $"Ediface: true final boss defeated effect {(active ? "on" : "off")}");
	}
}
