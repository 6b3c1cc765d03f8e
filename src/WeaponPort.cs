using System;
using UnityEngine;
using System.Collections.Generic;

[Serializable]
public class WeaponPort : MonoBehaviour {
	public Item item;					// instantiates the weapon prefab and sets this transform as parent
	public TechType techType;			// only weapons of the correct type may be equipped
	public Transform instance;			// the instantiated weapon prefab attached to this port
	public WeaponPortClass portClass;	// the Item weapon class must match the port weapon class
	public Inventory inventory;			// our search space for weapons and ammo
	public CombatUnit unit;				// our search space for weapons and ammo
	public int sortOrder;				// arbitrary sort order for list in WeaponPorts menu

	private Gunner gunner;				// target finding and firing script

	// handles equipping and unequipping items
	// drops pending item if the weapon can't be equipped
	public virtual void Equip (Item equipItem, Inventory inventory) {
		// already equipped?
		if (item == equipItem)
			return;
		
		// we have an item, so unequip and refund it
		Item currentItem = item;
		if (currentItem) {
			Zigfrak.Throw (ZigEvent.UnequippedItem, currentItem.gameObject, inventory.gameObject);
			
			currentItem.target = null;
			item = null;
			
			// The weapon instance is switched on briefly, as the refund goes through the gunner on
			// it, then its active state is put back.
			bool activeState = instance.gameObject.active;
			
			// enough ammo to refund a magazine?
			if (activeState == false)
				instance.gameObject.active = true;
			EquipAmmo.RefundMagazine (inventory, gunner);
			if (activeState == false)
				instance.gameObject.active = false;
		}
		
		List<Item> items = inventory.GetItems (equipItem.name);
		
		if (items == null)
			Debug.LogError ("Inventory "+inventory.name+" has no items named "+equipItem.name, inventory.transform);
		else {
			// parse list for matching weapon
			for (int i = 0; i < items.Count; i++) {
				Item curItem = items[i] as Item;
				
				// Matches by reference, so another item with the same name is never equipped in
				// its place.
				if (equipItem != curItem) continue;
				
				// On success the item's transform is reparented under this port and an equip event
				// is raised, and the gunner loads ammo.
				if (_Equip (equipItem)) {
					item = equipItem;
					equipItem.SetLastUsedTime ();
					equipItem.inUseByPort = transform;
					// send as event for equip animation
					equipItem.transform.parent = transform;
					Zigfrak.Throw (ZigEvent.EquippedItem, equipItem.gameObject, inventory.gameObject);
					gunner.LoadAmmo (null);
				}
				else
					equipItem.inUseByPort = null;

				inventory.pendingItem = null;
				break;
			}

			// The player's threat level is recalculated after the equip attempt, even when it
			// failed.
			if (inventory == Zigfrak.playerInventory)
				CombatUnit.RecalculatePlayerThreatLevel ();
		}
	}
	
	// Instantiates and configures the item prefab
	private bool _Equip (Item equipItem) {
		// got the item model?
		if (!equipItem) {
			Debug.LogError ("WeaponPort._Equip() called with a null item");
			return false;
		}
		
		// A weapon needing a port class fits only a port of exactly that class; None fits any
		// port.
		if (equipItem.requirePortClass != WeaponPortClass.None && equipItem.requirePortClass != portClass) {
			if (transform.parent == Zigfrak.player)
				Item.IssuePortMismatchWarning (equipItem.requirePortClass, portClass);
			
			Debug.LogError ("Something's broken: attempted to equip "+equipItem.requirePortClass+" weapon ("+equipItem.name+") in "+portClass+" port!", equipItem.transform);
			return false;
		}
		
		Transform weaponPrefab = equipItem.prefab;
		
		if (!weaponPrefab) {
			Debug.LogError (equipItem.name+" has no prefab", equipItem.transform);
			return false;
		}
		
		// clear the current
		if (instance)
			// use Destroy and not Recycle, as we want to create a new instance with the new prefab variables
			Destroy (instance.gameObject);
		
		// create the prefab instance
		instance = (Transform)Instantiate (weaponPrefab, transform.position, transform.rotation);
		
		// name properly
		instance.name = weaponPrefab.name+" (Prefab Instance)";
		
		// set gunner vars
		gunner = instance.GetComponent<Gunner> ();
		
		// in order for GetComponentsInChildren in the gunner to work it needs to be active
		bool priorActive = transform.parent.gameObject.active;
		
		if (!priorActive) {
			transform.parent.gameObject.active = true;
			transform.gameObject.active = true;
		}
		
		gunner.parentTA = transform.parent.GetComponent<TargetAcquire> ();
		gunner.parentAutopilot = transform.parent.GetComponent<Autopilot> ();
		gunner.parentRigidbody = transform.parent.rigidbody;
		// Every ship except the player fires on its own.
		gunner.autofire = transform.parent != Zigfrak.player;
		
		gunner.port = this;
		gunner.calculator.sourceTransform = gunner.transform;
		gunner.calculator.sourceRigidbody = gunner.parentRigidbody;

		// so we can fetch a link to the weapon instance from the connected item model
		equipItem.target = instance;
		
		// emulate our parent/port/opposite port is material
		MeshRenderer ourPortRenderer = transform.GetComponent<MeshRenderer> ();
		if (!ourPortRenderer)
			ourPortRenderer = transform.parent.GetComponent<MeshRenderer> ();
		
		if (ourPortRenderer) {
			MeshRenderer weaponRenderer = instance.GetComponent<MeshRenderer> ();
			if (weaponRenderer)
				weaponRenderer.materials = ourPortRenderer.sharedMaterials;
		}
		
		// Keeps the weapon from colliding with its own port and ship.
		if (instance.collider) {
			if (transform.collider)
				Physics.IgnoreCollision (instance.collider, transform.collider);
			if (transform.parent && transform.parent.collider)
				Physics.IgnoreCollision (instance.collider, transform.parent.collider);
		}
		
		instance.transform.parent = transform;

		TargetAcquire instanceTA = instance.GetComponent<TargetAcquire> ();
		if (instanceTA) {
			// grab the faction from the parent unit
			TargetAcquire ta = transform.parent.GetComponent<TargetAcquire> ();
			if (ta)
				instanceTA.faction = ta.faction;
		}
		
		// restore status
		if (!priorActive) {
			transform.parent.gameObject.active = false;
			transform.gameObject.active = false;
		}
		
		return true;
	}
	
	/// <summary>
	/// Equips the highest-quality weapon of this port's tech type and class whose ammo type is in
	/// stock; returns false when there is no usable ammo or weapon.
	/// </summary>
	public virtual bool FindWeapon () {
		// no item set yet, try to find one
		if (inventory) {
			Item fittedItem = null;
			
			// determine the types of ammo we have in stock
			Dictionary<AmmoType, bool> ammoTypes = new Dictionary<AmmoType, bool>();
			
			int i;
			for (i = 0; i < inventory.slots.Count; i++) {
				if (!inventory.slots[i])
					continue;
				
				Item iItem = inventory.slots[i];
				
				if (iItem.type != ItemType.Ammo)
					continue;
				
				if (iItem.techType != techType)
					continue;
				
				if (!inventory.ItemMeetsLevelReq(iItem))
					continue;
				// Ammo and weapons still in cooldown are skipped, as are items failing the level
				// check.
				if (!iItem.IsCooldownOver ())
					continue;
				
				ammoTypes[iItem.ammoType] = true;
			}
			
			if (ammoTypes.Count == 0)
				return false;
			
			for (i = 0; i < inventory.slots.Count; i++) {
				if (!inventory.slots[i])
					continue;
				
				Item item = inventory.slots[i];
				
				if (item.techType != techType)
					continue;
				if (item.type != ItemType.Weapon)
					continue;
				
				// test for port class if set
				if (item.requirePortClass != WeaponPortClass.None && item.requirePortClass != portClass)
					continue;
				
				if (!ammoTypes.ContainsKey (item.ammoType))
					continue;
				if (!item.IsCooldownOver ())
					continue;
				if (!inventory.ItemMeetsLevelReq(item))
					continue;
				
				if (fittedItem == null || item.quality > fittedItem.quality)
					fittedItem = item;
			}
			
			ammoTypes.Clear();
			
			if (fittedItem) {
				inventory.EquipInPort(fittedItem, transform);
				return true;
			}
		}
		
		return false;
	}
	
	public virtual Gunner Gunner () {
		return gunner;
	}
	
	public virtual Inventory GetInventory () {
		return inventory;
	}
	
	// compare function to sort ports list
	public static int SortWeaponPorts (WeaponPort x, WeaponPort y) {
		if (x.portClass != y.portClass)
			return x.portClass.CompareTo (y.portClass);
		
		return x.sortOrder.CompareTo (y.sortOrder);
	}
}
