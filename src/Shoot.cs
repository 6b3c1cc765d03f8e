/*
 * Fires the player's weapons on a key press, limited to one port class, where None means every
 * non-drone port. It first checks the inventory's ports and warns about empty ones. It then picks
 * a combat target if none is set. Last, it pulls the trigger on each matching gunner that is off
 * cooldown and can see its own target. All warnings share one static throttle.
 */
using UnityEngine;

[System.Serializable]
public class Shoot : MonoBehaviour {
	/// <summary>
	/// Shared by every Shoot instance: a warning shows only once Time.time passes this value, which
	/// then moves 5 seconds ahead, so a warning at 10 silences all others until 15.
	/// </summary>
	private static float nextMessage;
	
	//==============================//
	
	public WeaponPortClass	portClass;
	
	//==============================//
	
	public void OnKeypress() {
		var zf = Zigfrak.game;
		var player = Zigfrak.player;
		if (!player)
			return;
		if (Zigfrak.playerInventory.weaponPorts == null)
			return;
		
		var ta = Zigfrak.playerTA;
		if (!ta)
			return;
		
		var foundOne = false;
		
        // Checking if player has any weapon port to fire at
		foreach (WeaponPort weaponPort in Zigfrak.playerInventory.weaponPorts) {
			// A specific class matches only ports of that class; None matches every port except
			// drones, and the gunner loop below uses the same rule.
			if (portClass != WeaponPortClass.None && weaponPort.portClass != portClass) {
			    continue;
			}	
			if (portClass == WeaponPortClass.None && weaponPort.portClass == WeaponPortClass.Drone) {
			    continue;
			}
			
			foundOne = true;
			// No weapon equipped, nag the player:
			if (!weaponPort.item && !weaponPort.FindWeapon() && portClass != WeaponPortClass.None && Time.time > nextMessage) {
				nextMessage = Time.time + 5;
				StatusConsole.Write("No " + weaponPort.techType + " weapons available for " + weaponPort.portClass + " port");
			}
		}
		if (!foundOne) {
			if (Time.time > nextMessage) {
				nextMessage = Time.time + 5;
				if (portClass == WeaponPortClass.None)
					StatusConsole.Write("No weapon ports available");
				else
					StatusConsole.Write("No " + portClass + " weapon ports available");
			}
			return;
		}
		
		// Ready to acquire a combat target?:
		if (!ta.combatTarget && TargetBox.current && TargetBox.current.targets != null && TargetBox.current.targets.Length > 0)
            ta.NextTarget();

		if (!ta.combatTarget) {
			if (Time.time > nextMessage) {
				nextMessage = Time.time + 5;
				StatusConsole.Write("You have no combat target.");
			}
			return;
		}

        // Shooting one or more weapons at the combat target: 
        foreach (Gunner gunner in player.GetComponentsInChildren<Gunner>()) {
			if (!gunner) {
				continue;
			}	
			if (portClass != WeaponPortClass.None && gunner.port.portClass != portClass) {
			    continue;
			}	
			if (portClass == WeaponPortClass.None && gunner.port.portClass == WeaponPortClass.Drone) {
			    continue;
			}

			if (Time.time < gunner.nextBlast) {
				continue;
			}	

            // Gunners without a target of their own, or without line of sight to it, are skipped
            // and not switched off.
            if (gunner.target) {
                if (!Guidance.HaveLineOfSight(gunner.transform, gunner.target, Zigfrak.player)) {
                    continue;
                }
			    gunner.isOn = true;
			    gunner.triggerDown = true;
            }
		}
	}
}
