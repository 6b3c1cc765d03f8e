/*
 * Holds the item mounted at this port: equipping a different item fires an unequip event for the
 * previous one, reparents the new item here, and clears the inventory's pending item.
 */
using UnityEngine;
[System.Serializable]
public class ItemPort : MonoBehaviour
{
	public Item item;
	public virtual void Equip(Item equipItem, Inventory inventory)
	{
		if (item == equipItem) return;
		var prevItem = item;
		if (prevItem)
		{
			Zigfrak.Throw(ZigEvent.UnequippedItem, prevItem.gameObject, inventory.gameObject);
			item = null;
		}
		item = equipItem;
		equipItem.SetLastUsedTime();
		equipItem.inUseByPort = transform;
		equipItem.transform.parent = transform;
		Zigfrak.Throw(ZigEvent.EquippedItem, equipItem.gameObject, inventory.gameObject);
		inventory.pendingItem = null;
	}
}
