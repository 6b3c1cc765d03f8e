/*
 * Lets the player use an object in the world, with an optional timed wait, and then replaces it
 * with a pickup, a combat unit or a prefab and hands out dispenser items and XP. OnUse checks
 * whether the object may be used and starts the Interact coroutine, which does the actual work.
 * The static current marks the one object whose timed wait is running, so the other objects refuse
 * use while it is set. wasUsed blocks reuse. A half-second polling loop clears it once
 * dispenserTimer has passed, and when that timer is zero the object stays used. Awake snapshots
 * the name and the dispenser list, and ResetStates restores them.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;

[Serializable]
public partial class Interactable : MonoBehaviour
{
	public bool isInteractable = true;
	public Transform replaceWithPrefab;
	public ReplacementObjectType replacementObjectType = ReplacementObjectType.Prefab;
	public UnitMutator replacementUnitMutator;
	public ZigEvent destroyPrefabOnEvent;
	public bool allowRemote = true;
	public float maxDistance = 12500f;
	public bool wasUsed;
	public float objectDestroyTime = 30f;
	public Color color = Color.gray;
	public Item[] dispenserItems;
	/// <summary>
	/// A snapshot of dispenserItems taken in Awake, so that ResetStates can put the list back.
	/// </summary>
	Item[] originalDispenserItems;
	public float dispenserCooldown = 5f;
	public int dispenserLimit = 5;
	/// <summary>
	/// The number of dispensing uses left. ResetStates sets it to dispenserLimit, each use that
	/// dispenses takes one off, and at zero the object is deactivated.
	/// </summary>
	int dispenserRemaining = 0;
	/// <summary>
	/// The game time at which polling clears wasUsed. Zero means nothing is scheduled, so the
	/// object stays used.
	/// </summary>
	float dispenserTimer = 0;
	public Item requireItem;
	public bool requireUnstealthed;
	public Mission requireScenario;
	public string onUseString = string.Empty;
	public bool queuePendingMissions;
	public string verb = "Interact";
	public bool copyScale;
	public bool copyMesh;
	public bool targetOnSpawn;
	public float interactTime = 1f;
	public float interactedTime;
	public bool interacting;
	public bool drawOffscreen = true;
	/// <summary>
	/// Below 1, a random roll above this value makes the use fail. For example, with 0.3 a roll of
	/// 0.5 fails and a roll of 0.2 succeeds.
	/// </summary>
	public float spawnChance = 1f;
	public string failedToSpawnMessage = string.Empty;
	public string spawnMessage = string.Empty;
	public Beam beamPrefab;
	Beam beam;
	string originalName;

	public virtual void Awake()
	{
		// Strips a trailing "(Clone)" from the name so that OnDisable can restore the base name.
		originalName = Regex.Replace(name, @"\(Clone\)$", string.Empty);
		originalDispenserItems = dispenserItems;

		if(beamPrefab)
		{
			// The beam is parented at the local origin so it follows this object. Its target is
			// the player only while the timed wait runs.
			beam = (Beam)Instantiate(beamPrefab, transform.position, Quaternion.identity);
			beam.transform.parent = transform;
			beam.transform.localPosition = Vector3.zero;
		}

		ResetStates();
	}

	/// <summary>
	/// Returns the object to its unused state. For combat-unit replacements it also makes sure the
	/// prespawner holds units under the prefab's name, which is the name CombatUnit.Spawn is later
	/// called with.
	/// </summary>
	public virtual void ResetStates()
	{
		interacting = false;
		wasUsed = false;
		dispenserTimer = 0;
		dispenserRemaining = dispenserLimit;
		dispenserItems = originalDispenserItems;

		// Preorder
		if(replacementObjectType == ReplacementObjectType.CombatUnit && UnitPrespawner.current)
		{
			bool shouldRefill = false;
			string okey = replaceWithPrefab.name;
			// If the prespawner has no pool for this key and Preorder fails, the refill is pulled
			// in to at most 2.5 s from now, and never pushed later. For example, a refill due at
			// now+10 becomes now+2.5, while one due at now+1 is left as it is.
			if(UnitPrespawner.current.units == null || !UnitPrespawner.current.units.ContainsKey(okey))
				if(!UnitPrespawner.current.Preorder(okey))
					shouldRefill = true;

			if(shouldRefill && UnitPrespawner.current.nextRefillTime > Time.time + 2.5f)
				UnitPrespawner.current.nextRefillTime = Time.time + 2.5f;
		}

		// This default also feeds the busy and minigame messages, which strip the trailing "..."
		// to get a verb: "Using..." becomes "using".
		if(onUseString == string.Empty)
			onUseString =  "Using...";
	}

	public virtual void OnDisable()
	{
		// Undoes any renaming, such as a wreck taking another object's name when it is spawned.
		name = originalName;
		TargetAcquire.RemoveInteract(this);
		// Clears the shared busy marker so that a disabled object can't block use of every other
		// interactable.
		if(Interactable.current == this)
			Interactable.current = null;
	}

	public virtual void OnEnable()
	{
		TargetAcquire.AddInteract(this);
		StartCoroutine(SlowUpdate());
	}

	/// <summary>
	/// Runs until the coroutine is stopped. Because it polls only every 0.5 s, a 5 s cooldown can
	/// re-arm up to 0.5 s late.
	/// </summary>
	private IEnumerator SlowUpdate()
	{
		for(;;)
		{
			yield return new WaitForSeconds(0.5f);
			_SlowUpdate();
		}
	}

	private void _SlowUpdate()
	{
		if(wasUsed)
		{
			if(dispenserTimer != 0 && Time.time >= dispenserTimer)
			{
				interacting = false;
				wasUsed = false;
				dispenserTimer = 0;
			}
		}
	}

	/// <summary>
	/// Has three exclusive outcomes: blocked by a running minigame, blocked because another object
	/// is mid-use, or starting Interact. The first two only report to the player and play the error
	/// sound.
	/// </summary>
	public virtual void OnUse()
	{
		// don't reenter during our own processing
		if(interacting || !isInteractable || wasUsed) return;

		// scenario not ready
		if(requireScenario && requireScenario.name != Mission.scenario.name) return;

		// Opens the minigame's mission in the inventory and writes, for example, You must complete
		// "X" before using this Y.
		if(disableDuringMinigame && Mission.minigame != null)
		{
			InventoryUI.SetInspectMission(Mission.minigame);

			string verb = onUseString.ToLower();
			verb = Regex.Replace(verb, @"\.\.\.$", string.Empty);
			StatusConsole.Write(
				"You must complete \"" +
				Mission.minigame.name +
				"\" before " + verb + " this " + name + ".", Zigfrak.game.orange);

			Zigfrak.game.cameraController.audio.PlayOneShot(Zigfrak.game.errorSound);
		}

		// already busy
		else if(current)
		{
			// current is set only during a timed wait, so this message names the object whose wait
			// is in progress.
			string verb = current.onUseString.ToLower();
			verb = Regex.Replace(verb, @"\.\.\.$", string.Empty);
			StatusConsole.Write(
				"You are busy " + verb + " " +
				current.name +
				"...", Zigfrak.game.orange);

			Zigfrak.game.cameraController.audio.PlayOneShot(Zigfrak.game.errorSound);
		}

		else
		{
			if(requireUnstealthed)
			{
				VectorThrust vt = Zigfrak.player.GetComponent<VectorThrust>();
				if(vt && vt.stealth && vt.stealth.engaged)
				{
					Zigfrak.game.cameraController.audio.PlayOneShot(Zigfrak.game.errorSound);
					StatusConsole.Write(name + " can't see you!", color);
					return;
				}
			}

			// Set before the coroutine starts so that a second call in the same frame returns at
			// once.
			interacting = true;
			StartCoroutine(Interact());
		}
	}

	/// <summary>
	/// Waits interactTime, then either fails on the spawnChance roll, fails for a missing required
	/// item, or consumes that item, replaces the object, dispenses items and grants XP.
	/// </summary>
	private IEnumerator Interact()
	{
		// The message colour is halfway between color and white. Gray (0.5,0.5,0.5,1) gives
		// (0.75,0.75,0.75,1).
		if(onUseString != string.Empty)
			StatusConsole.Write(name + ": " + onUseString, (color + Color.white) * 0.5f);

		// With interactTime at zero or below there is no wait and current is never set, so the
		// result is applied in the same frame.
		if(interactTime > 0)
		{
			if(beam)
				beam.target = Zigfrak.player;

			Zigfrak.game.cameraController.audio.PlayOneShot(Zigfrak.game.mouseOverBeep);
			interacting = true;

			interactedTime = Time.time;
			current = this;

			yield return new WaitForSeconds(interactTime);
		}

		interacting = false;
		current = null;

		if(beam)
			beam.target = null;

		// A failed roll marks the object used without a timer, so polling never re-arms it. It is
		// deactivated after objectDestroyTime.
		if(spawnChance < 1 && UnityEngine.Random.value > spawnChance)
		{
			Zigfrak.game.cameraController.audio.PlayOneShot(Zigfrak.game.errorSound);
			wasUsed = true;
			if(failedToSpawnMessage != string.Empty)
				StatusConsole.Write(failedToSpawnMessage, Zigfrak.game.red);

			Recycler.Deactivate(gameObject, objectDestroyTime);
		}

		else
		{
			// check for requirement
			if(requireItem)
			{
				// The required item is matched by name. If it is missing, re-arming is scheduled
				// 0.125 s ahead so the player can retry once they have it. If it is present, it is
				// removed and recycled, so it is consumed.
				Item iter = Zigfrak.playerInventory.GetItem(requireItem.name);
				if(!iter)
				{
					StatusConsole.Write("Requires", Zigfrak.game.red, requireItem);
					Zigfrak.game.cameraController.audio.PlayOneShot(Zigfrak.game.errorSound);
					wasUsed = true;
					dispenserTimer = Time.time + 0.125f;
					yield break;
				}
				else
				{
					if(onUseString != string.Empty)
						StatusConsole.Write(onUseString, color);

					Zigfrak.playerInventory.RemoveItem(iter);
					iter.Recycle();
				}
			}

			Zigfrak.Throw(ZigEvent.UsedPrefab, gameObject, null);

			Item item = null;

			// replace with prefab
			if(replaceWithPrefab)
			{
				// The parent is captured before deactivation so that the replacement can be placed
				// under the same parent further down.
				Transform parentTransform = transform.parent;
				Recycler.Deactivate(gameObject);

				Transform t = null;
				DestroyMethod destroyMethod = default(DestroyMethod);

				ReplacementObjectType type = replacementObjectType;
				if(type == ReplacementObjectType.Pickup)
				{
					item = replaceWithPrefab.GetComponent<Item>();
					// The pickup position and rotation come from this object. A positive
					// objectDestroyTime limits how long it lives.
					t = Pickup.Spawn(item, transform.position);
					if(copyScale)
						t.localScale = transform.localScale;
					t.rotation = transform.rotation;
					if(objectDestroyTime > 0)
						Recycler.Deactivate(t.gameObject, objectDestroyTime);

					destroyMethod = DestroyMethod.RecycleObject;
				}
				else if(type == ReplacementObjectType.CombatUnit)
				{
					CombatUnit cu = CombatUnit.Spawn(replaceWithPrefab.name, 0, true);
					if(replacementUnitMutator)
						cu.Mutate(replacementUnitMutator);

					t = cu.transform;
					t.position = transform.position;
					if(copyScale)
						t.localScale = transform.localScale;
					t.rotation = transform.rotation;
					if(objectDestroyTime > 0)
						cu.Recycle(objectDestroyTime);

					destroyMethod = DestroyMethod.RecycleUnit;
				}
				else if(type == ReplacementObjectType.Prefab)
				{
					// Prefab replacements come through the Recycler. copyMesh hands over this
					// object's mesh when both objects have a MeshFilter.
					t = Recycler.Activate(replaceWithPrefab, transform.position, transform.rotation);
					if(copyMesh)
					{
						MeshFilter thisMesh = transform.GetComponent<MeshFilter>();
						MeshFilter thatMesh = t.GetComponent<MeshFilter>();
						if(thisMesh && thatMesh)
							thatMesh.mesh = thisMesh.mesh;
					}
					if(copyScale)
						t.localScale = transform.localScale;
					if(objectDestroyTime > 0)
						Recycler.Deactivate(t.gameObject, objectDestroyTime);

					if(showNameOnWreck)
						t.name = name;

					destroyMethod = DestroyMethod.RecycleObject;
				}

				// restore parenthood and (de)activate
				t.parent = parentTransform;

				if(spawnMessage != string.Empty)
					StatusConsole.Write(spawnMessage, Zigfrak.game.green);

				if(targetOnSpawn && Zigfrak.playerTA)
					Zigfrak.playerTA.SetTarget(t);

				// Every replacement is removed on a jump-drive use. A second event is registered
				// only when it differs, which avoids registering the same event twice.
				DestroyOnEvent.Register(t.gameObject, ZigEvent.UsedJumpDrive, destroyMethod);

				if(destroyPrefabOnEvent != ZigEvent.None && destroyPrefabOnEvent != ZigEvent.UsedJumpDrive)
					DestroyOnEvent.Register(t.gameObject, destroyPrefabOnEvent, destroyMethod);
			}

			else
			{
				// With no replacement the object itself lingers for objectDestroyTime seconds.
				// Zero or less keeps it.
				if(objectDestroyTime > 0)
					Recycler.Deactivate(gameObject, objectDestroyTime);
			}

			// dispense items, typically missions
			if(dispenserItems != null && dispenserItems.Length > 0)
			{
				// Mission history is keyed by item name and is checked both for repeats and for
				// prerequisites.
				var history = Zigfrak.playerKC.missionHistory;

				foreach(Item i in dispenserItems)
				{
					item = i;

					// only dispense while the player is on the involved mission
					if(item.involvesMission && ! Inventory.IsPlayerOnMission(item.involvesMission))
					{
						continue;
					}

					// check for prereq
					if(item.type == ItemType.Mission)
					{
						// not repeatable and already done
						Mission mission = item.GetComponent<Mission>();
						if(! mission.isRepeatable && history.ContainsKey(item.name))
						{
							continue;
						}

						// check for missing prereqs
						bool prereqsDone = true;
						if(mission.prereqs != null && mission.prereqs.Length > 0)
						{
							foreach(Mission prereq in mission.prereqs)
							{
								if(prereq && ! history.ContainsKey(prereq.name))
								{
									prereqsDone = false;
									break;
								}
							}
						}

						// require prerqs not done
						if(! prereqsDone)
						{
							continue;
						}
					}

					// When missions are queued they become pending in the UI instead of entering
					// the inventory. Other items are spawned by name, and if the inventory refuses
					// one, credits are given instead.
					if(item.type == ItemType.Mission && queuePendingMissions)
						InventoryUI.SetPendingMission(item.GetComponent<Mission>());

					else
					{
						Item g = Item.Spawn(item.name);
						if(! Zigfrak.playerInventory.AddItem(g))
						{
							Zigfrak.playerInventory.RewardCreditsInstead(g);
							g.Recycle();
						}
					}
				}

				// For example, with a cooldown of 5 and a limit of 5, each use re-arms 5 s later.
				// The fifth use takes the count from 1 to 0 and deactivates the object after 2.5
				// s. A limit of zero or below means unlimited uses.
				wasUsed = true;

				// slow down
				dispenserTimer = Time.time + dispenserCooldown;
				if(dispenserLimit > 0)
				{
					--dispenserRemaining;

					if(dispenserRemaining == 0)
						Recycler.Deactivate(gameObject, dispenserCooldown * 0.5F);
				}
			}

			Zigfrak.game.cameraController.audio.PlayOneShot(Zigfrak.game.mouseDownBeep);
			// Non-dispenser objects leave dispenserTimer at zero, so this makes them single-use.
			wasUsed = true;

			if(rewardXP > 0)
			{
				// rewardXP is a fraction of the XP for the current level. For example, 1000 × 0.05
				// grants 50, and a total below 1 grants nothing.
				float xp = Zigfrak.playerKC.XPForLevel() * rewardXP;

				if(xp >= 1)
				{
					Zigfrak.playerKC.AddMetric(Metric.Experience, (int)xp);
				}
			}

			yield return 1;
		}
	}

	public float rewardXP = 0f;
	public bool disableDuringMinigame;

	public bool showNameOnWreck = true;
	public static Interactable current;

	/// <summary>
	/// With remote use allowed, the player's remote range, or the default range, replaces this
	/// object's own maxDistance.
	/// </summary>
	public virtual float MaxDistance()
	{
		return allowRemote ?
			(!RemoteControl.playerRemote ?
				RemoteControl.defaultDistance :
				RemoteControl.playerRemote.maxDistance) :
			maxDistance;
	}
}
