/*
 * Builds combat units at runtime from UnitProfile assets loaded from Resources, and moves player
 * control between units. Spawn first asks the UnitPrespawner pool for a unit and otherwise builds
 * a fresh GameObject, then Init adds mesh, physics, damage, targeting, inventory, dock, ports and
 * engines in a fixed order. Recycle resets a unit to its profile's defaults and hands it back to
 * the pool, while Mutate layers a UnitMutator's flags, name, items, mission loot and loot tables
 * on top of a unit. TakeControl, Capture and TransferControlTo repoint the Zigfrak player
 * references, stats and transferable items to another unit. Items arrive through coroutines
 * guarded by the addingItems, addedItems and addedMutatorItems flags, and the static
 * playerThreatLevel is computed from the player's gear and read when scaling enemies.
 */
using System;
using Boo.Lang.Runtime;
using System.Collections;
using System.Collections.Generic;
using UnityScript.Lang;
using UnityEngine;

/// <summary>
/// MonoBehaviour for one unit (ship, large ship or station) whose components are all added in code
/// from its profile rather than authored in a scene; profile must be set before Init or InitModel
/// runs, as both Spawn overloads do.
/// </summary>
[Serializable]
public class CombatUnit : MonoBehaviour
{
	/// <summary>
	/// Set by _CopyMeshFromProfile to the MeshFilter it adds; its mesh is the profile's shared
	/// mesh.
	/// </summary>
	private MeshFilter filter;
	/// <summary>
	/// Only Init assigns this, so units built through InitModel keep the empty default.
	/// </summary>
	public string profileName = string.Empty;
	/// <summary>
	/// Source asset for almost every setting here; _Recycle and ResetRigidbody read it again to
	/// undo mutator and runtime changes, so it must stay assigned for the unit's whole life.
	/// </summary>
	public UnitProfile profile;
	public Guidance guidance;
	public Autopilot autopilot;
	public VectorThrust thrust;
	public TargetAcquire ta;
	public TakeDamage td;
	public KillCount kc;
	public Dock dock;
	public Inventory inventory;
	public MissionEndpoint endpoint;
	public AudioSource audioSource;
	public TargetToggler toggler;
	public ControlTarget control;
	public UnitDisabler disabler;
	/// <summary>
	/// Name before any mutator prefix, suffix or replaceName, or the player name set by
	/// TakeControl; _Recycle restores name from it.
	/// </summary>
	public string originalName;
	public bool isCapturable;
	public UnitProfile captureShip;
	public ResearchType requireResearchType;
	public int requireResearchPoints;
	public int requireLevel;
	public TechType techType;
	public Texture2D thumbnail;
	public AudioClip ambientSound;
	/// <summary>
	/// Only Mutate changes this in the code shown: clearLazyLoot nulls it and mutator tables are
	/// appended after any existing ones.
	/// </summary>
	public LazyLootTable[] lazyLootTables;
	/// <summary>
	/// Profile cache keyed by asset name, filled the first time the building Spawn overload runs
	/// while it is null or empty; LookupProfile reads it.
	/// </summary>
	public static Dictionary<string,UnitProfile> cachedResources;
	public bool wasRecycled;
	/// <summary>
	/// Created by Init only when the profile has an armorPrefab, so it can be null;
	/// RestoreEquippedItems and RecalculatePlayerThreatLevel test it before use.
	/// </summary>
	public ItemPort armorPort;
	/// <summary>
	/// Init always creates this port; _AddComponents then sets the base shield to 0 when the
	/// profile says the shield comes from a port.
	/// </summary>
	public ItemPort shieldPort;
	public ItemPort cloakPort;
	public bool isBoss;
	public UnitType type;
	/// <summary>
	/// True while an AddItems coroutine is filling the inventory; addedItems turns true once it
	/// finishes. _Recycle clears both.
	/// </summary>
	public bool addingItems;
	public bool addedItems;
	/// <summary>
	/// Makes _AddMutatorItems run at most once between recycles, whether it is reached from Mutate
	/// or from DelayedItemLoad.
	/// </summary>
	public bool addedMutatorItems;
	/// <summary>
	/// Written by RecalculatePlayerThreatLevel, clamped to 1..maxThreatLevel, and read by
	/// ScaleUnitToThreatLevel on other units.
	/// </summary>
	public static int playerThreatLevel = 1;
	public static int maxThreatLevel = 105;
	/// <summary>
	/// Remembered by Mutate so DelayedItemLoad can add that mutator's items later; null means no
	/// items are pending.
	/// </summary>
	private UnitMutator lastMutator;
	/// <summary>
	/// The multiplier and its expiry time (in Time.time seconds) are kept together; an expiry of 0
	/// or any past time makes GetDamageMultiplier return 1.
	/// </summary>
	private float damageMultiplier = 1f;
	private float damageMultiplierExpires;
	/// <summary>
	/// Separate expiry for the berserk state, so it can run on a different timer from the
	/// multiplier or be off while a multiplier is active.
	/// </summary>
	private float berserkExpires;
	
	/// <summary>
	/// Without a prespawner pool the unit is destroyed outright. With a pool the reset runs as a
	/// coroutine hosted on Zigfrak.game, because _Recycle deactivates this GameObject mid-way and a
	/// coroutine running on an inactive object would stop before it reached AddUnit.
	/// </summary>
	virtual public void Recycle()
	{
		CombatUnit _self = this;
		if((UnityEngine.Object)UnitPrespawner.current == (UnityEngine.Object)null)
		{
			UnityEngine.Object.Destroy(this.gameObject);
		}
		else
		{
			Zigfrak.game.StartCoroutine(_self._Recycle());
		};
	}
	
	/// <summary>
	/// Puts the unit back to its profile defaults so the pool can reuse it: it mirrors the
	/// targeting setup in _AddComponents, strips mutation-only mission loot and effects, clears the
	/// item flags, then deactivates and waits one frame before handing the unit to the pool.
	/// </summary>
	private IEnumerator _Recycle()
	{
		// The recycle event and the ResetStates broadcast go out first, while the components and
		// their state are still intact.
		Zigfrak.Throw(ZigEvent.RecycledUnit, this.gameObject, null);
		this.SendMessage("ResetStates", SendMessageOptions.DontRequireReceiver);
		this.wasRecycled = true;
		this.name = this.originalName;
		// These assignments repeat the targeting setup from _AddComponents, which undoes what
		// Mutate may have set (dummy, imposter, target preference).
		this.ta.isDummy = this.profile.isDummy;
		this.ta.isImposter = this.profile.isImposter;
		this.ta.isStation = this.profile.type == UnitType.Station;
		if(this.profile.targetPref != TargetPref.None)
		{
			this.ta.targetPref = this.profile.targetPref;
		};
		this.ta.targetType = this.profile.targetType;
		if(!this.profile.autoAcquire)
		{
			this.ta.autoAcquire = false;
			this.ta.targetPref = TargetPref.None;
		};
		this.ta.shortAttentionSpan = this.profile.shortAttentionSpan;
		this.ta.useDealerTarget = true;
		this.td.hasShieldPort = this.profile.hasShieldPort;
		// Both are reset to null rather than false; TakeDamage is left to work them out again.
		this.td.hasShield = null;
		this.td.hasArmor = null;
		// Missions come back from the profile's endpoint. When the profile has none, any missions
		// a mutator merged in are emptied so they don't carry over to the next spawn.
		MissionEndpoint profileEndpoint = (MissionEndpoint)this.profile.GetComponent(typeof(MissionEndpoint));
		if((UnityEngine.Object)profileEndpoint != (UnityEngine.Object)null)
		{
			this.endpoint.missions = profileEndpoint.missions;
		}
		else
		{
			if((UnityEngine.Object)this.endpoint != (UnityEngine.Object)null && this.endpoint.missions != null && this.endpoint.missions.Length != 0)
			{
				this.endpoint.missions = new Mission[0];
			};
		};
		// Restores mass, drag and kinematic state from the profile, which may have been changed
		// while the unit was in use.
		this.ResetRigidbody();
		// Takes the unit out of target acquisition while it sits in the pool; Spawn adds it back
		// with AddTarget.
		TargetAcquire.RemoveTarget(this.ta);
		// Mutation loot is gathered in a first pass and removed in a second, because removing
		// entries from missionLoot while enumerating it would break the enumerator. Loot copied
		// from the profile (wasMutation false) stays on the unit.
		if(this.inventory.missionLoot.Count != 0)
		{
			List<MissionLoot> mutationLoot = new List<MissionLoot>();
			IEnumerator lootEnumerator = UnityRuntimeServices.GetEnumerator(this.inventory.missionLoot);
			while (lootEnumerator.MoveNext())
			{
				MissionLoot loot = (MissionLoot)lootEnumerator.Current;
				if((UnityEngine.Object)loot != (UnityEngine.Object)null && loot.wasMutation)
				{
					mutationLoot.Add(loot);
				}
			}
			foreach (MissionLoot loot in mutationLoot)
			{
				this.inventory.missionLoot.Remove(loot);
				UnityEngine.Object.Destroy(loot);
			}
			mutationLoot.Clear();
		};
		// Clearing these lets the next Spawn or Mutate add items again; lastMutator null also
		// makes DelayedItemLoad only mark mutator items as added.
		this.addingItems = false;
		this.addedItems = false;
		this.addedMutatorItems = false;
		this.lastMutator = null;
		this.damageMultiplier = 1;
		this.damageMultiplierExpires = 0;
		this.berserkExpires = 0;
		// Iterates a copy because recycling an effect may change inventory.effects; null entries
		// are skipped and the list is cleared afterwards.
		List<Item> effects = new List<Item>(this.inventory.effects);
		foreach (Item effect in effects)
		{
			if((UnityEngine.Object)effect == (UnityEngine.Object)null)
			{
				continue;
			};
			effect.Recycle();
		}
		this.inventory.effects.Clear();
		// Deactivated first, then one frame passes before AddUnit, so the pool only takes units
		// that are already inactive.
		this.gameObject.SetActiveRecursively(false);
		yield return null;
		UnitPrespawner.current.AddUnit(this);
	}
	
	/// <summary>
	/// The player's unit is always destroyed immediately; any other unit is recycled through
	/// Zigfrak.DestroyWithMethod after the given delay in seconds.
	/// </summary>
	virtual public void Recycle(float time)
	{
		if(this == Zigfrak.playerUnit)
		{
			UnityEngine.Object.Destroy(this.gameObject);
		}
		else
		{
			Zigfrak.DestroyWithMethod(this.gameObject, DestroyMethod.RecycleUnit, time);
		};
	}
	
	/// <summary>
	/// Tries the pool first and falls back to building a new unit when there is no prespawner or
	/// Activate returns null. A level of 0 takes the player's level in SetLevel. Only units that
	/// were recycled before have their inventory emptied and refilled here; AddItems runs as a
	/// coroutine on the prespawner while engines (for non-stations) and weapons are added right
	/// away. Every pooled unit is registered again as a target.
	/// </summary>
	public static CombatUnit Spawn(string unitName, int level, bool withItems)
	{
		CombatUnit spawnedUnit = null;
		if((UnityEngine.Object)UnitPrespawner.current == (UnityEngine.Object)null)
		{
		}
		else
		{
			spawnedUnit = UnitPrespawner.current.Activate(unitName, withItems);
			if((UnityEngine.Object)spawnedUnit != (UnityEngine.Object)null)
			{
				spawnedUnit.SetLevel(level);
				if(spawnedUnit.wasRecycled)
				{
					spawnedUnit.inventory.UnequipAllItems();
					spawnedUnit.inventory.Clear();
					if(withItems)
					{
						UnitPrespawner.current.StartCoroutine(spawnedUnit.AddItems());
						if(spawnedUnit.type != UnitType.Station)
						{
							spawnedUnit._AddEngineItems();
						};
						spawnedUnit._AddWeaponItems();
						spawnedUnit.EquipWeapons();
					};
				};
				TargetAcquire.AddTarget(spawnedUnit.ta);
			};
		};
		if((UnityEngine.Object)spawnedUnit == (UnityEngine.Object)null)
		{
			// A fresh unit built this way is never a model; it can be null when no profile matches
			// unitName.
			spawnedUnit = CombatUnit.Spawn(unitName, false, level, withItems);
		};
		return spawnedUnit;
	}
	
	/// <summary>
	/// Coerces unitName to a string and returns null when the cache is missing or has no entry for
	/// that name, rather than throwing.
	/// </summary>
	public static UnitProfile LookupProfile(object unitName)
	{
		return ((CombatUnit.cachedResources == null)    || !RuntimeServices.ToBool(CombatUnit.cachedResources.ContainsKey((string)RuntimeServices.Coerce(unitName, typeof(string)))))? (UnitProfile)null : (UnitProfile)CombatUnit.cachedResources[(string)RuntimeServices.Coerce(unitName, typeof(string))];
	}
	
	/// <summary>
	/// Builds a brand-new unit. If the cache is empty it first loads every UnitProfile under the
	/// "UnitProfile" Resources folder, keyed by asset name, so a later asset with the same name
	/// replaces an earlier one. An unknown name logs an error and returns null. profile and type
	/// are set before Init or InitModel because both read them straight away.
	/// </summary>
	public static CombatUnit Spawn(string unitName, bool isModel, int level, bool withItems)
	{
		if((CombatUnit.cachedResources == null)    || CombatUnit.cachedResources.Count == 0)
		{
			CombatUnit.cachedResources = new Dictionary<string,UnitProfile>();
			{
				IEnumerator profileEnumerator = null;
				try
				{
					profileEnumerator = UnityRuntimeServices.GetEnumerator(Resources.LoadAll("UnitProfile", typeof(UnitProfile)));
					while (profileEnumerator.MoveNext())
					{
						UnitProfile loadedProfile = (UnitProfile)profileEnumerator.Current;
						CombatUnit.cachedResources[loadedProfile.name] = loadedProfile;
					}
				}
				finally
				{
					// The enumerator from the Resources list is disposed if it implements
					// IDisposable, even when loading throws.
					IDisposable disposable = profileEnumerator as IDisposable;
					if (disposable != null) disposable.Dispose();
				}
			}
		};
		UnitProfile profile = CombatUnit.LookupProfile(unitName);
		if((UnityEngine.Object)profile == (UnityEngine.Object)null)
		{
			Debug.LogError("BUG: Could not load profile named \"" + unitName + "\"");
			return null;
		};
		GameObject go = new GameObject();
		CombatUnit cu = (CombatUnit)go.AddComponent(typeof(CombatUnit));
		cu.profile = profile;
		cu.type = profile.type;
		// A model unit only gets a mesh, skin and pulse for display, with no physics, inventory or
		// combat components.
		if(isModel)
		{
			cu.InitModel(unitName);
		}
		else
		{
			cu.Init(unitName, level, withItems);
		};
		return cu;
	}
	
	/// <summary>
	/// Spawns each mutator item by name, gives it this unit as owner, mutates it and adds it to the
	/// inventory, recycling it when the inventory refuses. With delayed false there is no yield at
	/// all, so the whole coroutine finishes inside the StartCoroutine call; with delayed true it
	/// spreads the work over frames, up to two yields per item.
	/// </summary>
	private IEnumerator _AddMutatorItems(UnitMutator mutator, bool delayed)
	{
		// The flag is set before any item is added, so a second call made during a delayed run
		// also returns at once.
		if(this.addedMutatorItems)
		{
			yield break;
		};
		this.addedMutatorItems = true;
		Item instance = null;
		if((mutator.inventoryItems != null))
		{
			for(int i = 0; i < mutator.inventoryItems.Length; ++i)
			{
				instance = Item.Spawn(mutator.inventoryItems[i].name);
				instance.owner = this.transform;
				instance.Mutate();
				if(delayed)
				{
					yield return null;
				};
				if(!this.inventory.AddItem(instance))
				{
					if(delayed)
					{
						yield return null;
					};
					instance.Recycle();
				}
				else
				{
					// An added item that is active is switched off and on again when the unit is
					// active, which makes Unity run its disable and enable callbacks again now
					// that it is in the inventory. On an inactive unit it is made inactive
					// instead, to match the unit.
					if(instance.gameObject.active)
					{
						if(this.gameObject.active)
						{
							instance.gameObject.active = false;
							instance.gameObject.active = true;
						}
						else
						{
							instance.gameObject.SetActiveRecursively(false);
						};
					};
				};
				if(delayed)
				{
					yield return null;
				};
			};
		};
		if((mutator.inventoryItemSets != null))
		{
			for(int i2 = 0; i2 < mutator.inventoryItemSets.Length; ++i2)
			{
				// Null entries in an item set are skipped. Unlike the loop above, items here are
				// only deactivated when the unit is inactive, never toggled.
				for(int j = 0; j < mutator.inventoryItemSets[i2].items.Length; ++j)
				{
					if((UnityEngine.Object)mutator.inventoryItemSets[i2].items[j] == (UnityEngine.Object)null)
					{
						continue;
					};
					instance = Item.Spawn(mutator.inventoryItemSets[i2].items[j].name);
					instance.owner = this.transform;
					instance.Mutate();
					if(delayed)
					{
						yield return null;
					};
					if(this.inventory.AddItem(instance))
					{
						if(!this.gameObject.active)
						{
							instance.gameObject.SetActiveRecursively(false);
						};
					}
					else
					{
						instance.Recycle();
					};
					if(delayed)
					{
						yield return null;
					};
				};
			};
		};
		// Lets empty weapon ports pick up any weapon the mutator just added.
		this.EquipWeapons();
	}
	
	/// <summary>
	/// Applies a mutator on top of the current unit. Boolean options only ever turn things on: a
	/// false value in the mutator leaves the unit as it is, and TargetPref.None keeps the current
	/// preference. A null mutator is ignored and is not remembered as lastMutator.
	/// </summary>
	public virtual void Mutate(UnitMutator mutator)
	{
		CombatUnit _self = this;
		if((UnityEngine.Object)mutator == (UnityEngine.Object)null)
		{
			return;
		};
		this.lastMutator = mutator;
		if(mutator.targetPref != TargetPref.None)
		{
			this.ta.targetPref = mutator.targetPref;
		};
		if(mutator.missionLootOnly)
		{
			this.td.missionLootOnly = true;
		};
		if(mutator.makeUnkillable)
		{
			this.td.unkillable = true;
		};
		if(mutator.makeNonTargetable)
		{
			// The dock keeps its own copy of targetability, so both are cleared together.
			this.ta.targetable = false;
			this.dock.wasTargetable = false;
		};
		if(mutator.makeDummy)
		{
			this.ta.isDummy = true;
		};
		if(mutator.makeImposter)
		{
			this.ta.isImposter = true;
		};
		if(mutator.makeCrippled)
		{
			this.td.isCrippled = true;
		};
		if(mutator.makeBoss)
		{
			this.isBoss = true;
		};
		if((UnityEngine.Object)mutator.wreckPrefab != (UnityEngine.Object)null)
		{
			this.td.wreckPrefab = mutator.wreckPrefab;
		};
		if(mutator.hasShieldPort)
		{
			this.td.hasShieldPort = true;
		};
		// replaceName wins; otherwise prefix and suffix wrap the current name with spaces. For
		// example, a unit named "Raider" with prefix "Elite" and suffix "Mk2" becomes "Elite
		// Raider Mk2". Because the current name is used, applying a second mutator wraps the name
		// again.
		if(!string.IsNullOrEmpty(mutator.replaceName) && mutator.replaceName != string.Empty)
		{
			this.name = mutator.replaceName;
		}
		else
		{
			if(!string.IsNullOrEmpty(mutator.prefix) && mutator.prefix != string.Empty)
			{
				this.name = mutator.prefix + " " + this.name;
			};
			if(!string.IsNullOrEmpty(mutator.suffix) && mutator.suffix != string.Empty)
			{
				this.name = this.name + " " + mutator.suffix;
			};
		};
		// Vendor stations skip this step. Their mutator items are added later through
		// DelayedItemLoad, which uses the lastMutator stored above.
		if(this.type != UnitType.Station || !this.inventory.isVendor)
		{
			this.StartCoroutine_Auto(_self._AddMutatorItems(mutator, false));
		};
		{
			// Each MissionLoot on the mutator is copied into a new component flagged wasMutation,
			// so _Recycle can tell it apart from profile loot and remove it.
			MissionLoot[] mutatorLoots = mutator.GetComponents<MissionLoot>();
			for(int i = 0; i < mutatorLoots.Length; ++i)
			{
				MissionLoot mutatorMissionLoot = mutatorLoots[i];
				MissionLoot mll = this.gameObject.AddComponent<MissionLoot>();
				UnityScript.Lang.Array loot_items = mutatorMissionLoot.items;
				mll.items = (Item[])loot_items.ToBuiltin(typeof(Item));
				mll.mission = mutatorMissionLoot.mission;
				mll.magicallyLoot = mutatorMissionLoot.magicallyLoot;
				mll.chance = mutatorMissionLoot.chance;
				mll.wasMutation = true;
				this.inventory.missionLoot.Add(mll);
			}
		};
		// Merges the mutator's missions into the endpoint without duplicates, keeping the existing
		// order and appending new ones; for example, [A, B] merged with [B, C] gives [A, B, C].
		MissionEndpoint mep = (MissionEndpoint)mutator.GetComponent<MissionEndpoint>();
		if((UnityEngine.Object)mep != (UnityEngine.Object)null)
		{
			List<Mission> missions = null;
			if(this.endpoint.missions != null && this.endpoint.missions.Length > 0)
			{
				missions = new List<Mission>(this.endpoint.missions);
			}
			else
			{
				missions = new List<Mission>();
			};
			for(int i = 0; i < mep.missions.Length; ++i)
			{
				if(!missions.Contains(mep.missions[i]))
				{
					missions.Add(mep.missions[i]);
				};
			};
			this.endpoint.missions = missions.ToArray();
		};
		// Clearing comes before appending, so a mutator that both clears and supplies tables
		// leaves only its own tables.
		if(mutator.clearLazyLoot)
		{
			this.lazyLootTables = null;
		};
		if(mutator.lazyLootTables != null && mutator.lazyLootTables.Length > 0)
		{
			List<LazyLootTable> llts = new List<LazyLootTable>();
			LazyLootTable lazyLootTable = null;
			if(this.lazyLootTables != null)
			{
				{
					IEnumerator existingTables = this.lazyLootTables.GetEnumerator();
					while (existingTables.MoveNext())
					{
						LazyLootTable lazyLootTable2 = (LazyLootTable)existingTables.Current;
						{
							lazyLootTable = lazyLootTable2;
							llts.Add(lazyLootTable2);
						}
					}
				}			
			};
			{
				IEnumerator mutatorTables = mutator.lazyLootTables.GetEnumerator();
				while (mutatorTables.MoveNext())
				{
					LazyLootTable lazyLootTable3 = (LazyLootTable)mutatorTables.Current;
					{
						lazyLootTable = lazyLootTable3;
						llts.Add(lazyLootTable3);
					}
				}
			};
			this.lazyLootTables = llts.ToArray();
		};
	}
	
	/// <summary>
	/// Full setup of a live unit. The order matters: mesh and physics come first; inventory and
	/// dock must exist before _AddComponents, which populates the inventory and wires it to the
	/// dock; engine ports exist before engine items are added; weapon ports are created before
	/// weapon items and EquipWeapons.
	/// </summary>
	virtual public void Init(string unitName, int level, bool withItems)
	{
		CombatUnit _self = this;
		this.name = unitName;
		this.originalName = unitName;
		profileName = unitName;
		_CopyMeshFromProfile();
		_CopyPhysicsFromProfile();
		this.inventory = (Inventory)this.gameObject.AddComponent(typeof(Inventory));
		this.inventory.combatUnit = this;
		this.dock = (Dock)this.gameObject.AddComponent(typeof(Dock));
		this.dock.SetCombatUnit(this);
		this.inventory.dock = this.dock;
		this.dock.inventory = this.inventory;
		// Large units start with station-style docking; TakeControl turns it off again when the
		// player takes a Large unit.
		if(this.profile.type == UnitType.Station || this.profile.type == UnitType.Large)
		{
			this.dock.isStation = true;
		};
		// Port objects are children at the unit's origin with identity rotation and unit scale, so
		// items equipped in them line up with the hull.
		GameObject shieldPortGO = new GameObject();
		shieldPortGO.name = "Main Shield Port";
		shieldPortGO.transform.parent = this.transform;
		shieldPortGO.transform.localPosition = Vector3.zero;
		shieldPortGO.transform.localRotation = Quaternion.identity;
		shieldPortGO.transform.localScale = Vector3.one;
		this.shieldPort = (ItemPort)shieldPortGO.AddComponent(typeof(ItemPort));
		if(this.profile.armorPrefab != (UnityEngine.Object)null)
		{
			GameObject armorPortGO = new GameObject();
			armorPortGO.name = "Armor/Overshield Port";
			armorPortGO.transform.parent = this.transform;
			armorPortGO.transform.localPosition = Vector3.zero;
			armorPortGO.transform.localRotation = Quaternion.identity;
			armorPortGO.transform.localScale = Vector3.one;
			this.armorPort = (ItemPort)armorPortGO.AddComponent(typeof(ItemPort));
		};
		GameObject cloakPortGO = new GameObject();
		cloakPortGO.name = "Cloak Port";
		cloakPortGO.transform.parent = this.transform;
		cloakPortGO.transform.localPosition = Vector3.zero;
		cloakPortGO.transform.localRotation = Quaternion.identity;
		cloakPortGO.transform.localScale = Vector3.one;
		this.cloakPort = (ItemPort)cloakPortGO.AddComponent(typeof(ItemPort));
		_self._AddComponents(level, withItems);
		this.inventory.kc = this.kc;
		if(this.type != UnitType.Station)
		{
			_self._AddEnginePortsFromProfile();
			_self._AddEnginesFromProfile(withItems);
		};
		// Uses the last shared material as the shield layer only when there is more than one
		// material and it has a _TintColor. For example, with 3 materials index 2 is checked, and
		// its tint becomes the TakeDamage shield colour and a Pulsate is added.
		int shieldIndex = checked(this.renderer.sharedMaterials.Length - 1);
		if(this.renderer.sharedMaterials.Length > 1 && this.renderer.sharedMaterials[shieldIndex].HasProperty("_TintColor"))
		{
			Pulsate pulse = (Pulsate)this.gameObject.AddComponent(typeof(Pulsate));
			this.td.shieldColor = this.renderer.sharedMaterials[shieldIndex].GetColor("_TintColor");
		};
		_self._AddWeaponPortsFromProfile();
		if(withItems)
		{
			_self._AddWeaponItems();
		};
		this.EquipWeapons();
		// The JumpDrivePort was added by _AddComponents; Init only stores the reference on the
		// inventory.
		this.inventory.jumpPort = (JumpDrivePort)this.gameObject.GetComponent(typeof(JumpDrivePort));
		this.toggler = (TargetToggler)this.gameObject.AddComponent(typeof(TargetToggler));
		if(this.profile.gunnerState == GunnerState.Siege)
		{
			this.toggler.SetGunsToSiegeAI(WeaponPortClass.None);
		};
		if(this.profile.type != UnitType.Station)
		{
			// Stations get no autopilot. The follow distances are fixed here rather than taken
			// from the profile.
			this.autopilot = (Autopilot)this.gameObject.AddComponent(typeof(Autopilot));
			this.autopilot.minFollowDistance = 6000;
			this.autopilot.maxFollowDistance = 30000;
			this.autopilot.useAvoidance = this.profile.useAvoidance;
		};
		this.disabler = (UnitDisabler)this.gameObject.AddComponent(typeof(UnitDisabler));
		this.isBoss = this.profile.isBoss;
	}
	
	/// <summary>
	/// Builds a display-only model. The object is kept inactive while Skinnable is added and given
	/// its textures, then switched back on, so the component's startup callbacks run after the
	/// textures are in place.
	/// </summary>
	virtual public void InitModel(string unitName)
	{
		this.name = unitName;
		this.originalName = unitName;
		_CopyMeshFromProfile();
		this.gameObject.active = false;
		{
			Skinnable skn = (Skinnable)this.gameObject.AddComponent(typeof(Skinnable));
			skn.textures = this.profile.textureSet.textures;
		};
		Pulsate pulse = (Pulsate)this.gameObject.AddComponent(typeof(Pulsate));
		this.transform.localScale = this.profile.modelScale;
		this.gameObject.active = true;
		this.gameObject.layer = 8;
	}
	
	/// <summary>
	/// The added MeshFilter shares the profile's mesh asset, and the renderer gets the profile's
	/// material array; scale comes from profile.localScale.
	/// </summary>
	virtual public void _CopyMeshFromProfile()
	{
		MeshFilter srcFilter = (MeshFilter)this.profile.GetComponent(typeof(MeshFilter));
		this.gameObject.AddComponent(typeof(MeshFilter));
		this.gameObject.AddComponent(typeof(MeshRenderer));
		this.filter = (MeshFilter)this.GetComponent(typeof(MeshFilter));
		this.filter.mesh = srcFilter.sharedMesh;
		this.transform.localScale = this.profile.localScale;
		this.renderer.materials = this.profile.renderer.sharedMaterials;
	}
	
	/// <summary>
	/// Stations get a convex MeshCollider unless the profile asks for a downgraded collider; all
	/// other units get a box collider sized from the profile's BoxCollider when it has one. The
	/// trigger setting is copied, and the Rigidbody must be added before ResetRigidbody configures
	/// it.
	/// </summary>
	virtual public void _CopyPhysicsFromProfile()
	{
		CombatUnit _self = this;
		if(this.profile.type == UnitType.Station && !this.profile.downgradeCollider)
		{
			MeshCollider col = (MeshCollider)this.gameObject.AddComponent(typeof(MeshCollider));
			col.convex = true;
		}
		else
		{
			BoxCollider col = (BoxCollider)this.gameObject.AddComponent(typeof(BoxCollider));
			BoxCollider src = (BoxCollider)this.profile.GetComponent(typeof(BoxCollider));
			if((UnityEngine.Object)src != (UnityEngine.Object)null)
			{
				col.center = src.center;
				col.size = src.size;
			};
		};
		if((UnityEngine.Object)this.profile.collider != (UnityEngine.Object)null && this.profile.collider.isTrigger)
		{
			this.gameObject.collider.isTrigger = true;
		};
		this.gameObject.AddComponent(typeof(Rigidbody));
		_self.ResetRigidbody();
	}
	
	/// <summary>
	/// Gravity is off and rotation is frozen for every type. Drag is set only for Small (0.5) and
	/// Large (2.5), so other types keep whatever drag the Rigidbody already has. Stations are made
	/// kinematic; the switch reads this.type while the kinematic check reads profile.type.
	/// </summary>
	private void ResetRigidbody()
	{
		this.rigidbody.mass = this.profile.mass;
		this.rigidbody.useGravity = false;
		this.rigidbody.freezeRotation = true;
		switch(this.type)
		{
			case UnitType.Small:
			{
				this.rigidbody.drag = 0.5f;
				this.rigidbody.angularDrag = 5f;
				break;
			}
			case UnitType.Large:
			{
				this.rigidbody.drag = 2.5f;
				this.rigidbody.angularDrag = 5f;
				break;
			}
		};
		if(this.profile.type == UnitType.Station)
		{
			this.rigidbody.isKinematic = true;
		};
	}
	
	/// <summary>
	/// Fills the inventory in three stages: LootTableSet components on the profile, then immediate
	/// item sets all within the current frame, then inventory item sets one item at a time with a
	/// yield after spawning and after adding. Because the unit can be destroyed between frames, the
	/// later stage checks this against null after each yield and stops if it is gone.
	/// </summary>
	virtual public IEnumerator AddItems()
	{
		this.addingItems = true;
		LootTableSet[] lootTables = (LootTableSet[])this.profile.GetComponents<LootTableSet>();
		for(int i = 0; i < lootTables.Length; ++i)
		{
			LootTableSet lootTable = lootTables[i];
			lootTable.AddItemsToInventory(this.inventory);
		};
		ItemSet itemSet = null;
		Item item = null;
		Item itemInstance = null;
		if(this.profile.immediateItemSets != null)
		{
			{
				IEnumerator immediateSets = this.profile.immediateItemSets.GetEnumerator();
				while (immediateSets.MoveNext())
				{
					ItemSet itemSet2 = (ItemSet)immediateSets.Current;
					{
						itemSet = itemSet2;
						if((UnityEngine.Object)itemSet == (UnityEngine.Object)null)
						{
							continue;
						};
						{
							IEnumerator immediateItems = itemSet.Items().GetEnumerator();
							while (immediateItems.MoveNext())
							{
								Item item2 = (Item)immediateItems.Current;
								{
									item = item2;
									if((UnityEngine.Object)item == (UnityEngine.Object)null)
									{
										continue;
									};
									PlaceboLoadingBar.Show();
									itemInstance = Item.Spawn(item.name);
									itemInstance.owner = this.transform;
									itemInstance.Mutate();
									// While the player's own unit is being filled,
									// Inventory.reprovisioning is held true; it is cleared only
									// after all sets are processed, further down.
									if((UnityEngine.Object)this.transform == (UnityEngine.Object)Zigfrak.player)
									{
										Inventory.reprovisioning = true;
									};
									if(this.inventory.AddItem(itemInstance))
									{
										if(!this.gameObject.active)
										{
											if((UnityEngine.Object)itemInstance == (UnityEngine.Object)null)
											{
												continue;
											};
											itemInstance.gameObject.SetActiveRecursively(false);
										};
									}
									else
									{
										if((UnityEngine.Object)itemInstance != (UnityEngine.Object)null)
										{
											itemInstance.Recycle();
										};
									};
								}
							}
						}
					}
				}
			}
		};
		if(this.profile.inventoryItemSets != null)
		{
			{
				IEnumerator inventorySets = this.profile.inventoryItemSets.GetEnumerator();
				while (inventorySets.MoveNext())
				{
					ItemSet itemSet3 = (ItemSet)inventorySets.Current;
					{
						itemSet = itemSet3;
						if((UnityEngine.Object)itemSet == (UnityEngine.Object)null)
						{
							continue;
						};
						{
							IEnumerator setItems = itemSet.Items().GetEnumerator();
							while (setItems.MoveNext())
							{
								Item item3 = (Item)setItems.Current;
								{
									item = item3;
									if((UnityEngine.Object)item == (UnityEngine.Object)null)
									{
										continue;
									};
									// Unity's overloaded equality reports a destroyed component as
									// null, so this stops the coroutine once the unit has been
									// destroyed between frames.
									if((UnityEngine.Object)this == (UnityEngine.Object)null)
									{
										yield break;
									};
									PlaceboLoadingBar.Show();
									itemInstance = Item.Spawn(item.name);
									itemInstance.owner = this.transform;
									itemInstance.Mutate();
									yield return null;
									if((UnityEngine.Object)this == (UnityEngine.Object)null)
									{
										yield break;
									};
									if((UnityEngine.Object)this.transform == (UnityEngine.Object)Zigfrak.player)
									{
										Inventory.reprovisioning = true;
									};
									if(this.inventory.AddItem(itemInstance))
									{
										if(!this.gameObject.active)
										{
											if((UnityEngine.Object)this == (UnityEngine.Object)null)
											{
												yield break;
											};
											if((UnityEngine.Object)itemInstance == (UnityEngine.Object)null)
											{
												continue;
											};
											itemInstance.gameObject.SetActiveRecursively(false);
										};
									}
									else
									{
										if((UnityEngine.Object)itemInstance != (UnityEngine.Object)null)
										{
											itemInstance.Recycle();
										};
									};
									yield return null;
								}
							}
						}
					}
				}
			}
		};
		if((UnityEngine.Object)this.transform == (UnityEngine.Object)Zigfrak.player)
		{
			Inventory.reprovisioning = false;
		};
		// Marks completion, equips any weapons that arrived, and pushes the inactive state down to
		// the new child items if the unit was inactive during loading.
		this.addedItems = true;
		this.addingItems = false;
		this.EquipWeapons();
		if(!this.gameObject.active)
		{
			this.gameObject.SetActiveRecursively(false);
		};
		PlaceboLoadingBar.Hide();
	}
	
	/// <summary>
	/// Copies profile data onto the unit and adds the combat components. The GameObject is inactive
	/// from the first step until near the end, so each component's fields are set before its
	/// startup callbacks run when it is switched back on.
	/// </summary>
	private void _AddComponents(int level, bool withItems)
	{
		this.isCapturable = this.profile.isCapturable;
		this.captureShip = this.profile.captureShip;
		this.requireResearchType = this.profile.requireResearchType;
		this.requireResearchPoints = this.profile.requireResearchPoints;
		this.requireLevel = this.profile.requireLevel;
		this.techType = this.profile.techType;
		this.thumbnail = this.profile.thumbnail;
		this.ambientSound = this.profile.ambientSound;
		this.gameObject.active = false;
		this.td = (TakeDamage)this.gameObject.AddComponent(typeof(TakeDamage));
		this.td.isCrippled = this.profile.isCrippled;
		this.td.wreckTTL = this.profile.wreckTTL;
		this.td.missionLootOnly = this.profile.missionLootOnly;
		this.td.baseHealth = this.profile.baseHealth;
		this.td.hasShieldPort = this.profile.hasShieldPort;
		// With a shield port the base shield is 0 and the shield comes from whatever item sits in
		// the port. For example, a profile with baseShield 500 and hasShieldPort true starts with
		// 0 shield until a shield is equipped.
		if(this.td.hasShieldPort)
		{
			this.td.baseShield = 0;
		}
		else
		{
			this.td.baseShield = this.profile.baseShield;
		};
		if(this.profile.lootBoxPrefab != (UnityEngine.Object)null)
		{
			this.td.lootBoxPrefab = this.profile.lootBoxPrefab;
		};
		if(this.profile.wreckPrefab != (UnityEngine.Object)null)
		{
			this.td.wreckPrefab = this.profile.wreckPrefab;
		};
		if(this.profile.explosionPrefab != (UnityEngine.Object)null)
		{
			this.td.explosionPrefab = this.profile.explosionPrefab;
		};
		this.td.SetCombatUnit(this);
		this.kc = (KillCount)this.gameObject.AddComponent(typeof(KillCount));
		this.kc.td = this.td;
		// Stations slowly rotate and get no Guidance; every other unit gets Guidance with the
		// profile's damping and fixed turn and shot angles.
		if(this.profile.type == UnitType.Station)
		{
			StationRotation roto = (StationRotation)this.gameObject.AddComponent(typeof(StationRotation));
			roto.speed = -2.5f;
		}
		else
		{
			this.guidance = (Guidance)this.gameObject.AddComponent(typeof(Guidance));
			this.guidance.damping = this.profile.damping;
			this.guidance.wantTurnAngle = 360;
			this.guidance.wantShotAngle = 10;
		};
		this.ta = (TargetAcquire)this.gameObject.AddComponent(typeof(TargetAcquire));
		this.ta.isDummy = this.profile.isDummy;
		this.ta.isImposter = this.profile.isImposter;
		this.ta.isStation = this.profile.type == UnitType.Station;
		if(this.profile.targetPref != TargetPref.None)
		{
			this.ta.targetPref = this.profile.targetPref;
		};
		this.ta.targetType = this.profile.targetType;
		if(!this.profile.autoAcquire)
		{
			this.ta.autoAcquire = false;
			this.ta.targetPref = TargetPref.None;
		};
		this.ta.shortAttentionSpan = this.profile.shortAttentionSpan;
		this.ta.useDealerTarget = true;
		this.ta.SetCombatUnit(this);
		// Populate runs before the vendor, bank and dialog settings are copied onto the inventory.
		this.inventory.Populate();
		this.inventory.dock = this.dock;
		this.inventory.isVendor = this.profile.isVendor;
		this.inventory.isBank = this.profile.isBank;
		this.inventory.hasMissions = this.profile.hasMissions;
		this.inventory.dialogOptions = this.profile.dialogOptions;
		this.inventory.dialogMissions = this.profile.dialogMissions;
		this.inventory.dialogPrereqs = this.profile.dialogPrereqs;
		this.inventory.dialogExclusionPrereqs = this.profile.dialogExclusionPrereqs;
		this.inventory.dialogSpawnItems = this.profile.dialogSpawnItems;
		// The unit is inactive at this point, so the AddItems coroutine is hosted on the
		// prespawner or on Zigfrak.game instead of on this unit. It runs on its own until the
		// first yield, which means the immediate item sets are added before the engine and weapon
		// ports exist.
		if(withItems)
		{
			if((UnityEngine.Object)UnitPrespawner.current != (UnityEngine.Object)null)
			{
				UnitPrespawner.current.StartCoroutine(this.AddItems());
			}
			else
			{
				Zigfrak.game.StartCoroutine(this.AddItems());
			};
		};
		JumpDrivePort jumpPort = (JumpDrivePort)this.gameObject.AddComponent(typeof(JumpDrivePort));
		jumpPort.techType = this.profile.techType;
		EngineProfile eProfile = null;
		// The first item of the thruster set supplies engine data: its prefab's EngineProfile
		// provides the explosion and wreck prefabs when the profile has none, plus finger prefabs
		// and their count.
		if((UnityEngine.Object)this.profile.thrusterItemSet != (UnityEngine.Object)null && this.profile.thrusterItemSet.items.Length > 0)
		{
			eProfile = (EngineProfile)this.profile.thrusterItemSet.items[0].prefab.GetComponent(typeof(EngineProfile));
		};
		if((UnityEngine.Object)eProfile != (UnityEngine.Object)null)
		{
			if((UnityEngine.Object)this.thrust != (UnityEngine.Object)null)
			{
				this.thrust.thrust = eProfile.force;
			};
			if((UnityEngine.Object)this.td != (UnityEngine.Object)null)
			{
				if(!this.profile.explosionPrefab)
				{
					this.td.explosionPrefab = eProfile.explosionPrefab;
				};
				if(!this.profile.wreckPrefab)
				{
					this.td.wreckPrefab = eProfile.wreckPrefab;
				};
				this.td.fingerPrefabs = eProfile.fingerPrefabs;
				this.td.numFingers = eProfile.numFingers;
				// Explosion force and range grow with unit size: Station 250000/50000, Large
				// 125000/25000, anything else 50000/12500.
				switch(this.type)
				{
					case UnitType.Station:
					{
						this.td.explosionForce = 250000;
						this.td.explosionRange = 50000;
						break;
					}
					case UnitType.Large:
					{
						this.td.explosionForce = 125000;
						this.td.explosionRange = 25000;
						break;
					}
					default:
					{
						this.td.explosionForce = 50000;
						this.td.explosionRange = 12500;
						break;
					}
				};
			};
		};
		{
			// Profile loot is copied without wasMutation, so it survives _Recycle, which removes
			// only mutation loot.
			MissionLoot[] profileLoots = this.profile.GetComponents<MissionLoot>();
			for(int i = 0; i < profileLoots.Length; ++i)
			{
				MissionLoot profileMissionLoot = profileLoots[i];
				MissionLoot mll = (MissionLoot)this.gameObject.AddComponent(typeof(MissionLoot));
				UnityScript.Lang.Array loot_items = profileMissionLoot.items;
				mll.items = (Item[])loot_items.ToBuiltin(typeof(Item));
				mll.mission = profileMissionLoot.mission;
				mll.magicallyLoot = profileMissionLoot.magicallyLoot;
				mll.chance = profileMissionLoot.chance;
				this.inventory.missionLoot.Add(mll);
			}
		};
		this.endpoint = (MissionEndpoint)this.gameObject.AddComponent(typeof(MissionEndpoint));
		this.inventory.missionEndpoint = this.endpoint;
		MissionEndpoint profileEndpoint = (MissionEndpoint)this.profile.GetComponent(typeof(MissionEndpoint));
		if((UnityEngine.Object)profileEndpoint != (UnityEngine.Object)null)
		{
			this.endpoint.missions = profileEndpoint.missions;
		};
		// Faction and level are set after reactivation; GetComponentsInChildren in SetFaction
		// skips inactive components by default, so calling it earlier would miss them.
		this.gameObject.active = true;
		this.SetFaction((int)this.profile.defaultFaction);
		this.SetLevel(level);
	}
	
	/// <summary>
	/// Creates one EnginePort per profile thruster position. Each position is scaled by
	/// profile.localScale component by component; for example, (1, 2, 3) with scale (2, 2, 2) gives
	/// (2, 4, 6). The position is set as a world position before parenting, and Unity keeps the
	/// world pose when the parent is assigned. Ports are named from 1 ("Engine Port 1") and replace
	/// inventory.enginePorts.
	/// </summary>
	private void _AddEnginePortsFromProfile()
	{
		List<EnginePort> new_ports = new List<EnginePort>();
		for(int index = 0; index < this.profile.thrusterPositions.Length; ++index)
		{
			Vector3 pos = this.profile.thrusterPositions[index];
			Vector3 new_pos = new Vector3(pos.x * this.profile.localScale.x, pos.y * this.profile.localScale.y, pos.z * this.profile.localScale.z);
			GameObject effect_go = new GameObject();
			effect_go.transform.position = new_pos;
			effect_go.transform.rotation = Quaternion.identity;
			effect_go.transform.name = "Engine Port " + checked(index + 1);
			effect_go.transform.parent = this.transform;
			EnginePort port = (EnginePort)effect_go.AddComponent(typeof(EnginePort));
			port.techType = this.profile.techType;
			new_ports.Add(port);
		};
		this.inventory.enginePorts = new_ports.ToArray();
		new_ports.Clear();
	}
	
	/// <summary>
	/// Spawns each non-null thruster item by name, with no Mutate call, and owned by this unit. An
	/// item the inventory refuses is logged and recycled. Does nothing when the profile has no
	/// thruster set.
	/// </summary>
	private void _AddEngineItems()
	{
		if(!this.profile.thrusterItemSet)
		{
			return;
		};
		Item srcItem = null;
		Item addItem = null;
		for(int i = 0; i < this.profile.thrusterItemSet.items.Length; ++i)
		{
			srcItem = this.profile.thrusterItemSet.items[i];
			if(!srcItem)
			{
				continue;
			};
			addItem = Item.Spawn(srcItem.name);
			addItem.owner = this.transform;
			if(!this.inventory.AddItem(addItem))
			{
				Debug.LogWarning("Could not add " + addItem.name + " to " + this.name, this.transform);
				addItem.Recycle();
			};
		};
	}
	
	private void _AddEnginesFromProfile(bool withItems)
	{
		CombatUnit _self = this;
		if(withItems)
		{
			_self._AddEngineItems();
		};
		// Engine items are added before VectorThrust exists; the thrust component only gets a
		// back-reference to this unit here.
		thrust = (VectorThrust)this.gameObject.AddComponent(typeof(VectorThrust));
		thrust.unit = this;
	}
	
	/// <summary>
	/// Only empty weapon ports call FindWeapon, so ports that already hold an item keep it; a null
	/// port array is skipped.
	/// </summary>
	virtual public void EquipWeapons()
	{
		if(this.inventory.weaponPorts != null)
		{
			for(int i = 0; i < this.inventory.weaponPorts.Length; ++i)
			{
				if((UnityEngine.Object)((WeaponPort)this.inventory.weaponPorts[i]).item != (UnityEngine.Object)null)
				{
					continue;
				};
				((WeaponPort)this.inventory.weaponPorts[i]).FindWeapon();
			};
		};
	}
	
	/// <summary>
	/// Creates one WeaponPort per profile weapon position, scaled like the engine ports. Euler
	/// angles are optional per index: only the first weaponEulers.Length ports are rotated. A
	/// missing or zero port class becomes Primary. Ports are sorted with SortWeaponPorts after
	/// sortOrder is set from the index. With no positions the method returns and weaponPorts is
	/// left as it was.
	/// </summary>
	private void _AddWeaponPortsFromProfile()
	{
		if(this.profile.weaponPositions.Length == 0)
		{
			return;
		};
		List<WeaponPort> new_ports = new List<WeaponPort>();
		int eulerCount = 0;
		if(this.profile.weaponEulers != null)
		{
			eulerCount = this.profile.weaponEulers.Length;
		};
		for(int index = 0; index < this.profile.weaponPositions.Length; ++index)
		{
			Vector3 pos = this.profile.weaponPositions[index];
			Vector3 new_pos = new Vector3(pos.x * this.profile.localScale.x, pos.y * this.profile.localScale.y, pos.z * this.profile.localScale.z);
			GameObject effect_go = new GameObject();
			effect_go.transform.position = new_pos;
			effect_go.transform.rotation = Quaternion.identity;
			effect_go.transform.name = "Weapon Port " + checked(index + 1);
			effect_go.transform.parent = this.transform;
			if(index < eulerCount)
			{
				effect_go.transform.eulerAngles = this.profile.weaponEulers[index];
			};
			WeaponPort port = (WeaponPort)effect_go.AddComponent(typeof(WeaponPort));
			port.techType = this.profile.techType;
			port.inventory = this.inventory;
			port.unit = this;
			port.sortOrder = index;
			if(this.profile.weaponPortClasses.Length > index && this.profile.weaponPortClasses[index] != 0)
			{
				port.portClass = this.profile.weaponPortClasses[index];
			}
			else
			{
				port.portClass = WeaponPortClass.Primary;
			};
			new_ports.Add(port);
		};
		new_ports.Sort((left, right) => WeaponPort.SortWeaponPorts(left, right));
		this.inventory.weaponPorts = new_ports.ToArray();
		new_ports.Clear();
	}
	
	/// <summary>
	/// Spawns, owns and mutates each non-null item of the profile's weapon set; items the inventory
	/// refuses are recycled. Does nothing without a weapon set.
	/// </summary>
	private void _AddWeaponItems()
	{
		if(!this.profile.weaponItemSet)
		{
			return;
		};
		Item item = null;
		for(int i = 0; i < this.profile.weaponItemSet.items.Length; ++i)
		{
			item = this.profile.weaponItemSet.items[i];
			if(!item)
			{
				continue;
			};
			Item newItem = Item.Spawn(item.name);
			newItem.owner = this.transform;
			newItem.Mutate();
			if(!this.inventory.AddItem(newItem))
			{
				newItem.Recycle();
			};
		};
	}
	
	/// <summary>
	/// A level of 0 means "match the player": it takes the player's Level metric, or 1 when there
	/// is no player KillCount. Health and weapon equipping are refreshed for the new level.
	/// </summary>
	virtual public void SetLevel(int level)
	{
		if((UnityEngine.Object)this == (UnityEngine.Object)null)
		{
			return;
		};
		if(level == 0)
		{
			if((UnityEngine.Object)Zigfrak.playerKC != (UnityEngine.Object)null)
			{
				level = Zigfrak.playerKC.GetMetric(Metric.Level);
			}
			else
			{
				level = 1;
			};
		};
		this.kc.SetMetric(Metric.Level, level);
		this.kc.UpdateHealth();
		this.EquipWeapons();
	}
	
	/// <summary>
	/// Sets the faction on every active TargetAcquire found on this object and its children; the
	/// int is cast straight to Faction.
	/// </summary>
	virtual public void SetFaction(int faction)
	{
		if((UnityEngine.Object)this == (UnityEngine.Object)null)
		{
			return;
		};
		{
			TargetAcquire[] acquirers = this.GetComponentsInChildren<TargetAcquire>();
			for(int i = 0; i < acquirers.Length; ++i)
			{
				TargetAcquire autoTa = acquirers[i];
				autoTa.faction = (Faction)faction;
			}
		};
	}
	
	/// <summary>
	/// Turns every currency item in the inventory into credits: stackIndex and currencyType go to
	/// AddCredits, then the item is removed and recycled. Inventory.reprovisioning is held true for
	/// the whole pass.
	/// </summary>
	private void NormalizeCurrency()
	{
		Inventory.reprovisioning = true;
		{
			IEnumerator slotEnumerator = UnityRuntimeServices.GetEnumerator(this.inventory.Slots());
			while (slotEnumerator.MoveNext())
			{
				Item item = (Item)slotEnumerator.Current;
				{
					if(!item || item.type != ItemType.Currency)
					{
						continue;
					};
					this.inventory.AddCredits(item.stackIndex, item.currencyType);
					UnityRuntimeServices.Update(slotEnumerator, item);
					this.inventory.RemoveItem(item);
					UnityRuntimeServices.Update(slotEnumerator, item);
					item.Recycle();
					UnityRuntimeServices.Update(slotEnumerator, item);
				}
			}
		};
		Inventory.reprovisioning = false;
	}
	
	/// <summary>
	/// Makes this unit the player's. It repoints every Zigfrak player reference, renames the unit,
	/// adds the control and UI components, copies starter items into playerStarterItems, registers
	/// carried missions and starts learning templates, then adds thrust effects and engine audio,
	/// converts currency and recomputes the threat level. Inventory.reprovisioning stays true until
	/// item handling is done.
	/// </summary>
	virtual public void TakeControl()
	{
		CombatUnit _self = this;
		Debug.Log("Info: Taking control of \"" + this.originalName + "\" at " + Time.realtimeSinceStartup);
		Inventory.reprovisioning = true;
		Zigfrak.player = this.transform;
		Zigfrak.playerUnit = this;
		Zigfrak.playerTA = this.ta;
		Zigfrak.playerTD = this.td;
		Zigfrak.playerKC = this.kc;
		Zigfrak.playerInventory = this.inventory;
		Zigfrak.playerAutopilot = this.autopilot;
		Zigfrak.playerDock = this.dock;
		this.name = Zigfrak.playerName;
		this.control = (ControlTarget)this.gameObject.AddComponent(typeof(ControlTarget));
		if((UnityEngine.Object)this.ta != (UnityEngine.Object)null)
		{
			this.ta.isPlayer = true;
			this.ta.targetPref = TargetPref.Smart;
		};
		this.inventory.drawGUI = true;
		CameraController camCon = (CameraController)UnityEngine.Object.FindObjectOfType(typeof(CameraController));
		camCon.target = this.transform;
		if((UnityEngine.Object)this.autopilot != (UnityEngine.Object)null)
		{
			this.autopilot.engaged = false;
		};
		{
			EventItemSpawner[] spawners = this.gameObject.GetComponentsInChildren<EventItemSpawner>();
			for(int i = 0; i < spawners.Length; ++i)
			{
				EventItemSpawner eis = spawners[i];
				Zigfrak.Sub(eis.eventName, eis.gameObject);
			}
		};
		this.gameObject.AddComponent(typeof(TargetAcquireUI));
		this.gameObject.AddComponent(typeof(InventoryUI));
		Item starterItem = null;
		Item slotItem = null;
		// Starter items are re-spawned from originalName into the game's playerStarterItems; the
		// equipped originals stay where they are, and copies that can't be added are recycled.
		if((UnityEngine.Object)this.inventory.equippedInventory != (UnityEngine.Object)null && this.inventory.equippedInventory.slots != null)
		{
			{
				IEnumerator equippedSlots = UnityRuntimeServices.GetEnumerator(this.inventory.equippedInventory.slots);
				while (equippedSlots.MoveNext())
				{
					Item item2 = (Item)equippedSlots.Current;
					{
						slotItem = item2;
						if(!slotItem)
						{
							continue;
						};
						if(!slotItem.isStarterItem)
						{
							continue;
						};
						starterItem = Item.Spawn(slotItem.originalName);
						UnityRuntimeServices.Update(equippedSlots, slotItem);
						if(!Zigfrak.game.playerStarterItems.AddItem(starterItem))
						{
							starterItem.Recycle();
						};
					}
				}
			}
		};
		{
			IEnumerator inventorySlots = UnityRuntimeServices.GetEnumerator(this.inventory.Slots());
			while (inventorySlots.MoveNext())
			{
				Item item3 = (Item)inventorySlots.Current;
				{
					slotItem = item3;
					if(!slotItem)
					{
						continue;
					};
					// Mission items are registered with the inventory and checked for completion
					// straight away; template items start ProductionPipeline learning.
					if(slotItem.type == ItemType.Mission)
					{
						Mission mission = slotItem.MissionReference();
						UnityRuntimeServices.Update(inventorySlots, slotItem);
						this.inventory.AddMission(mission);
						mission.IsComplete(this.inventory);
					};
					if(slotItem.isStarterItem)
					{
						starterItem = Item.Spawn(slotItem.originalName);
						UnityRuntimeServices.Update(inventorySlots, slotItem);
						if(!Zigfrak.game.playerStarterItems.AddItem(starterItem))
						{
							starterItem.Recycle();
						};
					};
					if(slotItem.type == ItemType.Template)
					{
						ProductionPipeline.StartLearning(slotItem);
						UnityRuntimeServices.Update(inventorySlots, slotItem);
					}
				}
			}
		};
		Zigfrak.started = true;
		Inventory.reprovisioning = false;
		Transform thrustInstance = (Transform)UnityEngine.Object.Instantiate(Zigfrak.game.thrustEffect);
		thrustInstance.parent = this.transform;
		thrustInstance.localPosition = Vector3.zero;
		thrustInstance.localRotation = Quaternion.identity;
		Zigfrak.playerInventory.Reprovision();
		// A Large unit stops acting as a docking station once the player controls it.
		if(this.profile.type == UnitType.Large)
		{
			this.dock.isStation = false;
		};
		Skinnable skin = (Skinnable)this.gameObject.AddComponent(typeof(Skinnable));
		skin.textures = this.profile.textureSet.textures;
		this.gameObject.AddComponent(typeof(AmbientSound));
		// Engine audio starts at volume 0 with linear rolloff out to 12500 units; the source is
		// handed to the thrust component.
		AudioSource src = (AudioSource)this.gameObject.AddComponent(typeof(AudioSource));
		src.clip = Zigfrak.game.engineSound;
		src.pitch = 0.625f;
		src.volume = (float)0;
		src.dopplerLevel = 0.05f;
		src.maxDistance = (float)12500;
		src.rolloffMode = AudioRolloffMode.Linear;
		this.thrust.audioSource = src;
		_self.NormalizeCurrency();
		CombatUnit.RecalculatePlayerThreatLevel();
	}
	
	/// <summary>
	/// Records a captured ship in the current save slot's PlayerPrefs under
	/// "player.&lt;slot&gt;.shipyard.&lt;i&gt;". With no slot (a negative index) it returns None
	/// and changes nothing. Shipyard membership is marked before the checks. All 25 keys are
	/// searched for the name; a match gives AlreadyHave and nothing is written.
	/// </summary>
	public static CaptureUnitState AddToShipyard(string shipName)
	{
		CaptureUnitState state = CaptureUnitState.None;
		if(Zigfrak.currentSlot < 0)
		{
			return state;
		};
		CharacterMenu.shipyardMembers[shipName] = true;
		bool found = false;
		{
			for(int i = 0; i < 25; ++i)
			{
				string key = "player." + Zigfrak.currentSlot + ".shipyard." + i;
				if(PlayerPrefs.HasKey(key) && PlayerPrefs.GetString(key) == shipName)
				{
					found = true;
					state = CaptureUnitState.AlreadyHave;
				};
			}
		};
		bool reg = MasterMenu.hash != string.Empty;
		if(!found)
		{
			// The free-key search covers 4 keys when MasterMenu.hash is empty and 25 otherwise.
			// For example, with keys 0 to 3 already used and the limit at 4, the state becomes
			// ShipyardFull.
			int limit = !reg? 4 : 25;
			bool added = false;
			{
				for(int i2 = 0; i2 < limit; ++i2)
				{
					string key2 = "player." + Zigfrak.currentSlot + ".shipyard." + i2;
					if(!PlayerPrefs.HasKey(key2))
					{
						PlayerPrefs.SetString(key2, shipName);
						added = true;
						break;
					};
				}
			};
			if(added)
			{
				state = CaptureUnitState.Success;
				SubtitleConsole.Write("Added " + shipName + " to shipyard", Color.green);
			}
			else
			{
				state = CaptureUnitState.ShipyardFull;
				SubtitleConsole.Write("Shipyard is full!", Color.red);
				if(!reg)
				{
					SubtitleConsole.Write("Capture more ships by registering Zigfrak!", Color.green);
					StatusConsole.Write("Capture more ships by registering Zigfrak!", Color.green);
					StatusConsole.Annoy();
				};
			};
		};
		return state;
	}
	
	/// <summary>
	/// Only ShipyardFull stops a capture; AlreadyHave and None go ahead. A new unit of the capture
	/// ship type is spawned where the target is, takes this unit's faction, KillCount data and
	/// level, and receives the transferable items of both this unit and the target. Control then
	/// moves to it, this unit is destroyed, the target is recycled, and a share of XP is awarded.
	/// </summary>
	virtual public CaptureUnitState Capture(CombatUnit targetUnit)
	{
		CaptureUnitState state = CombatUnit.AddToShipyard(targetUnit.captureShip.name);
		if(state == CaptureUnitState.ShipyardFull)
		{
			return state;
		};
		CombatUnit newUnit = CombatUnit.Spawn(targetUnit.captureShip.name, this.kc.GetMetric(Metric.Level), false);
		newUnit.transform.position = targetUnit.transform.position;
		newUnit.transform.rotation = targetUnit.transform.rotation;
		newUnit.SetFaction((int)this.ta.faction);
		targetUnit.gameObject.SetActiveRecursively(true);
		this.gameObject.SetActiveRecursively(true);
		KillCount prevUnitKC = (KillCount)this.GetComponent(typeof(KillCount));
		KillCount newUnitKC = (KillCount)newUnit.GetComponent(typeof(KillCount));
		newUnitKC.xpForLevel = prevUnitKC.xpForLevel;
		newUnitKC.stats = prevUnitKC.stats;
		newUnitKC.currency = prevUnitKC.currency;
		newUnitKC.lastUpdate = prevUnitKC.lastUpdate;
		newUnitKC.missionHistory = prevUnitKC.missionHistory;
		newUnitKC.discoveredAreas = prevUnitKC.discoveredAreas;
		newUnit.SetLevel(prevUnitKC.GetMetric(Metric.Level));
		// The equipped loadout is captured before anything is unequipped so RestoreEquippedItems
		// can put it back on the new unit; autoEquip stays off meanwhile so items arriving in the
		// inventory are not equipped on their own.
		EquippedItemProfile equippedItems = new EquippedItemProfile(this);
		newUnit.inventory.UnequipAllItems();
		newUnit.inventory.Clear();
		newUnit.inventory.autoEquip = false;
		this.inventory.UnequipAllItems();
		Item item = null;
		{
			IEnumerator ownSlots = UnityRuntimeServices.GetEnumerator(this.inventory.Slots());
			while (ownSlots.MoveNext())
			{
				Item item2 = (Item)ownSlots.Current;
				{
					item = item2;
					if(!item)
					{
						continue;
					};
					if(!item.isTransferrable)
					{
						continue;
					};
					this.inventory.equippedInventory.RemoveItem(item);
					UnityRuntimeServices.Update(ownSlots, item);
					newUnit.inventory.AddItem(item);
					UnityRuntimeServices.Update(ownSlots, item);
				}
			}
		};
		targetUnit.inventory.UnequipAllItems();
		Item targetItem = null;
		{
			IEnumerator targetSlots = UnityRuntimeServices.GetEnumerator(targetUnit.inventory.Slots());
			while (targetSlots.MoveNext())
			{
				Item item3 = (Item)targetSlots.Current;
				{
					targetItem = item3;
					if(!targetItem)
					{
						continue;
					};
					if(!targetItem.isTransferrable)
					{
						continue;
					};
					targetUnit.inventory.RemoveItem(targetItem);
					UnityRuntimeServices.Update(targetSlots, targetItem);
					newUnit.inventory.AddItem(targetItem);
					UnityRuntimeServices.Update(targetSlots, targetItem);
				}
			}
		};
		newUnit.TakeControl();
		// Destroy takes effect at the end of the frame, so this unit's transform is still readable
		// on the next lines, where it gives the new unit its final position and rotation.
		UnityEngine.Object.Destroy(this.gameObject);
		this.gameObject.SetActiveRecursively(false);
		newUnit.transform.position = this.transform.position;
		newUnit.transform.rotation = this.transform.rotation;
		newUnit.RestoreEquippedItems(equippedItems);
		newUnit.inventory.autoEquip = true;
		targetUnit.Recycle();
		Zigfrak.Throw(ZigEvent.CapturedShip, targetUnit.gameObject, null);
		// The bonus is 1% of this unit's XPForLevel, truncated: 250 gives 2.5, so 2 XP is added,
		// and anything under 100 gives less than 1, so nothing is added.
		float GiveXP = this.kc.XPForLevel() * 0.01f;
		if(GiveXP >= 1)
		{
			newUnitKC.AddMetric(Metric.Experience, checked((int)GiveXP));
		};
		return state;
	}
	
	/// <summary>
	/// Moves player control to an existing unit: it copies faction, KillCount data and level,
	/// empties the target's inventory, moves this unit's transferable items over, takes control and
	/// restores the equipped loadout, then destroys this unit. Unlike Capture it keeps none of the
	/// target's items and never touches the shipyard.
	/// </summary>
	virtual public void TransferControlTo(CombatUnit targetUnit)
	{
		Inventory.reprovisioning = true;
		targetUnit.SetFaction((int)this.ta.faction);
		targetUnit.gameObject.SetActiveRecursively(true);
		this.gameObject.SetActiveRecursively(true);
		KillCount prevUnitKC = (KillCount)this.GetComponent(typeof(KillCount));
		KillCount newUnitKC = (KillCount)targetUnit.GetComponent(typeof(KillCount));
		newUnitKC.xpForLevel = prevUnitKC.xpForLevel;
		newUnitKC.stats = prevUnitKC.stats;
		newUnitKC.currency = prevUnitKC.currency;
		newUnitKC.lastUpdate = prevUnitKC.lastUpdate;
		newUnitKC.missionHistory = prevUnitKC.missionHistory;
		newUnitKC.discoveredAreas = prevUnitKC.discoveredAreas;
		targetUnit.SetLevel(prevUnitKC.GetMetric(Metric.Level));
		targetUnit.inventory.autoEquip = false;
		targetUnit.inventory.UnequipAllItems();
		targetUnit.inventory.Clear();
		EquippedItemProfile equippedItems = new EquippedItemProfile(this);
		this.inventory.UnequipAllItems();
		Item item = null;
		{
			IEnumerator ownSlots = UnityRuntimeServices.GetEnumerator(this.inventory.Slots());
			while (ownSlots.MoveNext())
			{
				Item item2 = (Item)ownSlots.Current;
				{
					item = item2;
					if(!item)
					{
						continue;
					};
					if(!item.isTransferrable)
					{
						continue;
					};
					this.inventory.equippedInventory.RemoveItem(item);
					UnityRuntimeServices.Update(ownSlots, item);
					targetUnit.inventory.AddItem(item);
					UnityRuntimeServices.Update(ownSlots, item);
				}
			}
		};
		targetUnit.TakeControl();
		UnityEngine.Object.Destroy(this.gameObject);
		this.gameObject.SetActiveRecursively(false);
		targetUnit.transform.position = this.transform.position;
		targetUnit.transform.rotation = this.transform.rotation;
		targetUnit.RestoreEquippedItems(equippedItems);
		targetUnit.inventory.autoEquip = true;
		Zigfrak.Throw(ZigEvent.CapturedShip, targetUnit.gameObject, null);
		Inventory.reprovisioning = false;
	}
	
	/// <summary>
	/// Recycles every effect that is not already parented under the ItemRecycler, then unequips and
	/// recycles every inventory item, and finally destroys the GameObject. Both loops work on
	/// copies because recycling can change the lists being walked.
	/// </summary>
	virtual public void SaferDestroy()
	{
		List<Item> items = new List<Item>(this.inventory.effects);
		Item item = null;
		{
			IEnumerator effectEnumerator = UnityRuntimeServices.GetEnumerator(items);
			while (effectEnumerator.MoveNext())
			{
				Item item2 = (Item)effectEnumerator.Current;
				{
					item = item2;
					if((UnityEngine.Object)item == (UnityEngine.Object)null)
					{
						continue;
					};
					if((UnityEngine.Object)item.transform.parent != (UnityEngine.Object)ItemRecycler.current.transform)
					{
						item.Recycle();
						UnityRuntimeServices.Update(effectEnumerator, item);
					}
				}
			}
		};
		this.inventory.effects.Clear();
		this.inventory.UnequipAllItems();
		List<Item> items2 = new List<Item>(this.inventory.slots);
		Item slotItem = null;
		{
			IEnumerator slotEnumerator = UnityRuntimeServices.GetEnumerator(items2);
			while (slotEnumerator.MoveNext())
			{
				Item item3 = (Item)slotEnumerator.Current;
				{
					slotItem = item3;
					if((UnityEngine.Object)slotItem == (UnityEngine.Object)null)
					{
						continue;
					};
					slotItem.Recycle();
					UnityRuntimeServices.Update(slotEnumerator, slotItem);
				}
			}
		};
		this.inventory.slots.Clear();
		UnityEngine.Object.Destroy(this.gameObject);
	}
	
	/// <summary>
	/// Does nothing while a load is already running. With no stored mutator it only marks the
	/// mutator items as added; otherwise it starts _LoadItems on the prespawner.
	/// </summary>
	virtual public void DelayedItemLoad()
	{
		CombatUnit _self = this;
		if(this.inventory.isLoading)
		{
			return;
		};
		if(this.lastMutator == null)
		{
			this.addedMutatorItems = true;
		}
		else
		{
			UnitPrespawner.current.StartCoroutine(_self._LoadItems());
		};
	}
	
	/// <summary>
	/// Resets the time scale to 1, sets isLoading, and waits for the delayed mutator-item coroutine
	/// to finish plus one more frame. An active unit reports that it is online; an inactive one has
	/// its new children deactivated to match it.
	/// </summary>
	private IEnumerator _LoadItems()
	{
		if(Time.timeScale != 1)
		{
			Time.timeScale = 1;
		};
		this.inventory.isLoading = true;
		StatusConsole.Write(this.name + ": Adding vendor items, please hang on...", Zigfrak.game.yellow);
		PlaceboLoadingBar.Show();
		yield return this.StartCoroutine_Auto(this._AddMutatorItems(this.lastMutator, true));
		yield return null;
		if(this.gameObject.active)
		{
			StatusConsole.Write(this.name + ": Vendor online!", Zigfrak.game.green);
		}
		else
		{
			this.gameObject.SetActiveRecursively(false);
		};
		this.inventory.isLoading = false;
		PlaceboLoadingBar.Hide();
	}
	
	/// <summary>
	/// Sums the quality of the player's armor item, plus each equipped weapon's quality, its
	/// miniCooldownLimit and its gunner's ammo quality, then clamps the total to 1..maxThreatLevel.
	/// For example, armor 10 and two weapons of quality 8, cooldown limit 2 and ammo 3 give 10 + 2
	/// × 13 = 36; empty gear gives 1.
	/// </summary>
	public static void RecalculatePlayerThreatLevel()
	{
		if((UnityEngine.Object)Zigfrak.player == (UnityEngine.Object)null)
		{
			return;
		};
		int levelAssessment = 0;
		if((UnityEngine.Object)Zigfrak.playerUnit.armorPort != (UnityEngine.Object)null && (UnityEngine.Object)Zigfrak.playerUnit.armorPort.item != (UnityEngine.Object)null)
		{
			levelAssessment += (int)Zigfrak.playerUnit.armorPort.item.quality;
		};
		{
			foreach (WeaponPort port in Zigfrak.playerInventory.weaponPorts)
			{
				if((UnityEngine.Object)port.item == (UnityEngine.Object)null)
				{
					continue;
				};
				levelAssessment += (int)port.item.quality + port.item.miniCooldownLimit;
				Gunner gunner = port.Gunner();
				if((UnityEngine.Object)gunner != (UnityEngine.Object)null && (UnityEngine.Object)gunner.ammoItemInstance != (UnityEngine.Object)null)
				{
					levelAssessment += (int)gunner.ammoItemInstance.quality;
				};
			}
		};
		playerThreatLevel = Mathf.Clamp(levelAssessment, 1, maxThreatLevel);
	}
	
	/// <summary>
	/// Leaves alone bosses, stations, units without kc or ta, and all units while there is no
	/// player or the threat level is under 15.
	/// </summary>
	virtual public void ScaleUnitToThreatLevel()
	{
		if((UnityEngine.Object)this.kc == (UnityEngine.Object)null || (UnityEngine.Object)this.ta == null)
		{
			return;
		};
		if(((UnityEngine.Object)Zigfrak.playerTA == (UnityEngine.Object)null))
		{
			return;
		};
		if(CombatUnit.playerThreatLevel < 15)
		{
			return;
		};
		if(this.isBoss || this.type == UnitType.Station)
		{
			return;
		};
		// effect is Random.value times the threat level, truncated, so it lies between 0 and the
		// threat level. For example, threat 60 and value 0.8 give 48.
		int effect = checked((int)(UnityEngine.Random.value * CombatUnit.playerThreatLevel));
		// The prefix is set only for units whose faction hates the player's, in 15-point steps (48
		// gives "Hateful"; below 15 no prefix is set). The level increase below applies whatever
		// the reputation.
		if(this.ta.ReputationForFaction(Zigfrak.playerTA.faction) == Reputation.Hated)
		{
			if(effect >= 90)
			{
				this.ta.unitPrefix = "Nightmare";
			}
			else
			{
				if(effect >= 75)
				{
					this.ta.unitPrefix = "Undying";
				}
				else
				{
					if(effect >= 60)
					{
						this.ta.unitPrefix = "Hurtful";
					}
					else
					{
						if(effect >= 45)
						{
							this.ta.unitPrefix = "Hateful";
						}
						else
						{
							if(effect >= 30)
							{
								this.ta.unitPrefix = "Freakish";
							}
							else
							{
								if(effect >= 15)
								{
									this.ta.unitPrefix = "Scary";
								};
							}
						}
					}
				}
			}
		};
		this.SetLevel(checked(this.kc.GetMetric(Metric.Level) + effect));
	}
	
	/// <summary>
	/// Puts saved weapons, engines, ammo and fuel back into empty ports. A weapon with a
	/// requirePortClass only goes into a port of that class.
	/// </summary>
	virtual public void RestoreEquippedItems(EquippedItemProfile equippedItems)
	{
		// Weapon i is paired with ammo i, so equippedAmmo needs at least as many entries as
		// equippedWeapons. Each weapon goes to the first empty port whose class suits it.
		for(int i = 0; i < equippedItems.equippedWeapons.Count; ++i)
		{
			Item weapon = (Item)equippedItems.equippedWeapons[i];
			if(!weapon)
			{
				continue;
			};
			Item ammo = (Item)equippedItems.equippedAmmo[i];
			for(int pi = 0; pi < this.inventory.weaponPorts.Length; ++pi)
			{
				if((UnityEngine.Object)((WeaponPort)this.inventory.weaponPorts[pi]).item != (UnityEngine.Object)null || weapon.requirePortClass != WeaponPortClass.None && ((WeaponPort)this.inventory.weaponPorts[pi]).portClass != weapon.requirePortClass)
				{
					continue;
				};
				this.inventory.EquipInPort(weapon, ((WeaponPort)this.inventory.weaponPorts[pi]).transform);
				this.inventory.EquipInPort(ammo, ((WeaponPort)this.inventory.weaponPorts[pi]).transform);
				break;
			};
		};
		// Engine i is paired with fuel i in the same way and goes to the first empty engine port.
		for(int i2 = 0; i2 < equippedItems.equippedEngines.Count; ++i2)
		{
			Item engine = (Item)equippedItems.equippedEngines[i2];
			if(!engine)
			{
				continue;
			};
			Item fuel = (Item)equippedItems.equippedFuel[i2];
			for(int pi2 = 0; pi2 < this.inventory.enginePorts.Length; ++pi2)
			{
				if((UnityEngine.Object)((EnginePort)this.inventory.enginePorts[pi2]).item != (UnityEngine.Object)null)
				{
					continue;
				};
				this.inventory.EquipInPort(engine, ((EnginePort)this.inventory.enginePorts[pi2]).transform);
				this.inventory.EquipInPort(fuel, ((EnginePort)this.inventory.enginePorts[pi2]).transform);
				break;
			};
		};
		// The hyperdrive and cloak are always equipped; armor and shield only when their ports
		// exist on this unit.
		this.inventory.EquipInPort(equippedItems.equippedHyperdrive, this.inventory.jumpPort.transform);
		if((UnityEngine.Object)this.armorPort != (UnityEngine.Object)null)
		{
			this.inventory.EquipInPort(equippedItems.equippedArmor, this.armorPort.transform);
		};
		if((UnityEngine.Object)this.shieldPort != (UnityEngine.Object)null)
		{
			this.inventory.EquipInPort(equippedItems.equippedShield, this.shieldPort.transform);
		};
		this.inventory.EquipInPort(equippedItems.equippedCloak, this.cloakPort.transform);
	}
	
	/// <summary>
	/// Recycles every other active effect that carries a WeaponPowerup, so the new effect replaces
	/// any running powerup. A multiplier of exactly 1 sets its expiry to 0; any other value lasts
	/// ttl seconds. For example, at Time.time 100 with ttl 10 and multiplier 2, GetDamageMultiplier
	/// returns 2 until 110. Berserk gets its own timer of the same length or is switched off.
	/// </summary>
	virtual public void SetDamageMultiplier(float multiplier, float ttl, bool berserk, Item effect)
	{
		List<Item> items = new List<Item>(this.inventory.effects);
		Item item = null;
		{
			IEnumerator effectEnumerator = UnityRuntimeServices.GetEnumerator(items);
			while (effectEnumerator.MoveNext())
			{
				Item item2 = (Item)effectEnumerator.Current;
				{
					item = item2;
					if((UnityEngine.Object)item == (UnityEngine.Object)null)
					{
						continue;
					};
					if(!item.gameObject.active)
					{
						continue;
					};
					if((UnityEngine.Object)item == (UnityEngine.Object)effect)
					{
						continue;
					};
					if(item.GetComponent<WeaponPowerup>() == null)
					{
						continue;
					};
					item.Recycle();
					UnityRuntimeServices.Update(effectEnumerator, item);
				}
			}
		};
		this.damageMultiplier = multiplier;
		if(multiplier == 1)
		{
			this.damageMultiplierExpires = 0;
		}
		else
		{
			this.damageMultiplierExpires = Time.time + ttl;
		};
		if(berserk)
		{
			this.berserkExpires = Time.time + ttl;
		}
		else
		{
			this.berserkExpires = 0;
		};
	}
	
	virtual public float GetDamageMultiplier()
	{
		// An expiry at or before the current time, including the reset value 0, gives the neutral
		// multiplier 1.
		return (this.damageMultiplierExpires <= Time.time)? 1 : this.damageMultiplier;
	}
	
	virtual public bool GetBerserk()
	{
		// True only while the berserk expiry is still in the future, so the reset value 0 always
		// reads as false.
		return this.berserkExpires > Time.time;
	}
	
	virtual public void Main()
	{
	}
}
