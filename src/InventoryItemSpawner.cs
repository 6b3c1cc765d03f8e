/*
 * Hands the owner inventory of the sibling Item one newly spawned copy of that Item's subItem,
 * then destroys this GameObject. If there is no owner, or the inventory reports a limit for the
 * subItem, it destroys itself without spawning anything.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

[Serializable]
public class InventoryItemSpawner : MonoBehaviour
{
	private Item item;

	public virtual void Awake()
	{
		item = ((Component)((Component)this).transform).GetComponent<Item>();
	}

	public virtual void Update()
	{
		Inventory inventory = item.ownerInventory;
		if ((Object)(object)inventory == (Object)null)
		{
			Object.Destroy((Object)((Component)this).gameObject);
		}
		else if (inventory.HaveLimitForItem(item.subItem))
		{
			Object.Destroy((Object)((Component)this).gameObject);
		}
		else
		{
			Item spawnedItem = Item.Spawn(((Object)this.item.subItem).name);
			if (!inventory.AddItem(spawnedItem))
			{
				// A copy that the inventory refuses is recycled, so it is not left in the scene.
				spawnedItem.Recycle();
			}
			Object.Destroy((Object)((Component)this).gameObject);
		}
	}
}
