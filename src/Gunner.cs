/*
 * A weapon mount that loads ammo items from its port's inventory, aims through a Guidance
 * component and a VelocityCalculator, and spawns pooled projectiles through Recycler. Awake caches
 * renderers and adds the calculator, and OnEnable starts SlowUpdate. That coroutine runs
 * _SlowUpdate every 0.05–0.125 s; each run takes the target from the parent TargetAcquire,
 * computes the intercept point, decides whether to fire and calls Shoot. Shoot sets the next
 * cooldown and hands pooled projectiles to LaunchProjectile, which copies the shooter's damage
 * source, faction and target onto each one. When a finite stack runs out, EjectShell recycles the
 * item and LoadAmmo picks a replacement, while reloadTimer holds fire. The static projectiles
 * transform is shared by every Gunner as the parent of spawned shots, and its child count feeds
 * the 50-shot throttle in Shoot.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class Gunner : MonoBehaviour
{
	Guidance guidance;
	/// <summary>
	/// Always added fresh in Awake. Bullet speed is launch force divided by ammo mass, plus
	/// thrust/mass as acceleration for thrusting ammo; Compute then yields interceptPosition, time
	/// and distance.
	/// </summary>
	public VelocityCalculator calculator;
	public bool engaged = true;
	public Transform target;
	private CombatUnit combatUnit;
	public Item defaultAmmoItem;
	/// <summary>
	/// The loaded ammo; null means empty. A stackSize of 0 is never treated as spent and never
	/// decremented, otherwise stackIndex counts the remaining shots.
	/// </summary>
	public Item ammoItemInstance;
	/// <summary>
	/// Preferred ammo name for LoadAmmo's inventory scan, seeded from defaultAmmoItem in Awake.
	/// </summary>
	public string wantAmmoName;
	public Item requireAmmo;
	public string requireTargetName;
	public float damage = 500;
	public float cooldown = 1.0f; // 1.0 is ok for beams, keeps iteration decent
	public float warmup;
	/// <summary>
	/// Grows by Time.deltaTime on each slow update while the fire condition holds and decays toward
	/// 0 otherwise; a shot needs it to reach the port item's Warmup().
	/// </summary>
	public float warmupTimer;
	/// <summary>
	/// Absolute Time.time before which neither trigger nor autofire can shoot; set only by Shoot.
	/// </summary>
	public float nextBlast = 0.0f;
	/// <summary>
	/// Seconds before Recycler deactivates a shot; also caps autofire, which only fires when flight
	/// time is at most 75% of this.
	/// </summary>
	public float ttl = 2.5f;
	public float precision = 10.0f;
	public float force = 2.5f;
	public float mass = 0.01f;
	public bool isOn;
	public Rigidbody parentRigidbody;
	public float maxAngle = 75f;
	/// <summary>
	/// Compared against Time.time as an absolute time, so the initial 1.5 blocks firing for the
	/// first 1.5 s of play, and EjectShell pushes it 1.25 s ahead.
	/// </summary>
	public float reloadTimer = 1.5f;
	public bool autofire;
	public bool disappearUntilCooldown;
	MeshRenderer meshRenderer;
	MeshFilter meshFilter;
	Mesh originalMesh;
	Material[] originalMaterials;
	Light myLight;
	
	public bool triggerDown = false;
	public TargetAcquire parentTA;
	public Autopilot parentAutopilot;
	Vector3 myPos;
	Transform myTransform;
	Collider myCollider;
	Collider parentCollider;
	public bool flipH;
	public bool predict = true;
	/// <summary>
	/// True when the loaded ammo's prefab carries a TimedFuse.
	/// </summary>
	bool lightFuse;
	
	// everything static
	public static Transform projectiles; //parent object for projectiles created
	public static string projectilesName = "Projectiles";
	/// <summary>
	/// Child count of the shared projectiles container at which non-player guns with short
	/// cooldowns are throttled in Shoot.
	/// </summary>
	static int maxProjectiles = 50;
	/// <summary>
	/// Seconds between repeated out-of-ammo warnings and weapon searches, and the throttle delay
	/// used in Shoot.
	/// </summary>
	static float sleepTime = 4;
	public float minDistance;
	public bool drawGUI;
	
	public Vector3 nextPos;
	TakeDamage td;
	KillCount kc;
	public bool assistive;
	string systemName = "System";
	public float lastShot;
	public WeaponPort port;
	float nextAmmoWarning = 0;
	float nextWeaponsCheck = 0;
	public GunnerState gunnerState;
	public bool disableGuidance;
	/// <summary>
	/// Aim tolerance passed to Guidance.LookingAt by autofire; taken from an inspector Guidance,
	/// pushed into a new one, or set to maxAngle when guidance is disabled.
	/// </summary>
	private float wantShotAngle = 0.5f;
	public ParticleEmitter emitter;
	bool useEmitter;
	public AudioClip[] clips;
	public float upForce;
	public float miniCooldown;
	public int miniCooldownLimit;
	float nextAmmoRegenTime;
	/// <summary>
	/// Holds the item RegenerateAmmo is adding for the duration of its AddItem call, and is null at
	/// other times.
	/// </summary>
	public static Item regeneratingItem;
	
	/// <summary>
	/// Finds or creates the root "System" object and always makes a new "Projectiles" child under
	/// it, replacing the static container reference for every Gunner.
	/// </summary>
	public virtual void MakeProjectileContainer()
	{
		var system = GameObject.Find(systemName);
		if(!system)
		{
			system = new GameObject();
		}
		
		system.transform.name = systemName;
		var go = new GameObject();
		go.transform.name = projectilesName;
		projectiles = go.transform;
		projectiles.parent = system.transform;
	}
		
	/// <summary>
	/// Guidance is set up before the calculator is added. The guidance-disabled branch reads
	/// ammoItemInstance only if it was already assigned before Awake, otherwise calculator speed
	/// waits for _LoadAmmo.
	/// </summary>
	public virtual void Awake()
	{
		if(defaultAmmoItem)
			wantAmmoName = defaultAmmoItem.transform.name;
		
		if(!disableGuidance)
		{
			guidance = GetComponent<Guidance>();
			if(guidance)
			{
				wantShotAngle = guidance.wantShotAngle;
				// if created in inspector
			}
			else
			{
				guidance = gameObject.AddComponent<Guidance>();
				guidance.wantShotAngle = wantShotAngle;
				guidance.wantTurnAngle = maxAngle;
				guidance.damping = 12.5f; //most ships would be good with this, it only changes when set in inspector
				predict = true;
			}
		}
					
		calculator = gameObject.AddComponent<VelocityCalculator>();
		
		if(disableGuidance)
		{
			wantShotAngle = maxAngle;
			if(ammoItemInstance)
			{
				// Example: force 2.5 and ammo mass 0.01 give a bullet speed of 250.
				calculator.bulletVelocityMagnitude = force / ammoItemInstance.prefab.rigidbody.mass;
				var vt = ammoItemInstance.prefab.GetComponent<VectorThrust>();
				if(vt)
					calculator.sourceAcceleration = vt.thrust / ammoItemInstance.prefab.rigidbody.mass;
				else
					calculator.sourceAcceleration = 0f;
			}
				
			calculator.sourceTransform = transform;
			calculator.sourceRigidbody = rigidbody;
			
			// Particle speed along local z is set to the bullet speed, so emitted particles keep
			// pace with the projectile.
			if(emitter && ammoItemInstance)
			{
				useEmitter = true;
				var calcVel = force / ammoItemInstance.prefab.rigidbody.mass;
				Vector3 v3 = emitter.localVelocity;
				v3.z = calcVel;
				emitter.localVelocity = v3;
			}
		}
		
		myTransform = transform;
		meshRenderer = myTransform.GetComponent<MeshRenderer>();
		meshFilter = myTransform.GetComponent<MeshFilter>();
		myLight = myTransform.light;
		myCollider = myTransform.collider;
		if(!meshRenderer) //this is necessary because (probably) visual gunner was designated for beam, and this is no longer beam
		{
			// Searches only direct children and takes the first MeshRenderer found.
			foreach (Transform child in myTransform)
			{
				meshRenderer = child.GetComponent<MeshRenderer>();
				if(meshRenderer)
				{
					break;
				}
			}
		}				
		if(meshFilter)
			originalMesh = meshFilter.sharedMesh;
		if(meshRenderer)
			originalMaterials = meshRenderer.sharedMaterials;
	}

	/// <summary>
	/// Returns true when an item gets loaded, and also when there is no port. A non-null argument
	/// is loaded as is, without the compatibility checks below. With null, slots are scanned in
	/// order and unusable items are skipped. The first match for wantAmmoName or requireAmmo loads
	/// at once, and so does a mission item while the gun is empty. Otherwise the best-quality
	/// candidate is loaded only if the gun is empty and requireAmmo is unset. It returns false when
	/// nothing new was loaded, even if older ammo stays in place.
	/// </summary>
	public virtual bool LoadAmmo(Item ammo)
	{
		if(!port)
		{
			return true;
		}
		var inv = port.GetInventory();
		if(ammo)
		{
			return _LoadAmmo(ammo);
		}
		if(port && inv)
		{
			// Runs first so that regenerated charges can already sit in the slots being scanned.
			RegenerateAmmo();
			Item cheapest = null;
			for(var i = 0; i < inv.slots.Count; i++)
			{
				var itm = inv.slots[i];
				if(!itm)
					continue;
				if(!itm.InRequiredArea())
					continue;				
				if(itm.inUseByPort || itm.type != ItemType.Ammo || itm.ammoType != port.item.ammoType || ! Item.IsTechCompat(itm.techType, port.item.techType))
					continue;
				if(!inv.ItemMeetsLevelReq(itm))
					continue;
				// Skips ammo bound to a different weapon through its subItem.
				if(itm.subItem && itm.subItem.type == ItemType.Weapon && itm.subItem.name != port.item.name)
					continue;
				// Strict greater-than keeps the earliest slot on equal quality; an early return
				// below ends the scan before later slots are compared.
				if(!cheapest || itm.quality > cheapest.quality)
					cheapest = itm;
				if(itm.name == wantAmmoName || (requireAmmo && itm.name == requireAmmo.name) )
					return _LoadAmmo(itm);
				if(itm.involvesMission && ammoItemInstance == null)
					return _LoadAmmo(itm);
			}
			if(ammoItemInstance == null && cheapest != null && !requireAmmo)
				return _LoadAmmo(cheapest);
		}
		if(!ammoItemInstance)
		{
			isOn = false;	
			triggerDown = false;
			// Warning and weapon search are each limited to once per sleepTime (4 s), and only
			// inventories with drawGUI show the warning.
			if(inv && inv.drawGUI && !(Time.time <= nextAmmoWarning) )
			{
				nextAmmoWarning = Time.time + sleepTime;
				StatusConsole.isAlert = true;
				StatusConsole.Write(port.item.name + " is out of ammo!", Zigfrak.game.yellow);
			}
			if(!(Time.time <= nextWeaponsCheck) )
			{
				nextWeaponsCheck = Time.time + sleepTime;
				port.FindWeapon();
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// Makes ammo the loaded item and derives everything that depends on it: owner combat unit,
	/// calculator speed and acceleration, cooldown, ttl, fuse flag, emitter speed and drone mesh.
	/// Returns false only for a null item. Needs a port with an inventory and a prefab with a
	/// rigidbody.
	/// </summary>
	private bool _LoadAmmo(Item ammo)
	{
		var inv = port.GetInventory();
		
		if(ammo)
		{
			Zigfrak.Throw(ZigEvent.EquippedItem, ammo.gameObject, inv.gameObject);

			ammoItemInstance = ammo;
			if(ammoItemInstance.ownerInventory)
				combatUnit = ammoItemInstance.ownerInventory.combatUnit;
			else
				combatUnit = null;
			
			var mass = ammo.prefab.rigidbody.mass;
			// Example: port item Force() of 5 with ammo mass 0.02 gives a bullet speed of 250;
			// without a port item, the force field is used.
			var bulletVelocity = !(port && port.item) ? force : port.item.Force();
			calculator.bulletVelocityMagnitude = bulletVelocity / mass;
			var bVT = ammo.prefab.GetComponent<VectorThrust>();
			if(bVT) //homing ammo
				calculator.sourceAcceleration = bVT.thrust / mass;
			else
				calculator.sourceAcceleration = 0f;
			
			// Cooldown and ttl set here are replaced on each slow update from the port item
			// whenever one exists.
			cooldown = ammo.cooldown;
			
			ttl = ammo.timeToLive;
			if(port.unit.type == UnitType.Station)
				ttl *= 2;
			else if(port.unit.type == UnitType.Large)
				ttl *= 1.5f;
			// Marks the item as taken, so LoadAmmo scans for other ports skip it.
			ammoItemInstance.inUseByPort = port.transform;

			var fuse = ammo.prefab.GetComponent<TimedFuse>();
			if(fuse)
				lightFuse = true;
			else
				lightFuse = false;

			if(emitter)
			{
				var vt = ammo.prefab.GetComponent<Autopilot>();
				if(vt)
				{
					useEmitter = false;
				}
				else
				{
					useEmitter = true;
					// Negative because shots leave along the gun's negative forward axis, as
					// LaunchProjectile's impulse shows; ammo with an Autopilot turns the emitter
					// off instead.
					var calcVel = bulletVelocity / mass * -1;
					Vector3 v3 = emitter.localVelocity;
					v3.z = calcVel;
					emitter.localVelocity = v3;
				}
			}
			
			predict = true;
			ammo.transform.parent = myTransform;
			
			// Drone ports show the drone ammo's look: the mesh of the prefab's first direct child
			// with a MeshFilter, scaled by prefab scale times child scale per axis.
			if(meshFilter && port.portClass == WeaponPortClass.Drone)
			{
				MeshFilter found = null;
				foreach (Transform child in ammo.prefab)
				{
					found = child.GetComponent<MeshFilter>();
					if(found)
					{
						break;
					}
				}
				
				if(found)
				{
					meshFilter.mesh = found.sharedMesh;
					transform.localScale = new Vector3(ammo.prefab.localScale.x * found.transform.localScale.x, ammo.prefab.localScale.y * found.transform.localScale.y, ammo.prefab.localScale.z * found.transform.localScale.z);
				}
			}
			
			if(ammoItemInstance.owner == Zigfrak.player)
				CombatUnit.RecalculatePlayerThreatLevel();
			
			return true;
		}
		return false;
	}
	
	public virtual void OnDisable()
	{
		if(guidance)
			guidance.enabled = false;
	}
	
	public virtual void OnEnable()
	{
		if(guidance)
			guidance.enabled = true;
		StartCoroutine(SlowUpdate());
	}
	
	/// <summary>
	/// With no target, guidance is parked on a point 1000 units along the port's negative forward
	/// axis, the direction shots leave.
	/// </summary>
	public virtual void LateUpdate()
	{
		if(!target && guidance && port)
			guidance.targetPosition = myTransform.position + (port.transform.forward * -1000f);
	}
	
	IEnumerator SlowUpdate()
	{
    	while(true)
		{
			// Ticks follow the cooldown but stay between 0.05 and 0.125 s: a 1.0 cooldown gives
			// 0.125, a 0.02 cooldown gives 0.05. This local hides the static field of the same
			// name.
			float sleepTime = Mathf.Clamp(cooldown, 0.05f, 0.125f);
		    yield return new WaitForSeconds(sleepTime);
			_SlowUpdate();
		}
	}
	
	
	/// <summary>
	/// One decision tick. It validates the mount, keeps visibility, ammo state, range and cooldown
	/// current, picks and filters the target, aims, and may call Shoot. Several branches return
	/// early and leave isOn false.
	/// </summary>
	void _SlowUpdate()
	{		
		// An inactive port or port parent deactivates the whole port hierarchy and ends the tick.
		if(port)
			if(!port.gameObject.active || (port.transform.parent && !port.transform.parent.gameObject.active) )
			{
				port.gameObject.SetActiveRecursively(false);
				isOn = false;	
				return;
			}				
		// Everything below needs both the shared container and a parent rigidbody.
		if(projectiles == null || !projectiles.gameObject.active)
			isOn = false;
		else if(!parentRigidbody)
			isOn = false;
		else
		{
			RegenerateAmmo();
			if(!td)
				td = parentRigidbody.GetComponent<TakeDamage>();
			if(!kc)
				kc = parentRigidbody.GetComponent<KillCount>();
			if(!port)
				port = myTransform.parent.GetComponent<WeaponPort>();

			if( !target || (port && !port.item))
			{
				isOn = false;	
				triggerDown = false;
			}

			if(isOn && target && requireTargetName != string.Empty && requireTargetName != target.name)
			{
				isOn = false;	
				triggerDown = false;
			}
			
			// Order sets priority: hidden drones, then an engaged stealth drive, then the
			// cooldown-based hiding, then plainly visible.
			if(port && port.portClass == WeaponPortClass.Drone && !Options.showDrones)
				meshRenderer.enabled = false;
			else if(port && port.unit && port.unit.thrust && port.unit.thrust.stealth && port.unit.thrust.stealth.engaged)
				meshRenderer.enabled = false;
			else if(disappearUntilCooldown && meshRenderer)
				meshRenderer.enabled =	ammoItemInstance != null && Time.time > nextBlast - cooldown * 0.95f; //allow missile renderer to disappear once
			else if(meshRenderer)
				meshRenderer.enabled = true;
			
			if(Time.time < reloadTimer)
			{
				isOn = false;	
				triggerDown = false;
			}
			else if(triggerDown || isOn)
			{
				// && binds before ||, so this means no ammo, or a finite stack with no shots left.
				if(ammoItemInstance == null || ammoItemInstance.stackSize != 0 && ammoItemInstance.stackIndex <= 0)
				{
					EjectShell();
					isOn = false;
					triggerDown = false;
					return;
				}
			}
			
			// When a port item exists, ttl is reset from Range() here, so the unit-size scaling
			// below applies once per tick.
			if(port && port.item)
			{
				ttl = port.item.Range();
				cooldown = port.item.Cooldown();
				miniCooldownLimit = port.item.miniCooldownLimit;
			}
				
			if(port)
				if(port.unit.type == UnitType.Station)
					ttl *= 2;
				else if(port.unit.type == UnitType.Large)
					ttl *= 1.5f;		
					

			if(!myTransform.parent)
				isOn = false;
			else if(!parentRigidbody && guidance && port)
			{
				guidance.targetPosition = myTransform.position + (port.transform.forward * -1000f);
				isOn = false;	
			}
			else
			{				
				if(!parentCollider && myTransform.parent && guidance)
					parentCollider = parentRigidbody.collider;
				if(!engaged && parentRigidbody && guidance && port)
					guidance.targetPosition = myTransform.position + (port.transform.forward * -1000f);
				if(!parentTA)
				{
					Debug.LogWarning("No parent, no me. I'm outta here.");
					isOn = false;
				}
				else
				{
					// The target is re-read from the parent each tick, overriding any value set
					// elsewhere.
					target = parentTA.combatTarget;
					TargetAcquire ta;
					// A friendly target is dropped. If that friendly is aiming at something other
					// than this ship, its combat target is taken over instead. The check after
					// this block drops that handed-over target too if it is also friendly.
					if(target) {
						if(!target.gameObject.active)
						{
							target = null;
							isOn = false;
							return;
						}
						ta = target.GetComponent<TargetAcquire>();
						if(ta && ta.ReputationForFaction(parentTA.faction) == Reputation.Friendly)
						{
							target = null;
							if(ta.target && ta.target != parentRigidbody.transform)
								target = ta.combatTarget;
						}
					}
					if(target)
					{
						ta = target.GetComponent<TargetAcquire>();
						if(ta && ta.ReputationForFaction(parentTA.faction) == Reputation.Friendly)
							target = null;
					}
					if(!target && guidance && port)
						isOn = false;
					else if(!target)
						isOn = false;
					else
					{
						// The calculator must get the current target before Compute; distance,
						// interceptPosition and time are read from it afterward.
						var dist = default(float);
						calculator.targetTransform = target;
						calculator.targetRigidbody = target.rigidbody;
						calculator.Compute();
						dist = calculator.distance;
						
						if(predict)
							nextPos = calculator.interceptPosition;
						else
							nextPos = myTransform.position + (port.transform.forward * -1000f);
						
						if(guidance)
							guidance.targetPosition = nextPos;
						
						// Autofire turns on only when the gun points within wantShotAngle of the
						// aim point, has line of sight, and is either at least minDistance away or
						// berserk. A disabled shooter or target switches it off.
						if(autofire)
						{
							if(td && td.IsUnitDisabled())
								isOn = false;
							else if(target)
							{
								var tTD = target.GetComponent<TakeDamage>();
								if(tTD && tTD.IsUnitDisabled())
									isOn = false;
								else if(Guidance.LookingAt( transform, nextPos, wantShotAngle))
									if(!Guidance.HaveLineOfSight(transform, target, parentRigidbody.transform))
									{
										isOn = false;
									}
									else if(dist >= minDistance)
										isOn = true;
									else if(td && td.ShouldBerserk())
										isOn = true;
									else
										isOn = false;
								else
									isOn = false;
							}
						}
						
						
						if(requireTargetName != string.Empty && requireTargetName != target.name)
							isOn = false;
						
						if(myLight && myLight.enabled != meshRenderer.enabled)
							myLight.enabled = meshRenderer.enabled;
						
						// Either a held trigger past nextBlast, or autofire past nextBlast with
						// flight time within 75% of ttl. Example: ttl 4 allows shots whose
						// intercept takes up to 3 s.
						if( triggerDown && Time.time > nextBlast || isOn && !(Time.time <= nextBlast) && !(calculator.time > ttl * 0.75f)  )
						{
							warmupTimer += Time.deltaTime;
							// Without a port the shot fires at once; with one, it waits until
							// warmupTimer reaches the item's Warmup().
							if(!port || !(warmupTimer < port.item.Warmup()) )
							{
								myPos = myTransform.position;
								warmupTimer = 0;
								Shoot();								
							}
						}
						else if(port && port.item && port.item.Warmup() > 0)
						{
							var newAmt = warmupTimer - Time.deltaTime;
							if(newAmt < 0)
								newAmt = 0;
							warmupTimer = newAmt;
						}
					}
				}
			}

		}
	}

	/// <summary>
	/// Clears both trigger flags, then either imposes a cooldown without firing when the ammo or
	/// weapon is outside its required area, or fires. Cooldown picks: normal, halved when berserk
	/// (cooldown 1 gives 0.5 s), doubled with no port. myPos must be set before the call, as
	/// _SlowUpdate does.
	/// </summary>
	public virtual void Shoot()
	{
		triggerDown = false;
		isOn = false;
		if(ammoItemInstance == null)
			return; //ammo spent and was not highest level		
		if(!ammoItemInstance.InRequiredArea())
		{
			if(parentRigidbody.transform == Zigfrak.player)
				StatusConsole.Write(ammoItemInstance.name + " requires area(s): " + string.Join(", ", ammoItemInstance.requireAreas), Color.yellow);
			nextBlast = Time.time + cooldown;
		}
		else if(port && !port.item.InRequiredArea())
		{
			if(parentRigidbody.transform == Zigfrak.player)
				StatusConsole.Write(port.item.name + " requires area(s): " + string.Join(", ", port.item.requireAreas), Color.yellow);
			nextBlast = Time.time + cooldown;
		}
		else
		{
			// This shot still fires below; only the wait before the next one becomes 4 s when 50
			// or more shots exist.
			if(cooldown < sleepTime 
			            && parentRigidbody.transform != Zigfrak.player 
			            && projectiles != null
			            && projectiles.childCount >= maxProjectiles ) 
				nextBlast = Time.time + sleepTime; // lag guard
			else if(port)
			{
				port.item.SetLastUsedTime();
				ammoItemInstance.SetLastUsedTime();
				
				if(td && td.ShouldBerserk())
					nextBlast = Time.time + cooldown * 0.5f; // if berserk, fire twice as fast
				else
					nextBlast = Time.time + cooldown;
			}
			else
				nextBlast = Time.time + cooldown * 2f; // mechanic nerf, ability to launch LoLs with impeccable aim	

			Quaternion rotation = new Quaternion();
			if(port)
				rotation = FudgeRotation(myTransform.rotation, port.item.Precision());
			else
				rotation = myTransform.rotation;
			
			// A miniCooldownLimit of 0 fires one shot from myPos with the fudged rotation;
			// otherwise a burst starts.
			if(miniCooldownLimit == 0)
				LaunchProjectile(Recycler.Activate(ammoItemInstance.prefab, myPos, rotation), ammoItemInstance);
			else StartCoroutine(LaunchMulti());
		}		
	}
	/// <summary>
	/// Fires up to miniCooldownLimit shots, miniCooldown seconds apart, from the gun's current pose
	/// without precision fudge. It stops early once the ammo is gone or a finite stack is empty,
	/// and each shot can decrement or eject the stack.
	/// </summary>
	public virtual IEnumerator LaunchMulti()
	{
		int i = 0;
		while(ammoItemInstance && (ammoItemInstance.stackSize == 0 || ammoItemInstance.stackIndex > 0) && i < miniCooldownLimit)
		{
			LaunchProjectile(Recycler.Activate(ammoItemInstance.prefab, myTransform.position, myTransform.rotation), ammoItemInstance);
			yield return new WaitForSeconds(miniCooldown);
			i++;
		}
	}
	
	/// <summary>
	/// A p of 100 or more returns the rotation unchanged. Below that, each Euler axis shifts by a
	/// component of a random vector of length at most p/100 × 0.9 degrees; p 50 gives up to 0.45.
	/// </summary>
	public virtual Quaternion FudgeRotation(Quaternion inputRotation, float p)
	{
		var o = inputRotation;
		if(!(p >= 100))
		{
			var fudge = Random.insideUnitSphere;
			fudge *= p/100 * 0.9f;
			o.eulerAngles = new Vector3(o.eulerAngles.x + fudge.x, o.eulerAngles.y, o.eulerAngles.z); 
			o.eulerAngles = new Vector3(o.eulerAngles.x, o.eulerAngles.y + fudge.y, o.eulerAngles.z); 
			o.eulerAngles = new Vector3(o.eulerAngles.x, o.eulerAngles.y, o.eulerAngles.z + fudge.z); 
		}
		return o;
	}
	
	/// <summary>
	/// Configures a pooled projectile and launches it. Needs td and parentTA set and a projectile
	/// with a collider and TakeDamage.
	/// </summary>
	public virtual void LaunchProjectile(Transform projectile, Item item)
	{					
		if(!ammoItemInstance)
			return; //ammo removed during spawn
		if(useEmitter && emitter)
		{
			emitter.worldVelocity = parentRigidbody.velocity;
			// Particle lifetime matches the intercept flight time less one frame.
			emitter.minEnergy = calculator.time - Time.deltaTime;
			emitter.maxEnergy = calculator.time - Time.deltaTime;
			if(disableGuidance)
				emitter.transform.LookAt(target); //face particles to target. strafe neutral ships should look like they are trying to hit target.
			emitter.Emit();
		}
		if(disappearUntilCooldown && meshRenderer)
			meshRenderer.enabled = false;
		
		td.dealerTA.combatTimer = Time.time;
		
		if(audio)
		{
			if(parentTA.isPlayer || parentTA.transform == Zigfrak.playerTA.combatTarget)
			{
				if(clips != null && clips.Length != 0)
					audio.clip = clips[Random.Range(0, clips.Length)];
				audio.Play();
			}
		}
		
		var projsnd = projectile.GetComponent<AudioSource>();
		if(projsnd && !projsnd.isPlaying)
			if(parentTA.isPlayer || parentTA.transform == Zigfrak.playerTA.combatTarget)
				projsnd.Play();
		
		// Only player-owned finite stacks are decremented.
		if(port && ammoItemInstance.owner == Zigfrak.player && ammoItemInstance.stackSize != 0)
			ammoItemInstance.stackIndex -= 1;
		
		projectile.collider.isTrigger = true;				
		var takeDamage = projectile.GetComponent<TakeDamage>();
		takeDamage.ResetStates();
		
		takeDamage.dealer = td.dealer;
		takeDamage.dealerTA = td.dealerTA;
		takeDamage.dealerTD = td.dealerTD;	
		takeDamage.debuffChance = item.DebuffChance();
		if(td && td.ShouldBerserk())
			takeDamage.critChance = 1.0f;
		else
			takeDamage.critChance = item.CritChance();
		
		var ta = projectile.GetComponent<TargetAcquire>();
		if(ta)
		{
			ta.ResetStates();
			ta.faction = td.dealerTA.faction;
			ta.SetTarget(target);
			if(requireTargetName != string.Empty)
				ta.requireTargetName = requireTargetName;
		}
				
		// Example: Damage() 100, cooldown 1 and Warmup() 0.5 give 150, which is then level-scaled
		// and halved when a player KillCount exists, then multiplied by the owner's combat unit.
		takeDamage.damageValue = item.Damage() * (cooldown + item.Warmup());
		if(Zigfrak.playerKC)
		{
			takeDamage.damageValue = KillCount.HealthForLevel((int)takeDamage.damageValue, Zigfrak.playerKC.GetMetric(Metric.Level), true);
			takeDamage.damageValue *= 0.5f;
		}
		
		if(combatUnit)
			takeDamage.damageValue *= combatUnit.GetDamageMultiplier();
		
		takeDamage.explosionRange = 1250;
		takeDamage.explosionForce = 2500;	
		if(item.mutator)
		{
			if(item.mutator.damageType != DamageType.None)
				takeDamage.damageType = item.mutator.damageType;
			if(item.mutator.debuff)
				takeDamage.debuff = item.mutator.debuff;
		}
		// The parent is immediately replaced by the shared container, or cleared if none exists.
		projectile.parent = myTransform.parent;
		if(projectiles)
			projectile.parent = projectiles;
		else
			projectile.transform.parent = null;
		projectile.name = item.prefab.name;
		var prb = projectile.rigidbody;
		if(prb)
		{
			// The shot inherits the shooter's velocity before the launch impulse is added.
			prb.velocity = parentRigidbody.velocity;
			if(upForce != 0)
				prb.AddRelativeForce(Vector3.up * upForce, ForceMode.Impulse);
			var forceAmt = !port ? force : port.item.Force();
			
			if(!port)
			{
				// Without a port, the impulse goes straight at the intercept point.
				var tForward = calculator.interceptPosition - myTransform.position;
				tForward.Normalize();
				projectile.rotation = Quaternion.LookRotation(tForward * -1); //to avoid going OOB forward shooting
				prb.AddForce(tForward * forceAmt, ForceMode.Impulse);
			}
			else if(flipH)
				prb.AddRelativeForce(Vector3.forward * forceAmt, ForceMode.Impulse);
			else
				prb.AddRelativeForce(Vector3.forward * forceAmt * - 1, ForceMode.Impulse);
		}
		if(item.ammoType != AmmoType.Drone)
		{
			takeDamage.isProjectile = true;
		}
		
		if(lightFuse)
		{
			var fuse = projectile.GetComponent<TimedFuse>();
			if(fuse)
			{				
				var tTime = calculator.time;
				if(tTime < 2.5f)
					tTime = 2.5f;
			}
		}
		// Returns the shot to the pool after ttl seconds.
		Recycler.Deactivate(projectile.gameObject, ttl);

		lastShot = Time.time;
		
		if(port && port.portClass == WeaponPortClass.Drone)
		{
			var gunner = projectile.GetComponent<Gunner>();
			// A launched drone is armed with the loaded ammo's subItem.
			if(gunner)
				gunner.ammoItemInstance = ammoItemInstance.subItem;
		}
		
		if(ammoItemInstance.stackSize != 0 && ammoItemInstance.stackIndex <= 0)
			EjectShell();

		if(parentTA.isPlayer)
			Zigfrak.Throw(ZigEvent.UsedItem, item.gameObject, null);
	}
	
	/// <summary>
	/// Removes the loaded item from the equipped inventory, recycles it, tries to load a
	/// replacement, then blocks firing for 1.25 s whether or not one loaded. Does nothing without a
	/// port.
	/// </summary>
	public virtual void EjectShell()
	{
		if(!port)
			return;
		if(ammoItemInstance)
		{
			var inv = port.GetInventory();
			if(inv && inv.equippedInventory)
				inv.equippedInventory.RemoveItem(ammoItemInstance);
			ammoItemInstance.Recycle();
			ammoItemInstance = null;
			combatUnit = null;
		}
		LoadAmmo(null);
		reloadTimer = Time.time + 1.25f; //arbitrary delay at which the shell slowly sheds from the casing
	}
	

	
	/// <summary>
	/// Attaches a beam at the gun's origin, lets the pool remove it after the port item's Range(),
	/// and deals item.Damage() to health and shield at once. Needs a port, a target with
	/// TakeDamage, and a projectile with a Beam.
	/// </summary>
	public virtual void FireBeam(Transform projectile, Item item)	
	{
		var beam = projectile.GetComponent<Beam>();
		beam.target = target;
		projectile.parent = myTransform;
		projectile.localPosition = Vector3.zero;
		Recycler.Deactivate(projectile.gameObject, port.item.Range());		
		lastShot = Time.time;
		var takeDamage = target.GetComponent<TakeDamage>();
		takeDamage.TakeDamageFromSource(item.Damage(), parentRigidbody.transform, DamageScope.HealthAndShield);
	}
	
	public virtual void OnDrawGizmos()
	{
		if(target)
		{
			var white = Color.white;
			Debug.DrawRay(myTransform.position, calculator.interceptPosition - myTransform.position, white);
		    Gizmos.color = white;
		    Gizmos.DrawWireCube(nextPos, Vector3.one * 500f);
		}

	}
	
	/// <summary>
	/// For player-owned weapons with an ammo subItem and a nonzero regen rate and amount, it spawns
	/// regenerated charges every ammoRegenRate seconds. Example: itemLimit 3 and stackSize 20 allow
	/// regeneration while fewer than 60 charges exist, and an amount of 30 is clamped to 20. The
	/// reprovisioning flag is cleared only if this call set it, and an item the inventory refuses
	/// is recycled.
	/// </summary>
	void RegenerateAmmo()
	{
		if(port && port.item && port.item.owner == Zigfrak.player && port.item.ammoRegenRate != 0 && port.item.ammoRegenAmount != 0 && port.item.subItem && port.item.subItem.type == ItemType.Ammo && !(Time.time < nextAmmoRegenTime))
		{
			nextAmmoRegenTime = Time.time + port.item.ammoRegenRate;
			var alreadyReprovisioning = Inventory.reprovisioning;
			if(!alreadyReprovisioning)
				Inventory.reprovisioning = true;
			var curCount = Zigfrak.playerInventory.GetChargesCountEverywhere(port.item.subItem.name);
			if(curCount < (port.item.subItem.itemLimit * port.item.subItem.stackSize)) //dont generate extra ammo outside your limit
			{
				var itm = Item.Spawn(port.item.subItem.name);
				regeneratingItem = itm;
				itm.stackIndex = (int)Mathf.Clamp(port.item.ammoRegenAmount, 0f, (float)itm.stackSize);
				if(!Zigfrak.playerInventory.AddItem(itm))
					itm.Recycle();
				regeneratingItem = null;
				CombatConsole.Write("+" + port.item.ammoRegenAmount + "\nAmmo", Color.green, transform, "Lesser Hit");
			}
			if(!alreadyReprovisioning)
				Inventory.reprovisioning = false;
		}
	}
				
	public virtual void Main () {}
}
