/*
 * Puts a fuel item into an engine port once an engine is installed and its fuel type matches. The
 * previous fuel gets an unequip event, and the new fuel's equip event is raised with the inventory
 * object active.
 */
using UnityEngine;

[System.Serializable]
public class EquipFuel : MonoBehaviour {
	public static bool EquipInPortFromInventory(Item item, EnginePort port, Inventory inventory) {
		// Without an installed engine nothing changes, and player-owned items show a prompt.
		if (!port.instance) {
			if (item.owner == Zigfrak.player) {
				StatusConsole.Write("Equip an engine first!");
				SubtitleConsole.Write("Equip an engine first!");
			}
			inventory.pendingItem = null;
			item.SetLastUsedTime();
			return false;
		}
		if (item.fuelType != port.item.fuelType) {
			if (item.owner == Zigfrak.player) {
				StatusConsole.Write("Failed to equip",item);
				StatusConsole.Write("Engine requires fuel type: " + port.item.fuelType, port.item);
			}
			inventory.pendingItem = null;
			return false;
		}
		if (port.fuelInstance) Zigfrak.Throw(ZigEvent.UnequippedItem, port.fuelInstance.gameObject, inventory.gameObject);
		port.fuelInstance = item;
		bool activeState = inventory.gameObject.active;
		// The inventory object is activated only around the equip event and then restored to its
		// prior state.
		if (!activeState) inventory.gameObject.active = true;
		item.inUseByPort = port.transform;
		Zigfrak.Throw(ZigEvent.EquippedItem, item.gameObject, inventory.gameObject);
		if (!activeState) inventory.gameObject.active = false;
		inventory.pendingItem = null;
		item.SetLastUsedTime();
		return false;
	}
}
