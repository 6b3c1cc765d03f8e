/*
 * Subscribes its GameObject to one event. When that event's obj1 is this object, it starts a jump
 * to the configured galaxy and target once any map loading ends. An origin can be saved in static
 * fields shared by all instances, so an instance with returnToOrigin jumps back there. Jumps are
 * skipped while any listed mission is active, or when the player is already at the target.
 */
using System;
using Boo.Lang.Runtime;
using UnityEngine;
using UnityScript.Lang;
using System.Collections;

[Serializable]
public class JumpOnEvent : MonoBehaviour {
	public ZigEvent eventName;
	public GalaxyName galaxyName;
	public string targetName;
	public bool rememberOrigin;
	public bool returnToOrigin;
	public Mission[] disableDuringMissions;
	public bool requireNameOnly;
	private static GalaxyName returnGalaxyName;
	private static string returnTargetName;
	
	public void Awake()
	{
		Zigfrak.Sub(eventName, gameObject);
	}
	
	public void OnEvent(RegistrarEvent ev)
	{
		ZigEvent theEvent = ev.eventName;
		// Other events delivered to this object are ignored.
		if (!(theEvent ==  eventName)) return;
		if (!ev.obj1) return;
		if (disableDuringMissions != null && 0 < disableDuringMissions.Length)
		{
			foreach (Mission mis in disableDuringMissions)
			{
				if (Inventory.IsPlayerOnMission(mis))
				{
					return;
				}
			}
		}
		GameObject obj1 = ev.obj1;
		// With requireNameOnly, any object with the same name matches, not just this transform.
		if (requireNameOnly) {
			if (!obj1 || !(obj1.transform.name == this.transform.name)) return;
		} else if (!(obj1.transform == this.transform)) return;
		if (returnToOrigin && !string.IsNullOrEmpty(returnTargetName))
		{
			// This overwrites the instance's own fields, so later events keep using the
			// returned-to destination.
			galaxyName = returnGalaxyName;
			targetName = returnTargetName;
		}
		if (Zigfrak.currentGalaxy == galaxyName && PositionManager.current.lastTarget && targetName == PositionManager.current.lastTarget.name) return;
		// The origin comes from the current target if there is one. Otherwise it comes from the
		// saved location for the current slot, and failing that, from a fixed default.
		if (rememberOrigin) if (PositionManager.current.lastTarget != null) {
			returnGalaxyName = Zigfrak.currentGalaxy;
			returnTargetName = PositionManager.current.lastTarget.name;
		} else if (PlayerPrefs.HasKey("player." + Zigfrak.currentSlot + ".location") && PlayerPrefs.HasKey("player." + Zigfrak.currentSlot + ".galaxy")) {
			returnGalaxyName = (GalaxyName)PlayerPrefs.GetInt("player." + Zigfrak.currentSlot + ".galaxy");
			returnTargetName = PlayerPrefs.GetString("player." + Zigfrak.currentSlot + ".location");
		} else {
			returnGalaxyName = GalaxyName.Nautilus;
			returnTargetName = "Beta Station";
		}
		// Running the coroutine on PositionManager.current ties its lifetime to that object rather
		// than to this one.
		PositionManager.current.StartCoroutine(DoJump(galaxyName, targetName));
	}
	
	public static IEnumerator DoJump (GalaxyName galaxyName, string targetName)
	{
		// Waits one frame, then checks loadingMap once per frame until it is false before jumping.
		yield return null;
		while (true) {
			 if (PositionManager.loadingMap)
			{
				yield return null;
			} else {
				break;
			}
		} 
		PositionManager.JumpToTarget(galaxyName, targetName);
	}
}
