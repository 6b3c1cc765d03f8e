using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Polls every 0.125 s whether the unit counts as disabled and switches its systems off or back on.
/// </summary>
[System.Serializable]
public class UnitDisabler : MonoBehaviour {

	CombatUnit unit;
	TakeDamage takeDamage;
	Guidance guidance;
	Autopilot autopilot;
	VectorThrust vectorThrust;
	List<Gunner> gunners;
	Dock dock;
	
	Rigidbody myBody;
	
	bool isDisabled;
	
	public virtual void Awake () {
		myBody = transform.rigidbody;
		
		// Without a CombatUnit every other field stays null and the poll below returns at once.
		unit = (CombatUnit)GetComponent(typeof(CombatUnit));
		// This only works for units
		if (!unit)
			return;
			
		takeDamage = unit.td;
		guidance = unit.guidance;
		vectorThrust = unit.thrust;
		dock = unit.dock;
		
		// Some units don't have ports
		Refresh();
	}
	
	public virtual void OnEvent (RegistrarEvent @event)
	{
		if (@event.eventName == ZigEvent.EquippedItem) {
			Refresh();
		}
	}
	
	public virtual void Refresh () {
		if (!unit || !unit.inventory || unit.inventory.weaponPorts == null)
			return;
		
		// Deferring this allows autopilots to react to changing disablement conditions caused by changes in scale
		// Necessary for station NPC ships, because we switch off their autopilots when they're docked
		if (!autopilot)
			autopilot = unit.autopilot;
		
		// Rebuilt from the current ports each time so swapped weapons are picked up.
		if (gunners != null) gunners.Clear(); else gunners = new List<Gunner>();
		foreach (WeaponPort port in unit.inventory.weaponPorts) {
			if (!port.instance) {
				continue;
			}
			Gunner gunner = (Gunner)port.instance.GetComponent(typeof(Gunner));
			if (gunner) gunners.Add(gunner);
		}
	}
	
	public virtual void OnEnable ()
	{
		StartCoroutine(SlowUpdate());
	}

	IEnumerator SlowUpdate() {
		while (true) {
			yield return new WaitForSeconds(0.125f);
			_SlowUpdate();
		}
	}
	
	void _SlowUpdate () {
		// Can die between checks, just stop checking.
		if (!unit || !unit.gameObject.active)
			return;		
			
		// Ship can change state on frames where it has no gun.
		// We'll send the signal again later if we get it wrong.
		bool newState = takeDamage.IsUnitDisabled();
		Refresh();
			
		// Acts only on a change of state, so each message and fader flash happens once per
		// transition.
		if (newState && !isDisabled) {
			DisableUnit(true);
			enabled = true;
		} else if (!newState && isDisabled) {
			EnableUnit();
		}
	}
	
	public virtual void DisableUnit (bool withMessage)
	{
		foreach (Transform child in transform)
		{
			// Stations keep their weapon ports active while disabled.
			if (dock && dock.isStation && child.GetComponent(typeof(WeaponPort)))
				continue;
			// Item children are never deactivated.
			if (!child.GetComponent(typeof(Item)))
				child.gameObject.SetActiveRecursively(false);
		}
		// Make sure AI ships are free again when player gets docked
		if (guidance) guidance.enabled = false;
		if (autopilot) autopilot.engaged = false;
		if (vectorThrust) vectorThrust.enabled = false;
		if ((!dock || !dock.isStation) && gunners != null) {
			foreach (Gunner gunner in gunners) {
				if (!gunner)
					continue;
				gunner.enabled = false;
			}
		}
		if (myBody)
			myBody.freezeRotation = false;
		
		isDisabled = true;
		
		if (Zigfrak.player == transform) {
			if (withMessage) {
				if (dock && dock.dockingState == DockingState.Docked) {
					Zigfrak.game.positionManager.fader.color = Color.black;
					SubtitleConsole.Write("Docked with "+dock.targetDock.name, Zigfrak.game.cyan);
				} else {
					Zigfrak.game.positionManager.fader.color = Zigfrak.game.red;
					SubtitleConsole.isAlert = true;
					SubtitleConsole.Write ("Your ship has been disabled", Zigfrak.game.red);
				}
				Zigfrak.game.positionManager.fader.alpha = 1;
			}
		}
		
		// Lets any child component drop its current engagement; none is required to listen.
		gameObject.BroadcastMessage("Disengage", SendMessageOptions.DontRequireReceiver);
	}
	
	public virtual void EnableUnit ()
	{
		// Restore all of my game objects
		transform.gameObject.SetActiveRecursively(true);
		
		// In case ports have changed
		Refresh();
		
		// Ungag my docking computer
		if (dock && dock.dockingState != DockingState.None) {
			// Cancels any docking in progress or completed so the dock stops holding the ship.
			dock.Nevermind();
		}
		
		if (autopilot) {
			// The player's autopilot is left off; AI ships resume flying.
			if (transform == Zigfrak.player) {
				autopilot.engaged = false;
			} else {
				autopilot.engaged = true;
			}
		}
		if (guidance) guidance.enabled = true;
		if (vectorThrust) vectorThrust.enabled = true;
		if (gunners != null) foreach (Gunner gunner in gunners) {
			if (!gunner)
				continue;
			gunner.enabled = true;
		}
		
		// Restore my targetability
		TargetAcquire ta = (TargetAcquire)GetComponent(typeof(TargetAcquire));
		// Assumes a TargetAcquire on this object.
		ta.targetable = true;
		
		if (myBody)
			myBody.freezeRotation = true;

		isDisabled = false;

		if (Zigfrak.game && Zigfrak.player == transform) // if system power restored
		SubtitleConsole.Write("Ship systems back online", Zigfrak.game.green);
	}
	
	/// <summary>
	/// Brings the unit back for something else to steer: guns work but guidance and any AI
	/// autopilot stay off.
	/// </summary>
	public virtual void EnableAsSlave ()
	{
		transform.gameObject.SetActiveRecursively(true);
		Refresh();
		if (guidance) guidance.enabled = false; //Stop it from trying to "fly" anywhere
		if (autopilot && transform != Zigfrak.player) autopilot.engaged = false;
		if (gunners != null) foreach (Gunner gunner in gunners) {
			if (!gunner)
				continue;
			gunner.enabled = true;
		}
		isDisabled = false;
		TargetAcquire ta = (TargetAcquire)GetComponent(typeof(TargetAcquire));
		ta.targetable = true;
	}
}
