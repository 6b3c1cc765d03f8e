/*
 * Runs a two-sided docking handshake between units, driven each physics step by FixedUpdate. Knock
 * picks a partner through AssignDockingTarget, sets both docks to Initiating and makes the caller
 * the master and the partner the slave. FixedUpdate then calls Initiate, which sets the Docking
 * state, and later SetDocked once the units are close and slow, the player's timer runs out, or a
 * collision is seen. The master snaps itself next to the partner and may lock them together with a
 * joint, then calls the partner's SetDocked. SetUndocked undoes both sides the same way: the
 * master marks the partner as slave and undocks it. Each side points at the other through its
 * ta.dockingTarget.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class Dock : MonoBehaviour {
	
	/// <summary>
	/// The partner's Dock. It is set by Knock, Initiate and SetDocked, and cleared in SetUndocked.
	/// </summary>
	public Dock targetDock;
	public TargetAcquire ta;
	public Inventory inventory;
	public bool isStation;
	public DockingState dockingState;
	/// <summary>
	/// True for the side that was approached. A slave skips positioning, the joint and the
	/// Disengage broadcast, because the master does that work for both sides.
	/// </summary>
	public bool isSlave;
	/// <summary>
	/// Holds the targetable flag saved in SetDocked. SetUndocked restores it, since docking with a
	/// station makes this unit untargetable.
	/// </summary>
	public bool wasTargetable;
	/// <summary>
	/// The unit that asked to dock through KnockPolitely. The player's dock stays in Confirming
	/// while this is set.
	/// </summary>
	public CombatUnit requestor;
	/// <summary>
	/// Must be assigned through SetCombatUnit before Start, which reads its ta and autopilot. Most
	/// other methods fetch these again from it if they are missing.
	/// </summary>
	private CombatUnit unit;
	
	private VelocityCalculator calculator;
	
	private TargetAcquire targetTA;
	
	private Autopilot autopilot;
	
	private const string defaultUISet = "UIElementSet/Default";
	private const string approvedString = "Docking Request Approved";
	private const string deniedString = "Docking Request Denied";
	
	private ConfigurableJoint joint;
	
	/// <summary>
	/// A real-time deadline set 30 seconds after Initiate. A non-player master still mid-docking
	/// after it is undocked in FixedUpdate. Zero turns the check off.
	/// </summary>
	private float myDockingTimer;
	/// <summary>
	/// Shared by all docks. Holds the real time the player's approach began, or zero when no player
	/// approach is running; it drives the fade and the forced dock.
	/// </summary>
	private static float dockingTimer;
	
	/// <summary>
	/// Measured in seconds. The fade starts at 5 seconds (maxTravelTime - 1) and the dock is forced
	/// at 6.
	/// </summary>
	private const float maxTravelTime = 6;
	
	/// <summary>
	/// Set by OnCollisionEnter and used up on the next FixedUpdate.
	/// </summary>
	private bool dockNextFrame;
	
	public Dock () {
		dockingState = DockingState.None;
		wasTargetable = true;
	}
	
	public void Start () {
		ta = unit.ta;
		autopilot = unit.autopilot;
		if (autopilot) calculator = autopilot.GetCalculator();
	}
	
	/// <summary>
	/// Moves an Initiating dock into Docking and points the autopilot at the approach. If there is
	/// no target, or the target lacks a TargetAcquire or a Dock, it drops back to None instead.
	/// </summary>
	public void Initiate () {
		
		if (!autopilot) autopilot = unit.autopilot;
		if (!ta) ta = unit.ta;
		
		// Gives the approach a 30-second deadline, which FixedUpdate enforces for non-player
		// masters.
		myDockingTimer = Time.realtimeSinceStartup + 30;
		
		if (!ta.dockingTarget) {
			dockingState = DockingState.None;
			autopilot.behavior = AutopilotBehavior.None;
			return;
		}
		
		targetTA = ta.dockingTarget.GetComponent<TargetAcquire>();
		targetDock = ta.dockingTarget.GetComponent<Dock>();
		
		if (!targetTA || !targetDock) {
			dockingState = DockingState.None;
			if (autopilot) autopilot.behavior = AutopilotBehavior.None;
			return;
		}
		

		dockingState = DockingState.Docking;
		if (autopilot) {
			autopilot.behavior = AutopilotBehavior.Docking;
			autopilot.avoiding = false;
		}
		
		// Only the player's own approach as master starts the shared timer used for the fade and
		// the forced dock.
		if (transform == Zigfrak.player && !isSlave) {
			dockingTimer = Time.realtimeSinceStartup;
		}
		
		if (!isSlave)
			gameObject.BroadcastMessage("Disengage", SendMessageOptions.DontRequireReceiver);
			
		// Runs the unit's delayed item load once, if its mutator items have not yet been added.
		if (unit && !unit.addedMutatorItems)
			unit.DelayedItemLoad();
				
	}
	
	/// <summary>
	/// Completes a dock. On the master it places and joins the ship, then docks the partner as a
	/// slave; on either side it sets Docked, raises the Docked event and clears the current target.
	/// </summary>
	public void SetDocked () {
		
		int dockingFadeDirection = -1;
		
		if (!autopilot) autopilot = unit.autopilot;
		if (!ta) ta = unit.ta;
		
		if (transform == Zigfrak.player) {
			dockingTimer = 0;
			Zigfrak.game.positionManager.fader.fadeDir = dockingFadeDirection;
				
			Zigfrak.game.cameraController.audio.PlayOneShot(Zigfrak.game.dockSound);
		}
		
		// The docking target is checked again at several points below; if it has become null, the
		// dock is abandoned through SetUndocked.
		if (ta.dockingTarget == null) {
			SetUndocked();
			return;
		}
		
		wasTargetable = ta.targetable;
		
		targetTA = ta.dockingTarget.GetComponent<TargetAcquire>();
		targetDock = ta.dockingTarget.GetComponent<Dock>();
		
		if (targetDock) {
			if (targetDock.isStation) ta.targetable = false;
			// If the partner is already docked with some other unit, back out: restore targetable
			// and return to None without any undock work.
			if (targetDock.dockingState == DockingState.Docked && targetDock.ta.dockingTarget != transform) {
				ta.targetable = wasTargetable;
				dockingState = DockingState.None;
				return;
			}
		}
		
		if (ta.dockingTarget == null) {
			SetUndocked();
			return;
		}
		
		if (!isSlave) {
			
			Vector3 myOffset = new Vector3(0, 0, 0);
			
			if (CameraModeToggler.current && transform == Zigfrak.player) {
				CameraModeToggler.current.SetToPlayer(); 
			}
			
			BoxCollider collider = ta.dockingTarget.GetComponent<BoxCollider>();
			BoxCollider myCollider = GetComponent<BoxCollider>();
			
			if (collider && myCollider) {
				// Stacks the two boxes along the target's up axis, using half of each scaled
				// height plus a small margin (0.51). For example, a target box of y=10 at scale 1
				// and our box of y=4 at scale 2 give 5.1 + 4.08 = 9.18 units. We are then placed
				// that far below the target.
				myOffset = 
			         ta.dockingTarget.up * collider.size.y * ta.dockingTarget.localScale.y * 0.51f
			       + ta.dockingTarget.up * myCollider.size.y * transform.localScale.y * 0.51f;

			    if (targetDock.isStation && transform == Zigfrak.player) {
			    	Zigfrak.game.cameraController.target = ta.dockingTarget;
			    }
				    
			} else if (targetDock.isStation && transform == Zigfrak.player) {
				Zigfrak.game.cameraController.target = ta.dockingTarget;
				// Without both colliders, a fixed offset of 32000 along world x is used.
				myOffset = new Vector3(32000, 0, 0);
			} else {
				myOffset = new Vector3(32000, 0, 0);
			}
	     
			bool wasKinematic = rigidbody.isKinematic;

			// Matches the target's motion before teleporting, unless this body is kinematic or has
			// frozen rotation.
			if (rigidbody && ta.dockingTarget.rigidbody) {
				if (!wasKinematic)
					rigidbody.velocity = ta.dockingTarget.rigidbody.velocity;
				if (!rigidbody.freezeRotation)
					rigidbody.angularVelocity = ta.dockingTarget.rigidbody.angularVelocity;
			}
			
			if (ta.dockingTarget == null) {
				SetUndocked();
				return;
			}
	
			// The body stays kinematic while it is teleported and joined, and its earlier setting
			// is restored afterwards.
			rigidbody.isKinematic = true;
				
			transform.position = ta.dockingTarget.position - myOffset;
	        transform.rotation = ta.dockingTarget.rotation;
	        
	        // flip us around so our ports face each other
			float newZ = transform.localRotation.eulerAngles.z + 180;
			Quaternion q = transform.localRotation;
			Vector3 eu = q.eulerAngles;
			eu.z = newZ;
			q.eulerAngles = eu;
			transform.localRotation = q;
			
			if (ta.dockingTarget == null) {
				SetUndocked();
				return;
			}
			
			if (transform == Zigfrak.player)
				Zigfrak.game.cameraController.transform.position = Zigfrak.game.cameraController.target.position;
	         
	        // don't use joints unless necessary
	        if (!isStation && !targetDock.isStation || unit.type == UnitType.Large) { // if the user is the station, don't join yet
		        joint = transform.GetComponent<ConfigurableJoint>();
		        if (!joint) joint = gameObject.AddComponent<ConfigurableJoint>();
		        joint.anchor = ((transform.position - ta.dockingTarget.position) * 0.5f);
		        joint.xMotion = ConfigurableJointMotion.Locked;
		        joint.yMotion = ConfigurableJointMotion.Locked;
		        joint.zMotion = ConfigurableJointMotion.Locked;
		        joint.angularXMotion = ConfigurableJointMotion.Locked;
		        joint.angularYMotion = ConfigurableJointMotion.Locked;
		        joint.angularZMotion = ConfigurableJointMotion.Locked;
		        // A projection distance and angle of zero pull any drift straight back into place.
		        joint.projectionMode = JointProjectionMode.PositionAndRotation;
		        joint.projectionDistance = 0;
		        joint.projectionAngle = 0;
		        joint.connectedBody = ta.dockingTarget.rigidbody;
		    }
			
			rigidbody.isKinematic = wasKinematic;
			
			if (ta.dockingTarget == null) {
				SetUndocked();
				return;
			}
			
			// Once joined, both bodies stop moving, but only where they are not kinematic.
			if (rigidbody && ta.dockingTarget.rigidbody) {
				if (!rigidbody.isKinematic) {
					rigidbody.velocity = Vector3.zero;
					if (!rigidbody.freezeRotation)
						rigidbody.angularVelocity = Vector3.zero;
				}
				if (!ta.dockingTarget.rigidbody.isKinematic) {
					ta.dockingTarget.rigidbody.velocity = Vector3.zero;
					if (!ta.dockingTarget.rigidbody.freezeRotation)
						ta.dockingTarget.rigidbody.angularVelocity = Vector3.zero;
				}
			}
			
			// set the recip
			if (targetDock) {
				// The partner is a slave (set in Knock), so its SetDocked skips all placement. Our
				// own state is still Docking here, so its check that we are docked elsewhere does
				// not abort it.
				targetDock.ta.dockingTarget = transform;
				targetDock.SetDocked();
			}
		}
 
		dockingState = DockingState.Docked;
		if (autopilot) autopilot.behavior = AutopilotBehavior.None;
		
		Zigfrak.Throw(ZigEvent.Docked, gameObject, null);
		
		if (transform == Zigfrak.player) {

			// For the player, missions at the target's endpoint are matched by name against the
			// inventory's missions, and each completed match is shown for inspection.
			InventoryUI.dockingContext = DockingContext.Missions;
			MissionEndpoint endpoint = ta.dockingTarget.GetComponent<MissionEndpoint>();
			
			if (endpoint && endpoint.missions != null) { // show completed missions
				
				for (int i = 0; i < endpoint.missions.Length; ++i) {
					
					if (!endpoint.missions[i]) continue;
					
					foreach (Mission mission in inventory.missions) {
						
						if (!mission) continue;
						if (endpoint.missions[i].name != mission.name) continue;
						
						if (mission.IsComplete(inventory)) {
							InventoryUI.SetInspectMission(mission);
						}
					}
				}
			}
		}
		
		ta.SetTarget(null);
	}
	
	/// <summary>
	/// Breaks a dock on both sides. The master first undocks the slave, then removes the joint,
	/// pushes both bodies apart and clears the links.
	/// </summary>
	public void SetUndocked () {
		
		int dockingFadeDirection = -1;
		
		if (!autopilot) autopilot = unit.autopilot;
		if (!ta) ta = unit.ta;
		
		if (autopilot)
			autopilot.holdTimer = 0;
		myDockingTimer = 0;
		
		if (transform == Zigfrak.player && InventoryUI.current) {
			InventoryUI.current.CloseVendorWindows();
			Zigfrak.game.cameraController.audio.PlayOneShot(Zigfrak.game.undockSound);
		}
			
		// Restores the targetable flag that SetDocked saved.
		ta.targetable = wasTargetable;
		
		if (!isSlave && targetDock) {
			// The partner is marked as slave before its SetUndocked runs, so it does not call back
			// into this one; the partner then becomes the current target.
			targetDock.isSlave = true;
			targetDock.SetUndocked();
			ta.SetTarget(targetDock.transform);
		}

		if (targetDock && targetDock.isStation && transform == Zigfrak.player && CameraModeToggler.current) CameraModeToggler.current.SetToPlayer(); 
		
		rigidbody.freezeRotation = true;
        if (joint) {
	        joint.connectedBody = null;
	        Destroy(joint);
	    }
		// The master pushes itself, and the target if it is not kinematic, along each body's local
		// up axis so they separate.
		if (ta.dockingTarget && !isSlave && !rigidbody.isKinematic) {
			rigidbody.AddRelativeForce(Vector3.up * 100000);
			if (!ta.dockingTarget.rigidbody.isKinematic)
				ta.dockingTarget.rigidbody.AddRelativeForce(Vector3.up * 100000);
		}

		ta.dockingTarget = null;
		targetDock = null;
        
        if (transform == Zigfrak.player) {
			dockingTimer = 0;
			Zigfrak.game.positionManager.fader.fadeDir = dockingFadeDirection;
        }
        
        dockingState = DockingState.None;
        if (autopilot) autopilot.behavior = AutopilotBehavior.None;
        
        Zigfrak.Throw(ZigEvent.Undocked, gameObject, null);
	}
	
	/// <summary>
	/// Each physics step, this first fills in missing references, handles a dock queued by a
	/// collision and any scenario-forced docking, then steps the state machine.
	/// </summary>
	public void FixedUpdate () {
		if (!autopilot) autopilot = unit.autopilot;
		if (!calculator && autopilot) calculator = autopilot.GetCalculator();
		if (!ta) ta = unit.ta;
		
		if (dockNextFrame) {
			SetDocked();
			dockNextFrame = false;
			return;
		}
		
		// A scenario can force the player to dock. From None, the first active target with the
		// given name is docked at once if Knock succeeds, skipping the approach. A dock with any
		// other name is broken.
		if (transform == Zigfrak.player && Mission.scenario && Mission.scenario.forceDocking) {
			if (dockingState == DockingState.None) {

				string name = Mission.scenario.forceDockingTargetName;
				
				foreach (TargetAcquire target in TargetAcquire.allTargets) {
					if (!target || !target.gameObject.active) continue;
					if (target.name != name) continue;
					
					ta.dockingTarget = target.transform;
					if (Knock()) SetDocked();
					
					break;
				}
			} else if (dockingState == DockingState.Docked && ta.dockingTarget && ta.dockingTarget.name != Mission.scenario.forceDockingTargetName) {
				SetUndocked();
				return;
			}
		}
		
		// While a request awaits confirmation, nothing else runs. If the requester disappears, the
		// state goes back to None.
		if (dockingState == DockingState.Confirming) {
			if (!requestor || !requestor.gameObject.active)
				dockingState = DockingState.None;
			return;
		}

		// A requester left over outside Confirming is dropped, and the state is reset to None.
		if (requestor) {
			requestor = null;
			dockingState = DockingState.None;
			return;
		}

		if (!isSlave && transform != Zigfrak.player && myDockingTimer > 0 && Time.realtimeSinceStartup > myDockingTimer
			&& dockingState != DockingState.Docked && dockingState != DockingState.Symbiosis && dockingState != DockingState.None) {
				SetUndocked();
				return;
		}
				
		switch (dockingState) {
			
			case DockingState.None:
				// In None, collisions are restored and any leftover docking target is cleared.
				if (transform.collider.isTrigger) transform.collider.isTrigger = false;
				if (ta.dockingTarget) ta.dockingTarget = null;
				break;
			
			case DockingState.Initiating:
				// check that we still have a target
				if (!ta.dockingTarget || !ta.dockingTarget.gameObject.active) {
					SetUndocked();
					break;
				}
				
				Initiate();
				break;
	            
	        case DockingState.Docking:
				// check that we still have a target
				if (!ta.dockingTarget || !ta.dockingTarget.gameObject.active) {
					SetUndocked();
					break;
				}
				
				// The required gap is ten times the target's half-depth. For example, extents.z of
				// 5 allows docking within 50 units.
				float requiredGap = ta.dockingTarget.collider.bounds.extents.z * 10;
				
				if (dockingTimer > 0 && Time.realtimeSinceStartup - dockingTimer >= (maxTravelTime - 1))
					Zigfrak.game.positionManager.fader.fadeDir = 1;
				
				// Docking happens only while the velocity calculator is tracking this same target.
				// It then needs distance under the gap with relative speed under 100 (sqrMagnitude
				// 10000), or, for the player, 6 seconds since the approach began.
				if (calculator) {
					if (ta.dockingTarget && ta.dockingTarget == calculator.targetTransform) {
						
						if (Mission.scenario && Mission.scenario.forceDocking && Mission.scenario.forceDockingTargetName == ta.dockingTarget.name) {
							SetDocked();
						} else if ((calculator.distance < requiredGap && calculator.relativeVelocity.sqrMagnitude < 10000) ||
							(transform == Zigfrak.player && dockingTimer > 0 && Time.realtimeSinceStartup - dockingTimer >= maxTravelTime)) {
							SetDocked();
						}
					}
				}
				break;
				
			case DockingState.Docked:
				
				// A docked non-station's collider becomes a trigger, so it does not push against
				// its partner.
				if (!isStation && !transform.collider.isTrigger) transform.collider.isTrigger = true;
				
				if (!ta.dockingTarget || !ta.dockingTarget.gameObject.active) {
					SetUndocked();
					break;
				} else if (!joint && !isSlave && !isStation && !targetDock.isStation) { // sometimes undock fails
					SetUndocked();
					break;
				}
				break;
	            
			case DockingState.Symbiosis:
				// check that we still have a target
				if (!ta.dockingTarget || !ta.dockingTarget.gameObject.active) {
					SetUndocked();
					break;
				} else if (!joint && !isSlave && !isStation && !targetDock.isStation) { // sometimes undock fails
					SetUndocked();
					break;
				}
				break;
				
			case DockingState.Undocking:
				
				SetUndocked();
				break;
		
		}
	}
	
	/// <summary>
	/// Touching the docking target during Docking queues SetDocked for the next FixedUpdate instead
	/// of docking inside the collision callback.
	/// </summary>
	public void OnCollisionEnter (Collision collision) {
		if (!unit) return;
		if (!ta) ta = unit.ta;

		if (dockingState == DockingState.Docking) {
			if (collision.transform == ta.dockingTarget) {
				dockNextFrame = true;
				return;
			}
		}
	}


	/// <summary>
	/// Cancels a pending dock. The partner's link back is cleared only if the target saved by the
	/// last Initiate or SetDocked still points at this unit.
	/// </summary>
	public void Nevermind () {
		int normalFadeDirection = -1;
		if (!autopilot) autopilot = unit.autopilot;
		if (!ta) ta = unit.ta;
		
		Zigfrak.game.positionManager.fader.fadeDir = normalFadeDirection;
		if (autopilot) autopilot.interceptFunction = InterceptFunction.None;
		if (ta.dockingTarget) {
			Dock dock = ta.dockingTarget.GetComponent<Dock>();
			
			if (targetTA && targetTA.dockingTarget == transform)
				dock.ta.dockingTarget = null;
		}
		ta.dockingTarget = null;
	}


	/// <summary>
	/// Picks a partner and links both sides, but only while idle. A preset docking target wins;
	/// otherwise the current target and combat target are tried in turn.
	/// </summary>
	private Dock AssignDockingTarget ()
	{
		if (dockingState != DockingState.None) return null;
		
		List<Transform> options = new List<Transform>();
		
		if (ta.dockingTarget) { // use the preassigned target
			options.Add(ta.dockingTarget);
		} else { // otherwise use the current or checked
			
			if (transform == Zigfrak.player && ta.target && ta.combatTarget) {
				Vector3 screenCenter = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 1.0f);	
				// For the player with both targets set, the one nearer the screen centre is tried
				// first. A point with screen z under 1 gets a penalty of width squared: at width
				// 1000 that is 1,000,000, the same as being 1000 pixels away.
				float left = Screen.width * Screen.width;
				
				Vector3 a = Zigfrak.game.mainCamera.WorldToScreenPoint(ta.target.position);
				float distanceSquaredA = (a - screenCenter).sqrMagnitude;
				if (a.z < 1.0f) distanceSquaredA += left;
				
				Vector3 b = Zigfrak.game.mainCamera.WorldToScreenPoint(ta.combatTarget.position);
				float distanceSquaredB = (b - screenCenter).sqrMagnitude;
				if (b.z < 1.0f) distanceSquaredB += left;
				
				if (distanceSquaredA < distanceSquaredB) {
					options.Add(ta.target);
					options.Add(ta.combatTarget);
				} else {
					options.Add(ta.combatTarget);
					options.Add(ta.target);
				}
			} else {
				if (ta.target) options.Add(ta.target);
				if (ta.combatTarget) options.Add(ta.combatTarget);
			}
		}
		
		foreach (Transform targ in options) {
			if (!targ) continue;
			
			CombatUnit unit = targ.GetComponent<CombatUnit>();
			if (!unit) continue;
			// Candidates that are already in any docking state are skipped.
			if (unit.dock.dockingState != DockingState.None) continue;
			
			CombatUnit targetUnit = null;
		
			Reputation targetRep = ta.ReputationForFaction(unit.ta.faction);
			
			// A hated faction can be docked with, or boarded, only when that unit is disabled; any
			// other reputation is accepted.
			if (targetRep == Reputation.Hated) {
				if (unit.td.IsUnitDisabled()) {
					targetUnit = unit;
					if (targ == Zigfrak.player)
						SubtitleConsole.Write(this.name + " is boarding your ship!");
				}
			} else {
				targetUnit = unit;
			}
			
			if (targetUnit) {
				ta.dockingTarget = targ;
				unit.ta.dockingTarget = transform;
				if (autopilot) autopilot.behavior = AutopilotBehavior.Docking;
				if (unit.autopilot) unit.autopilot.behavior = AutopilotBehavior.Docking;
				return unit.dock;
			}
		}
		
		if (transform == Zigfrak.player)
			SubtitleConsole.Write("Unable to assign docking target");

		return null;
	}

	public void IssueTappedTargetWarning() {
		SubtitleConsole.Write("Target is docking with a different unit.");
	}

	/// <summary>
	/// Asks the player's dock for confirmation, but only when it is idle; this unit is recorded as
	/// the requester.
	/// </summary>
	public void KnockPolitely () {
		if (!Zigfrak.playerDock) return;
		if (Zigfrak.playerDock.dockingState != DockingState.None) return;
		Zigfrak.playerDock.dockingState = DockingState.Confirming;
		Zigfrak.playerDock.requestor = unit;
		
	}
	    
	/// <summary>
	/// Starts docking and returns true if a partner was linked. A disabled unit cannot start. A
	/// dock in any state other than None is reset to None, and the call returns false.
	/// </summary>
	public bool Knock () {
		Dock thisScript = this;
	    
	    // Just sanity checks :)
		if (!autopilot) autopilot = unit.autopilot;
		if (!ta) ta = unit.ta;
		TakeDamage damageable = ta.GetTakeDamage();
		
		// if the initiator is disabled, don't start docking
		if (damageable.IsUnitDisabled()) {
			if (transform == Zigfrak.player)
				SubtitleConsole.Write("Can't initiate docking while disabled!", Zigfrak.game.red);
			return false;
		}
		
		if (dockingState != DockingState.None) {
			dockingState = DockingState.None;
			return false; // undock
		} else {
			
			// Assign and set
			targetDock = thisScript.AssignDockingTarget();
			if (!targetDock) {
				dockingState = DockingState.None;
				targetDock = null;
				ta.dockingTarget = null;
				return false;
			}

			// Both sides enter Initiating, with this unit as master and the partner as slave,
			// which governs who drives SetDocked and SetUndocked.
			dockingState = DockingState.Initiating;
			targetDock.dockingState = DockingState.Initiating;
			
	       	isSlave = false;
			targetDock.isSlave = true;
	        
	        Autopilot ap = ta.dockingTarget.GetComponent<Autopilot>();

	       	// The partner's autopilot is held for 60 seconds of real time, while our own hold is
	       	// cleared.
	       	if (ap) ap.holdTimer = Time.realtimeSinceStartup + 60;
			
			if (autopilot) autopilot.holdTimer = 0;
				
			if (transform == Zigfrak.player && CameraModeToggler.current) CameraModeToggler.current.SetToCinema();

			return true;
		}
	}

	public void SetCombatUnit (CombatUnit thisUnit) { unit = thisUnit; }
	public CombatUnit GetCombatUnit () { return unit; }
}
