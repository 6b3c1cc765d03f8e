using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Pulls nearby free-moving, tractorable, non-mission pickups toward this object using a constant
/// force.
/// </summary>
[Serializable]
public class PickupAttractor : MonoBehaviour
{
	public float gravity = 5000f;
	public float radius = 5000f;

	private Collider[] colliders;
	private float rescanTime;

	// optional filter: when set, only pickups with this name are attracted
	public string pickupName = string.Empty;

	public virtual void FixedUpdate()
	{
		Collider col = null;

		// check for colliders within radius meters of the object (the player object)
		if (Time.time > rescanTime && Zigfrak.game) {
			List<Collider> array = new List<Collider>(Physics.OverlapSphere(this.transform.position, radius, Zigfrak.game.mainCamera.cullingMask));

			// Loops over a copy so that removing entries from the list does not break the
			// enumeration.
			foreach (Collider col_ in array.GetRange(0, array.Count)) {
				// if not for this pickup, skip it
				if (pickupName != string.Empty && col_.name != pickupName) {
					array.Remove(col_);
					continue;
				}

				// this is a proximity trigger; it doesn't do any work besides look for a player, etc
				if (!col_.rigidbody || col_.rigidbody.isKinematic) {
					array.Remove(col_);
					continue;
				}

				Pickup pickup = col_.GetComponent<Pickup>();
				if (!pickup || !pickup.tractorable || pickup.isLootForMission) {
					array.Remove(col_);
					continue;
				}
			}

			// add the colliders that are pickups only
			colliders = array.ToArray();
			// Between rescans the cached colliders may go stale; the null and active checks below
			// cover pickups that were recycled in the meantime.
			rescanTime = Time.time + 1.25f;
		}

		if (colliders == null || colliders.Length == 0) return;

		foreach (Collider collider in colliders) {
			col = collider;

			if (col == null || !col.gameObject.active) continue;

			// don't do physics unless you have a rigidbody
			if (!col.rigidbody) continue;

			Vector3 relativePosition = this.transform.position - col.transform.position;
			relativePosition.Normalize();
			// The force is normalized, so the pull is the same at every distance inside the
			// radius.
			col.rigidbody.AddForce(relativePosition * gravity);
		}
	}
}
