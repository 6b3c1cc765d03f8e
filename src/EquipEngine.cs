/*
 * Replaces the engine in a port, raising unequip events for the current fuel and engine and
 * destroying the old engine instance before Equip builds the new one; no compatibility check is
 * made.
 */
using UnityEngine;

[System.Serializable]
public class EquipEngine : MonoBehaviour {
	public static void EquipInPortFromInventory(Item item, EnginePort port, Inventory inventory) {
		// Fuel is removed on every engine swap, so fuel must be equipped again afterward.
		Item fuelInstance = port.fuelInstance;
		if (fuelInstance) {
			Zigfrak.Throw(ZigEvent.UnequippedItem, fuelInstance.gameObject, inventory.gameObject);
			port.fuelInstance = null;
		}
		Item oldItem = port.item;
		if (oldItem) {
			Zigfrak.Throw(ZigEvent.UnequippedItem, oldItem.gameObject, inventory.gameObject);
			port.item = null;
			Object.Destroy(port.instance.gameObject);
		}
		port.item = item;
		port.Equip();
		inventory.pendingItem = null;
		item.inUseByPort = port.transform;
		item.SetLastUsedTime();
	}
}
