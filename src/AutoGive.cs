/*
 * Once the item's owner docks or the item enters an inventory, this moves the item from the owner
 * unit's inventory to the docked target's inventory, at most once per enable.
 */
using UnityEngine;

[System.Serializable]
public class AutoGive : MonoBehaviour {
	Item item;
	bool tried;
	public virtual void OnEnable() {
		tried = false;
	}
	public virtual void Awake() {
		Zigfrak.Sub(ZigEvent.AddedItemToInventory, gameObject);
		Zigfrak.Sub(ZigEvent.Docked, gameObject);
		item = GetComponent<Item>();
	}
	public virtual void OnEvent(RegistrarEvent _event) {
		if (!item || !item.owner) return;
		if (tried) return;
		switch (_event.eventName) {
		case ZigEvent.Docked:
			if (_event.obj1 != item.owner.gameObject) return;
			break;
		case ZigEvent.AddedItemToInventory:
			if (_event.obj1 != item.gameObject) return;
			break;
		default:
			return;
		}
		CombatUnit cu = (CombatUnit)item.owner.GetComponent(typeof(CombatUnit));
		if (!cu) return;
		Dock dock = cu.dock;
		if (!dock || !dock.targetDock) return;
		// Set before the give, so any event that reaches OnEvent during the transfer returns
		// early.
		tried = true;
		Inventory.GiveItem(item, cu.inventory, dock.targetDock.inventory);
	}
}
