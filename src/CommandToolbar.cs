/*
 * Holds 24 toolbar slots of items with their names and ids, clears slots whose non-command item no
 * longer belongs to the player, and saves or loads slots under per-save-slot keys. Only the newest
 * instance stays in current.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class CommandToolbar : MonoBehaviour {
	public Item [] items;
	public string [] names;
	public string [] ids;
	public List<string> slotIds = new List<string>();
	public static CommandToolbar current;
	public virtual void Awake() {
		// A new toolbar destroys the previous one's object, so only one stays active.
		if (current) Destroy(current.gameObject);
		items = new Item[24];
		names = new string[24];
		ids = new string[24];
		current = this;
		slotIds.Clear();
		for (int i = 0; i < 24; i++)
			slotIds.Add("toolbar." + i);
	}
	public virtual void LateUpdate() {
		for (int i = 0; i < items.Length; i++) {
			Item item = items[i];
			if (!item) continue;
			if (item.type != ItemType.Command)
				if (!item.owner || item.owner && Zigfrak.player && item.owner != Zigfrak.player) RemoveAtIndex(i);
		} 
	}
	
	public virtual void AddAtIndex(Item item, int pos) {
		if (item) {
			items[pos] = item;
			names[pos] = item.name;
			ids[pos] = item.id;
		} else RemoveAtIndex(pos);
	}
	public virtual void RemoveAtIndex(int pos) {
		items[pos] = null;
		names[pos] = null;
		ids[pos] = null;
	}
	public virtual void Save() {
		// Saving is skipped while inventories are reprovisioning.
		if (Inventory.reprovisioning) return;

		string prefix = Prefix();
		for (int i = 0; i < items.Length; i++) {
			// With save slot 2 and toolbar slot 5 the keys are "player.2.toolbar.5" and
			// "player.2.toolbar.5.name".
			string key = prefix + i;
			string nameKey = key + ".name";
			Item item = items[i];
			if (item) {
				SaveGame.SetString(key, item.id);
				SaveGame.SetString(nameKey, item.name);
			} else {
				SaveGame.DeleteKey(key);
				SaveGame.DeleteKey(nameKey);
			}
		}
	}

	public virtual void Load() {
		Inventory playerInventory = Zigfrak.playerInventory;
		string prefix = Prefix();
		for (int i = 0; i < items.Length; i++) {
			string key = prefix + i;
			string nameKey = key + ".name";
			Item item = null;
			if (SaveGame.HasKey(key)) {
				string id = SaveGame.GetString(key);
				item = playerInventory.GetItemById(id);
			} 
			// A lookup by name is the fallback when the id is missing or no longer matches; when
			// both fail, AddAtIndex clears the slot.
			if (!item && SaveGame.HasKey(nameKey)) {
				string name = SaveGame.GetString(nameKey);
				item = playerInventory.GetItem(name);
			}
			AddAtIndex(item, i);
		}
	}

	public static string Prefix() {
		return "player." + Zigfrak.currentSlot + ".toolbar.";
	}
}
