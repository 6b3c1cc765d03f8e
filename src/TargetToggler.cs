/*
 * Switches who controls a ship's child gunners: the player, the ship's own target acquirer, or a
 * separate acquirer per gunner for siege fire. Each method records the mode in gunnerState, then
 * walks every Gunner under this object and rewires its parentTA, autofire and gunnerState. Gunners
 * whose port class differs are skipped, unless None is passed. A false return means the
 * precondition failed and nothing was changed.
 */
using UnityEngine;

[System.Serializable]
public class TargetToggler : MonoBehaviour {

	public GunnerState gunnerState;
	
	public virtual bool SetGunsToPlayer(WeaponPortClass portClass)
	{
		// Only the player's own ship can be handed to the player; any other ship returns false
		// before any state changes.
		if (transform != Zigfrak.player) {
			return false;
		}
		Zigfrak.playerTA.autoAcquire = false;
		this.gunnerState = GunnerState.Player;
		foreach (Gunner g in GetComponentsInChildren(typeof(Gunner))) {
			if (portClass != WeaponPortClass.None && g.port.portClass != portClass) {
				continue;
			}
			g.parentTA = Zigfrak.playerTA;
			g.autofire = false;
			g.gunnerState = GunnerState.Player;
		}
		return true;
	}
	
	public virtual bool SetGunsToSingleAI(WeaponPortClass portClass)
	{
		// Check
		TargetAcquire ta = (TargetAcquire)transform.GetComponent(typeof(TargetAcquire));
		if (!ta) {
			return false;
		}
		this.gunnerState = GunnerState.Single;
		ta.autoAcquire = true;
		ta.useDealerTarget = true;
		foreach (Gunner g in GetComponentsInChildren(typeof(Gunner))) {
			if (portClass != WeaponPortClass.None && g.port.portClass != portClass) {
				continue;
			}
			g.parentTA = ta;
			g.autofire = true;
			g.gunnerState = GunnerState.Single;
		}
		return true;
	}
	
	public virtual bool SetGunsToSiegeAI(WeaponPortClass portClass)
	{
		// Check
		TargetAcquire ta = (TargetAcquire)transform.GetComponent(typeof(TargetAcquire));
		if (!ta) {
			return false;
		}
		this.gunnerState = GunnerState.Siege;
		foreach (Gunner g in GetComponentsInChildren(typeof(Gunner))) {
			if (!g.port) Debug.LogWarning("WTF No port for " + g.name);
			if (portClass != WeaponPortClass.None && g.port.portClass != portClass) {
				continue;
			}
			g.autofire = true;
			// Create an TA to track each gunner's target
			TargetAcquire tointer = (TargetAcquire)g.GetComponent(typeof(TargetAcquire));
			// Reusing an acquirer already on the gunner keeps repeated siege calls from stacking
			// extra components.
			if (tointer == null)
				tointer = (TargetAcquire)g.gameObject.AddComponent(typeof(TargetAcquire));
			// The gunner's acquirer copies the ship's faction and flags, so each gunner judges
			// targets as the ship would.
			tointer.faction = ta.faction;
			tointer.isDummy = ta.isDummy;
			tointer.isImposter = ta.isImposter;
			tointer.isStation = ta.isStation;
			tointer.targetPref = TargetPref.Angle;
			tointer.autoAcquire = true;
			tointer.useDealerTarget = false;
			tointer.shortAttentionSpan = true;
			// Assign the gunner's parent to the temp target
			g.parentTA = tointer;
			// Tell the gunner to not aim directly, but rather to lead the target
			g.gunnerState = GunnerState.Siege;

		}
		return true;
	}
}
