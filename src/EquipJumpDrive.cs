/*
 * Puts an item into a jump-drive port and, when an inventory is given, raises events for it. Any
 * item already in the port is cleared and announced as unequipped. For the player's hyperdrive,
 * the drive's range is copied into the position manager's jump range.
 */
using UnityEngine;

using Boo.Lang;
[System.Serializable]
public class EquipJumpDrive : MonoBehaviour {
	public static bool EquipInPortFromInventory(Item item, JumpDrivePort port, Inventory inventory)
	{
		if (inventory)
		{
			Item oldInUseItem = port.item;
			if (oldInUseItem)
			{
				port.item = null;
				Zigfrak.Throw( ZigEvent.UnequippedItem, oldInUseItem.gameObject, inventory.gameObject);
			}
		}
		
		item.transform.parent = port.transform;
		port.item = item;
		item.SetLastUsedTime();
		if(inventory)
		{
			
			// The inventory object is switched on while the equip event is raised, then restored,
			// so an inactive inventory stays inactive afterwards.
			var wasActive = inventory.gameObject.active;
			if (!wasActive)
				inventory.gameObject.active = true;
			item.inUseByPort = port.transform;
			Zigfrak.Throw( ZigEvent.EquippedItem, item.gameObject, inventory.gameObject);
			if (Zigfrak.game && inventory && Zigfrak.player == inventory.transform && item.type == ItemType.Hyperdrive)
			{
				var jump =  item.GetComponent("JumpDrive") as JumpDrive;
				Zigfrak.game.positionManager.jumpRange = jump.range;
			}
			if (!wasActive)
				inventory.gameObject.active = false;
			return true;
		}
		else
			return true;
	}
}
