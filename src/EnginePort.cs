/*
 * Equips the port's item: it spawns the item's prefab under the item, which is parented to the
 * port, recolours the engine lights to the shield colour and resets vector thrust. It then marks
 * the item as used by this port and raises an EquippedItem event.
 */
using UnityEngine;

[System.Serializable]
public class EnginePort : MonoBehaviour {
	
	public Item item;
	public TechType techType;
	
	public Transform instance;
	public Item fuelInstance;
	public string wantFuelName;
	
	private Inventory inventory;
		
	public void Awake () {
		// The inventory belongs to the port's parent unit and is read once in Awake.
		inventory = transform.parent.GetComponent<Inventory>();
	}

	public void Equip () {
		if (!item) return;
		// An item already claimed by another port is refused with an error.
		if (item.inUseByPort) {
			Debug.LogError (name + ": " + item.name + " is already in use by port " + item.inUseByPort.name);
		} else {
			Transform vitalObject = item.prefab;
			if (!vitalObject) return;
			
			fuelInstance = null;
			wantFuelName = item.subItem.name;
			
			// Any earlier instance is detached and destroyed before a new one is spawned.
			if (instance) {
				instance.transform.parent = null;
				Destroy(instance.gameObject);
			}
			instance = (Transform)Instantiate(vitalObject, transform.position, transform.rotation);
			instance.name = vitalObject.name + " (Prefab Instance)";
			item.transform.parent = transform;
			instance.transform.parent = item.transform;
		
			// An inactive unit is switched on while equipping, then disabled again afterwards
			// through its UnitDisabler or by deactivation.
			bool activeState = gameObject.active;
			if (!activeState)
				transform.parent.gameObject.SetActiveRecursively(true);

				
			TakeDamage engineDamage = transform.parent.GetComponent<TakeDamage>();
			
			for (int i = 0; i < transform.parent.GetComponentsInChildren<EngineProfile>().Length; ++i) {
				if (engineDamage && transform.parent.GetComponentsInChildren<EngineProfile>()[i].transform.light)
					transform.parent.GetComponentsInChildren<EngineProfile>()[i].transform.light.color = engineDamage.shieldColor;
				
			}
			
			VectorThrust vise = transform.parent.GetComponent<VectorThrust>();
			if (vise) vise.ResetStates();
			
			item.inUseByPort = transform;
	
			Zigfrak.Throw(ZigEvent.EquippedItem, item.gameObject, inventory.gameObject);	
			
			if (!activeState) {
				UnitDisabler unitDisabler = transform.parent.GetComponent<UnitDisabler>();
				if (unitDisabler) unitDisabler.DisableUnit(false);
				else transform.parent.gameObject.active = false;
			}
		}
	}
	
	public Inventory GetInventory () { return inventory; }
}
