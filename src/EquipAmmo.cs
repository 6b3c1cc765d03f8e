/*
 * Loads an ammo item into a weapon port's gunner after checking weapon presence, weapon match,
 * ammo type and the gunner's required ammo, in that order. Every failure clears the inventory's
 * pendingItem, shows player-only messages, and leaves the item with no port.
 */
using UnityEngine;

[System.Serializable]
public class EquipAmmo : MonoBehaviour {
	public static void EquipInPortFromInventory(Item item, WeaponPort port, Inventory inventory) {
		if (_Equip(item, port, inventory)) item.inUseByPort = port.transform;
		else item.inUseByPort = null;
		// The use time is stamped whether or not equipping succeeded.
		item.SetLastUsedTime();
	}
	public static void RefundMagazine(Inventory inventory, Gunner gunner) {
		if (gunner && gunner.ammoItemInstance) {
			Zigfrak.Throw(ZigEvent.UnequippedItem, gunner.ammoItemInstance.gameObject, inventory.gameObject);
			// The previous magazine gets an unequip event and loses its target and the gunner's
			// reference before new ammo is loaded.
			gunner.ammoItemInstance.target = null;
			gunner.ammoItemInstance = null;
		}
	}
	static bool _Equip(Item item, WeaponPort port, Inventory inventory) {
		if (!port.instance || !port.item) {
			if (item.owner == Zigfrak.player) {
				StatusConsole.Write("Equip a weapon first!");
				SubtitleConsole.Write("Equip a weapon first!");
			}
			inventory.pendingItem = null;
			return false;
		}
		// Ammo tied to a specific weapon is only accepted when the port's weapon has the same
		// name.
		if (item.subItem && item.subItem.type == ItemType.Weapon && item.subItem.name != port.item.name) {
			if (item.owner == Zigfrak.player) {
				StatusConsole.Write("Failed to equip", item);
				StatusConsole.Write("Ammo requires weapon", item.subItem);
			}
			inventory.pendingItem = null;
			return false;
		}
		if (item.ammoType != port.item.ammoType) {
			if (item.owner == Zigfrak.player) {
				StatusConsole.Write("Failed to equip", item);
				StatusConsole.Write("Weapon requires ammo type: " + port.item.ammoType, port.item);
			}
			inventory.pendingItem = null;
			return false;
		}
		bool activeState = port.instance.gameObject.active;
		// The port instance is switched on only to fetch its Gunner and then returned to its prior
		// state.
		if (!activeState) port.instance.gameObject.active = true;
		Gunner g = port.instance.GetComponent<Gunner>();
		if (!activeState) port.instance.gameObject.active = false;
		// A required ammo passes when its name matches either the ammo item or the port's weapon
		// item.
		if (g.requireAmmo && g.requireAmmo.name != item.name && g.requireAmmo.name != port.item.name) {
			if (item.owner == Zigfrak.player) {
				StatusConsole.Write("Failed to equip", item);
				StatusConsole.Write("Weapon requires ammo", g.requireAmmo);
			}
			inventory.pendingItem = null;
			return false;
		}
		if (inventory) RefundMagazine(inventory, g);
		g.wantAmmoName = item.transform.name;
		g.LoadAmmo(item);
		inventory.pendingItem = null;
		return true;
	}
}
