/*
 * Pulls a chosen object toward its owner with physics force. Awake subscribes to item-use and
 * click events, and OnEvent picks a target: a clicked pickup or interactable, or, for NPC owners
 * and auto mode, a pickup found by name, by resource type or at random, followed by the docking,
 * combat or disabled target. OnEvent then calls SetEngaged, which gates engagement through CanUse.
 * FixedUpdate pushes the target every physics step until it disappears, the cooldown ends, or a
 * listed mission is active. The target, pickup, engaged and unit fields are shared by these
 * methods; unit is only assigned in OnEvent and CanUse reads it, so engagement has to come through
 * OnEvent first.
 */
using System;
using UnityEngine;

[Serializable]
public class TractorEffect : MonoBehaviour {
	public Item item;
	public bool forward = true;
	/// <summary>
	/// Offset along the owner's forward axis for the pull point when the target is not a pickup;
	/// forward set to false places that point behind the owner instead.
	/// </summary>
	public float distance = 1250.0F;
	/// <summary>
	/// Pull strength; FixedUpdate multiplies it by the target's mass, so heavy and light objects
	/// are accelerated alike.
	/// </summary>
	public float force = 1250.0F;
	public Transform target;
	public bool engaged;

	/// <summary>
	/// Set only when the target is a Pickup; it switches FixedUpdate to the pickup pull mode and is
	/// cleared on every disengage.
	/// </summary>
	Pickup pickup;

	public TractorTarget tractorTarget;
	public string requireTargetName;
	public ResourceType requireResourceType;

	public bool playerOnly;
	public bool cooldownOnDisengage;
	public bool disengageOnCooldown;
	public int maxDistance = 50000;
	public static Transform npcLootTarget;
	public bool allowAutoForPlayer;
	public bool isDeluxe;

	/// <summary>
	/// The owner's CombatUnit, cached in OnEvent before any SetEngaged call; CanUse and the
	/// docking, combat and disabled searches all read it.
	/// </summary>
	CombatUnit unit;
	public bool unstealthOnUse;

	/// <summary>
	/// While the player is on any of these missions, both OnEvent and FixedUpdate drop the target
	/// and start the cooldown instead of tractoring.
	/// </summary>
	public Mission[] disengageDuringMissions;

	public Beam beamPrefab;
	Beam beam;

	/// <summary>
	/// The optional beam is spawned as a child at the local origin so it moves with the emitter;
	/// FixedUpdate keeps its target in step with this one.
	/// </summary>
	public void Awake() {
		if(beamPrefab) {
			beam = (Beam)Instantiate(beamPrefab, transform.position, Quaternion.identity);
			beam.transform.parent = transform;
			beam.transform.localPosition = Vector3.zero;
		}
		// Registers this object for both of the events that OnEvent handles.
		Zigfrak.Sub(ZigEvent.UsedItem, gameObject);
		Zigfrak.Sub(ZigEvent.ClickedPrefab, gameObject);
	}

	/// <summary>
	/// Tests range, docking, disability, stealth and line of sight in that order, and returns true
	/// only if all of them pass; messages and error sounds are given only when the player owns the
	/// item. Needs target and unit set. With maxDistance 50000, a target 60000 away fails at the
	/// first check.
	/// </summary>
	public bool CanUse() {
		var range = Vector3.Distance(transform.position, target.position);
		if (range > maxDistance) {
			if(item.owner == Zigfrak.player && !allowAutoForPlayer) {
				Zigfrak.game.cameraController.audio.PlayOneShot(Zigfrak.game.errorSound);
				StatusConsole.Write(target.name + " is out of tractor range (" + TargetAcquireUI.ShortNumber(maxDistance) + ")", Zigfrak.game.red);
			}
		} else if (tractorTarget != TractorTarget.Docking && unit.dock.dockingState == DockingState.Docked) {
			if(item.owner == Zigfrak.player) {
				item.IssueUsedWhileDockedWarning();
				Zigfrak.game.cameraController.audio.PlayOneShot(Zigfrak.game.errorSound);
			}
		} else if (unit.td.IsUnitDisabled()) {
			if(item.owner == Zigfrak.player) {
				StatusConsole.Write("Can't engage tractor while disabled.", Zigfrak.game.red);
				Zigfrak.game.cameraController.audio.PlayOneShot(Zigfrak.game.errorSound);
			}
		} else {
			// Stealth is either dropped automatically when unstealthOnUse is set or blocks the
			// tractor; only the blocking case disengages here.
			if(unit.thrust && unit.thrust.stealth && unit.thrust.stealth.engaged) {
				if(unstealthOnUse)
					unit.thrust.stealth.SetEngaged(false);
				else {
					if(item.owner == Zigfrak.player) {
						StatusConsole.Write("Can't engage tractor while stealthed.", Zigfrak.game.red);
						Zigfrak.game.cameraController.audio.PlayOneShot(Zigfrak.game.errorSound);
					}
					SetEngaged(false);
					return false;
				}
			}
			if(!Guidance.HaveLineOfSight(item.owner, target, null)) {
				if(item.owner == Zigfrak.player) {
					StatusConsole.Write("Missing line of sight to " + target.name, Zigfrak.game.red);
					Zigfrak.game.cameraController.audio.PlayOneShot(Zigfrak.game.errorSound);
				}
			} else
				return true;
		}
		return false;
	}

	/// <summary>
	/// Engaging records the use time and marks the player's item yellow. A refusal or a request to
	/// stop clears target and pickup, then starts or clears the cooldown according to
	/// cooldownOnDisengage.
	/// </summary>
	public void SetEngaged(bool @bool) {
		if(!Zigfrak.game)
			return;

		if(@bool && target && CanUse()) {
			item.SetLastUsedTime();
			if(item.owner == Zigfrak.player) {
				Zigfrak.game.cameraController.audio.PlayOneShot(Zigfrak.game.mouseDownBeep);
				item.borderColor = Zigfrak.game.yellow;
			}
		} else {
			target = null;
			pickup = null;
			if(cooldownOnDisengage)
				item.SetLastUsedTime();
			else
				item.ClearLastUsedTime();
			item.borderColor = Color.white;
		}

		// engaged takes the requested value even when CanUse refused; target is null in that case,
		// so FixedUpdate's missing-target check switches it back off.
		engaged = @bool;

	}

	public void OnEvent(RegistrarEvent @event) {
		if(!item || !item.owner)
			return;

		if(!item.InRequiredArea())
			return;

		if(!@event.obj1)
			return;

		if(@event.eventName == ZigEvent.SharedCooldown)
			return;

		if(disengageDuringMissions != null && disengageDuringMissions.Length != 0)
			foreach(Mission mis in disengageDuringMissions) {
				if(mis == null)
					continue;
				if(!Inventory.IsPlayerOnMission(mis))
					continue;
				if(target != null) target = null;
				if(beam && beam.target != null) beam.target = null;
				engaged = false;
				item.SetLastUsedTime();
				return;
			}

		Transform clickedObject = null;

		// Clicks only count for player-owned tractors without auto mode, and they must match
		// requireTargetName when it is set; UsedItem only counts for this item.
		switch(@event.eventName) {
			case ZigEvent.ClickedPrefab:
				if(item.owner != Zigfrak.player)
					return;
				if(allowAutoForPlayer)
					return;
				clickedObject = @event.obj1.transform;
				if(!string.IsNullOrEmpty(requireTargetName) && requireTargetName != string.Empty && requireTargetName != clickedObject.name)
					return;
				break;
			case ZigEvent.UsedItem:
				if(@event.obj1.transform != transform)
					return;
				break;
			default:
				return;
		}

		// While engaged, clicking the current target or using the item again works as a toggle and
		// disengages.
		if(engaged) {
			if(clickedObject == target || @event.obj1.transform == transform) {
				SetEngaged(false);
				if(item.owner == Zigfrak.player)
					Zigfrak.game.cameraController.audio.PlayOneShot(Zigfrak.game.errorSound);

				return;
			}
		}
		// Cached here so that CanUse, reached through SetEngaged below, can read the owner's
		// docking, disabled and stealth state.
		unit = item.owner.GetComponent<CombatUnit>();
		// A clicked pickup is taken only if it is tractorable; otherwise the player is told so and
		// the tractor disengages.
		if(clickedObject)
			if(tractorTarget == TractorTarget.None || tractorTarget == TractorTarget.Pickup || tractorTarget == TractorTarget.Resource) {
				var pickup = @event.obj1.GetComponent<Pickup>();
				if(pickup) {
					if(pickup.tractorable) {
						this.pickup = pickup;
						target = clickedObject;
						SetEngaged(true);
						return;
					} else {
						Zigfrak.game.cameraController.audio.PlayOneShot(Zigfrak.game.errorSound);
						StatusConsole.Write(pickup.name + " may not be tractored.", Zigfrak.game.red);
						SetEngaged(false);
						return;
					}
				}
			}
		if(clickedObject)
			if(tractorTarget == TractorTarget.None || tractorTarget == TractorTarget.Interact) {
				var interactable = clickedObject.GetComponent<Interactable>();
				if(interactable) {
					target = clickedObject;
					SetEngaged(true);
					return;
				}
			}
		// Automatic selection only runs on a fresh UsedItem. Player-owned items without
		// allowAutoForPlayer skip the pickup search and go straight to the docking, combat and
		// disabled targets.
		if(engaged)
			return;
		if(@event.eventName != ZigEvent.UsedItem)
			return;
		if(item.owner != Zigfrak.player || allowAutoForPlayer)
			if(tractorTarget == TractorTarget.None || tractorTarget == TractorTarget.Pickup || tractorTarget == TractorTarget.Resource) {
				// Pickups are chosen by requireTargetName, else by requireResourceType, else at
				// random; a failed name or type search disengages and clears the cooldown.
				if(!string.IsNullOrEmpty(requireTargetName) && requireTargetName != string.Empty) {
					pickup = GetPickupByName(requireTargetName);
					if(!pickup) {
						SetEngaged(false);
						item.ClearLastUsedTime();
						return;
					}
				} else if(requireResourceType != ResourceType.None) {
					pickup = GetPickupByResourceType();
					if(!pickup) {
						SetEngaged(false);
						item.ClearLastUsedTime();
						return;
					}
				} else
					pickup = RandomPickup();
				if(pickup) {
					// Resource-only tractors reject a pickup whose item is not a resource of the
					// required type.
					if(tractorTarget == TractorTarget.Resource) {
						if(pickup.item.type != ItemType.Resource) {
							SetEngaged(false);
							return;
						}
						if(requireResourceType != ResourceType.None && pickup.item.resourceType != requireResourceType) {
							SetEngaged(false);
							return;
						}
					}
					target = pickup.transform;
					SetEngaged(true);
					return;
				} else {
					SetEngaged(false);
					return;
				}
			}
		// Try to find a docking target
		if(tractorTarget == TractorTarget.None || tractorTarget == TractorTarget.Docking)
			if(unit.dock.dockingState == DockingState.Docking && unit.ta.dockingTarget)
				if(string.IsNullOrEmpty(requireTargetName) || requireTargetName == string.Empty || requireTargetName == unit.ta.dockingTarget.name) {
					// Taken only while the owner is mid-docking, and only if requireTargetName is
					// empty or matches the docking target's name.
					target = unit.ta.dockingTarget;
					SetEngaged(true);
					return;
				}
		// Try enemy target
		if(tractorTarget == TractorTarget.None || tractorTarget == TractorTarget.Hostile)
			if(unit.ta.combatTarget)
				if(string.IsNullOrEmpty(requireTargetName) || requireTargetName == string.Empty || requireTargetName == unit.ta.combatTarget.name) {
					target = unit.ta.combatTarget;
					SetEngaged(true);
					return;
				}
		// Try disabled target
		if(tractorTarget == TractorTarget.None || tractorTarget == TractorTarget.Disabled)
			if(unit.ta.target)
				if(string.IsNullOrEmpty(requireTargetName) || requireTargetName == string.Empty || requireTargetName == unit.ta.target.name) {
					// The selected target is towed only if it is a CombatUnit that is currently
					// disabled; otherwise the player is told it can't be towed.
					var towedUnit = unit.ta.target.GetComponent<CombatUnit>();
					if(towedUnit && towedUnit.td.IsUnitDisabled()) {
						target = unit.ta.target;
						SetEngaged(true);
					} else {
						if(item.owner == Zigfrak.player)
							StatusConsole.Write(unit.ta.target.name + " can't be towed right now.");
						SetEngaged(false);
					}
				}
	}

	public void Disengage() {
		target = null;
		SetEngaged(false);
	}

	/// <summary>
	/// Makes a single random draw from TargetAcquire.pickups; a draw that has no item, is a debuff
	/// or is not tractorable yields null rather than a retry. Mission loot is refused to NPC owners
	/// unless the item allows NPC tractoring.
	/// </summary>
	public Pickup RandomPickup() {
		int count = TargetAcquire.pickups.Count;
		if(count == 0)
			return null;
		
		int num = UnityEngine.Random.Range(0, count);
		Pickup pickup = TargetAcquire.pickups[num];
		if(!pickup.item || pickup.item.isDebuff) {
			return null;
		}
		if(!pickup.item.allowNpcTractor &&
			(!!pickup.isLootForMission || !!pickup.item.involvesMission)) {
			if(item.owner != Zigfrak.player)
				return null;
		}
		return !pickup.tractorable ? null : pickup;
	}

	/// <summary>
	/// Returns the first active pickup whose name matches exactly, or null when none does.
	/// </summary>
	public Pickup GetPickupByName(string pickupName) {
		Pickup result = null;
		foreach (Pickup current in TargetAcquire.pickups) {
			if (current == null || !current.gameObject.active) {
				continue;
			}
			if (current.name != pickupName) {
				continue;
			}
			result = current;
			break;
		}
		return result;
	}

	/// <summary>
	/// Returns the first active resource pickup of requireResourceType, or null when none does.
	/// </summary>
	public Pickup GetPickupByResourceType() {
		Pickup result = null;
		foreach (Pickup current in TargetAcquire.pickups) {
			if (current == null || !current.gameObject.active || current.item == null) {
				continue;
			}
			if (current.item.type != ItemType.Resource) {
				continue;
			}
			if (current.item.resourceType != this.requireResourceType) {
				continue;
			}
			result = current;
			break;
		}
		return result;
	}

	public void FixedUpdate() {
		if(!item.owner)
			return;
		if(playerOnly && item.owner != Zigfrak.player)
			return;

		if(disengageDuringMissions != null && disengageDuringMissions.Length != 0)
			foreach(Mission mis in disengageDuringMissions) {
				if(mis == null)
					continue;
				if(!Inventory.IsPlayerOnMission(mis))
					continue;
				if(target != null) target = null;
				if(beam && beam.target != null) beam.target = null;
				engaged = false;
				item.SetLastUsedTime();
				return;
			}

		// Keeps the beam aimed at the current target, including null after a disengage.
		if(beam && beam.target != target)
			beam.target = target;
		// With disengageOnCooldown, the end of the cooldown drops the target, and the check below
		// then calls SetEngaged(false).
		if(target && target.gameObject.active && disengageOnCooldown && item.IsCooldownOver())
			target = null;
		if(engaged) {
			if(!target || !target.gameObject.active) {
				SetEngaged(false);
				return;
			}
		}
		if(!engaged)
			return;

		var pos = Vector3.zero;

		// Non-pickup targets are pulled to a point distance units in front of (or behind) the
		// owner; pickups are pulled toward the emitter itself.
		if(!pickup) {
			pos = item.owner.forward;
			pos *= distance;
			if(!forward)
				pos *= -1;
		}

		// Adding the owner's velocity leads the pull point by one second of motion; the heading
		// below leads the target's position the same way.
		var tracPoint = transform.position + item.owner.rigidbody.velocity + pos;

		var range = Vector3.Distance(tracPoint, target.position);
		// Inside 125 units (2500 for docking) no force is applied, leaving the target to drift
		// there.
		var minRange = 125;
		if(tractorTarget == TractorTarget.Docking)
			minRange = 2500;
		if(range < minRange)
			return;

		var heading = tracPoint - (target.position + target.rigidbody.velocity);
		heading.Normalize();
		// Example: with force 1250, a non-pickup target at range 3000 gets 1250, while a pickup at
		// range 3000 gets 3000, because pickups within 5000 are pulled with a force equal to their
		// range, which shrinks as they close in.
		var setForce = range >= 50 ? force : range;

		if(pickup && range <= 5000)
			setForce = range;

		heading *= setForce;

		// Scaling by mass makes the resulting acceleration equal the heading vector whatever the
		// target's mass.
		target.rigidbody.AddForce(heading * target.rigidbody.mass);

		// Deluxe pickup tractors also pull every other Pickup within 5000 units of the target
		// toward the target's predicted position, using the same force.
		if(pickup && isDeluxe) {
			var colliders = Physics.OverlapSphere(target.position, 5000.0F, Zigfrak.game.mainCamera.cullingMask);
			foreach(var col in colliders) {
				if(col.transform == target.transform) {
					continue;
				}

				var pu = col.GetComponent<Pickup>();
				if(!pu) {
					continue;
				}

				heading = target.position + target.rigidbody.velocity - col.transform.position;
				heading.Normalize();
				heading *= setForce;

				col.rigidbody.AddForce(heading * col.rigidbody.mass);
			}
		}
	}
}
