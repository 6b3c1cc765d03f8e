/*
 * Destroys every child of this object when the area is left or the jump drive is used, or, when it
 * is bound to a mission, only once that mission is handed in. Awake subscribes the object to five
 * events, and OnEvent filters them by the two settings before tearing the children down.
 */
using UnityEngine;
using System.Collections.Generic;

public class OrphanedUnitDespawner : MonoBehaviour
{
	public bool persistAcrossMissions = false;
	public Mission despawnAfterMission;

	public virtual void Awake()
	{
		Zigfrak.Sub(ZigEvent.ExitedArea, gameObject);
		Zigfrak.Sub(ZigEvent.UsedJumpDrive, gameObject);
		Zigfrak.Sub(ZigEvent.AcceptedMission, gameObject);
		Zigfrak.Sub(ZigEvent.AbortedMission, gameObject);
		Zigfrak.Sub(ZigEvent.HandedInMission, gameObject);
	}
	
	public virtual void OnEvent(RegistrarEvent e)
	{
		bool destroyAsMissionActor	= false;		GameObject obj;
		// In mission-bound mode the loop is reached only by a HandedInMission event whose object
		// has the same name as despawnAfterMission.
		if(persistAcrossMissions && despawnAfterMission)
		{
			if(e.eventName != ZigEvent.HandedInMission) { return; }
			obj = e.obj1;
			if(!obj) { Debug.LogError(name + " received HandedInMission event with no referring object", transform); return; }
			if(obj.name != despawnAfterMission.name) { return; }
			destroyAsMissionActor	= true;
		}
		else if(persistAcrossMissions)
		{
			if(e.eventName == ZigEvent.HandedInMission || e.eventName == ZigEvent.AcceptedMission) { return; }
		}
		
		// Outside mission-bound mode, only UsedJumpDrive and ExitedArea reach the loop.
		if(!destroyAsMissionActor && e.eventName !=  ZigEvent.UsedJumpDrive && e.eventName != ZigEvent.ExitedArea) { return; }

		List<Transform> allChildren	= new List<Transform>();
		bool hide;		CombatUnit unit;		DestroyMethod destroyAs = DestroyMethod.Cleanup;
		
		// The children are copied out first so that destroying them does not disturb the
		// enumeration of the transform.
		foreach(Transform child in transform)
		{
			allChildren.Add(child);
		}
	
		foreach(Transform child in allChildren)
		{
			hide	= !child.gameObject.active;
		
			// Inactive children are switched on for the destroy call and switched off again
			// afterwards.
			if(hide) { child.gameObject.active = true; }
			
			unit	= child.GetComponent<CombatUnit>();
			
			destroyAs	= !unit ? DestroyMethod.Cleanup : DestroyMethod.Unit;
		
			Zigfrak.DestroyWithMethod(child.gameObject, destroyAs);
			
			if(hide) { child.gameObject.active = false; }
		}
	
		allChildren.Clear();		allChildren	= null;
	}
	
}
