/*
 * Moves the Mission on the same GameObject to expireWithState once Time.time passes the absolute
 * time in expires, checking once a second from a coroutine. A failed expiry raises FailedMission
 * and flags a waypoint refresh. A completed one raises CompletedMissionObjectives and either hands
 * the mission in or opens it for inspection. The timer component then removes itself.
 */
using System.Collections;
using UnityEngine;

[System.Serializable]
public class MissionTimer : MonoBehaviour
{
	public float expires;

	public MissionState expireWithState = MissionState.Failed;

	private Mission mission;

	public virtual void Awake()
	{
		this.mission = (Mission) this.GetComponent(typeof(Mission));
	}

	public virtual void OnEnable()
	{
		base.StartCoroutine(this.SlowUpdate());
	}

	private IEnumerator SlowUpdate()
	{
		while (true)
		{
			yield return new WaitForSeconds(1f);
			_SlowUpdate();
		}
	}

	private void _SlowUpdate()
	{
		// An expires of 0 means there is no deadline.
		if (expires == 0f)
		{
			return;
		}
		// A mission that has already failed needs no timer.
		if (mission.missionState == MissionState.Failed)
		{
			Destroy(this);
		}
		else if (!(Time.time <= expires))
		{
			mission.missionState = expireWithState;
			if (expireWithState == MissionState.Failed)
			{
				Zigfrak.Throw(ZigEvent.FailedMission, mission.gameObject, null);
				// The waypoint refresh checks the mission, which applies a failure (flip and removal).
				PositionManager.updateWaypoints = true;
			}
			else if (expireWithState == MissionState.Completed)
			{
				Zigfrak.Throw(ZigEvent.CompletedMissionObjectives, mission.gameObject, null);
				mission.progressString = mission.completionHint;
				if (mission.autocomplete)
				{
					MissionEndpoint.HandinMission(mission);
				}
				else
				{
					InventoryUI.SetInspectMission(mission);
				}
			}
			Destroy(this);
		}
	}
}
