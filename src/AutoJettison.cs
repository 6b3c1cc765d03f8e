/*
 * Jettisons this item from its owner's inventory as soon as an event reports the item was added to
 * an inventory.
 */
using UnityEngine;

[System.Serializable]
public class AutoJettison : MonoBehaviour {
	Item item;
	public virtual void Awake() {
		Zigfrak.Sub(ZigEvent.AddedItemToInventory, gameObject);
		item = GetComponent<Item>();
	}
	public virtual void OnEvent(RegistrarEvent _event) {
		if (!item || !item.owner) return;
		if (_event.eventName != ZigEvent.AddedItemToInventory) return;
		GameObject obj = _event.obj1;
		if (!obj) return;
		// Only the event for this same item triggers the jettison.
		if (obj.transform != transform) return;
		Inventory inv = item.owner.GetComponent<Inventory>();
		inv.JettisonItem(item);
	}
}
