/*
 * Saves and restores the player's ship, equipment, stats, currencies, mission history, discovered
 * areas and several inventories as flat keys of the form "player.<slot>.<...>". Every read and
 * write goes through the static key accessors, which use PlayerPrefs unless the importing or
 * exporting flag redirects them to a hashtable, so one set of save and load routines serves every
 * target. SaveInSlot writes each port through SaveItemWithKey and each whole inventory through
 * SaveInventory. LoadFromSlotWithShipIndex destroys the current player, spawns a new unit, and
 * rebuilds it through LoadItemFromKey and PopulateInventory. The inventory helpers build keys from
 * Zigfrak.currentSlot, not from the slot argument, so currentSlot must already name the slot in
 * use.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;

[Serializable]
public class SaveGame : MonoBehaviour
{
	static public bool drawGUI = false;
	/// <summary>
	/// Set true when LoadFromSlotWithShipIndex starts and set false only when it runs to its end.
	/// </summary>
	static public bool isLoading;
	/// <summary>
	/// While set, the setters write into exportedPrefs, which must be non-null. HasKey and
	/// DeleteKey use it only when importing is not also set.
	/// </summary>
	static public bool exporting;
	static public Hashtable exportedPrefs;
	/// <summary>
	/// While set, the getters, HasKey and DeleteKey use importedPrefs, which must be non-null. The
	/// setters still go to PlayerPrefs unless exporting is set.
	/// </summary>
	static public bool importing;
	static public Hashtable importedPrefs;

	/// <summary>
	/// These bound the save and load loops. maxInventorySlots also caps how many saved mission
	/// names a load scans, at 1024.
	/// </summary>
	static public int maxWeaponPorts = 15;
	static public int maxEnginePorts = 15;
	static public int maxInventorySlots = 1024;

	/// <summary>
	/// Importing is checked first, so with both flags set only importedPrefs is touched.
	/// </summary>
	static public void DeleteKey(string key)
	{
		if (importing)
			importedPrefs.Remove(key);
		else if (exporting)
			exportedPrefs.Remove(key);
		else
			PlayerPrefs.DeleteKey(key);
	}

	static public bool HasKey(string key)
	{
		var hasKey = false;

		if (importing)
			hasKey = importedPrefs.ContainsKey(key);
		else if (exporting)
			hasKey = exportedPrefs.ContainsKey(key);
		else
			hasKey = PlayerPrefs.HasKey(key);

		return hasKey;
	}

	/// <summary>
	/// For an imported table, Convert.ToInt32 turns a missing key's null into 0. This matches
	/// PlayerPrefs, which also returns 0 for a missing int.
	/// </summary>
	static public int GetInt(string key)
	{
		var i = 0;

		if (importing)
			i = Convert.ToInt32(importedPrefs[key]);
		else
			i = PlayerPrefs.GetInt(key);

		return i;
	}

	static public float GetFloat(string key)
	{
		var f = 0.0f;

		if (importing)
			f = Convert.ToSingle(importedPrefs[key]);
		else
			f = PlayerPrefs.GetFloat(key);

		return f;
	}

	/// <summary>
	/// Imported values need not be strings. For example, an int 5 is converted with
	/// Convert.ChangeType and read back as "5".
	/// </summary>
	static public string GetString(string key)
	{
		var s = "";

		if (importing)
		{
			var o = importedPrefs[key];

			if (!(o is string))
				o = Convert.ChangeType(o, typeof(string));

			s = (string)(o);
		}
		else
			s = PlayerPrefs.GetString(key);

		return s;
	}

	/// <summary>
	/// The setters check only exporting, so writes during an import still land in PlayerPrefs.
	/// </summary>
	static public void SetInt(string key, int value)
	{
		if (exporting)
			exportedPrefs[key] = value;
		else
			PlayerPrefs.SetInt(key, value);
	}

	static public void SetFloat(string key, float value)
	{
		if (exporting)
			exportedPrefs[key] = value;
		else
			PlayerPrefs.SetFloat(key, value);
	}

	static public void SetString(string key, string value)
	{
		if (exporting)
			exportedPrefs[key] = value;
		else
			PlayerPrefs.SetString(key, value);
	}

	/// <summary>
	/// A negative slot, a missing position manager or lastTarget, or no player ends the method
	/// before any key is written.
	/// </summary>
	static public void SaveInSlot(int slot)
	{
		if (slot < 0)
			return;

		var positionManager = Zigfrak.game.positionManager;
		if (!positionManager || !positionManager.lastTarget)
			return;

		var p = Zigfrak.player;
		if (!p)
			return;

		SetString("player."+slot+".location", positionManager.lastTarget.name);
		SetInt("player."+slot+".savetime", (int)Zigfrak.UnixTime());

		var ta = Zigfrak.playerTA;
		SetInt("player."+slot+".faction", (int)ta.faction);
		var inventory = Zigfrak.playerInventory;
		var k = "";

		Component[] weaponPorts = inventory.weaponPorts;
		// The loop stops at the smaller of maxWeaponPorts and the actual port count.
		for (var i = 0; i < maxWeaponPorts; i++)
		{
			if (i >= weaponPorts.Length) break;
			var weaponPort = (WeaponPort)weaponPorts[i];
			k = "player."+slot+".weaponport."+i;
			SaveItemWithKey(weaponPort.item, k);

			Item ammo = null;
			var ammoKey = k + ".ammo";
			if (weaponPort.instance)
			{
				var gunner = weaponPort.instance.GetComponent<Gunner>();
				if (gunner)
					ammo = gunner.ammoItemInstance;
			}

			// The ammo key is written even when ammo is null. SaveItemWithKey then erases the ammo
			// that a previous save stored for this port.
			SaveItemWithKey(ammo, ammoKey);
		}

		Component[] enginePorts = inventory.enginePorts;
		for (var i = 0; i < maxEnginePorts; i++)
		{
			if (i >= enginePorts.Length) break;
			k = "player."+slot+".engineport."+i;
			var enginePort = (EnginePort)enginePorts[i];
			SaveItemWithKey(enginePort.item, k);

			var fuelKey = k + ".fuel";
			SaveItemWithKey(enginePort.fuelInstance, fuelKey);
		}

		var jumpDrivePort = p.GetComponent<JumpDrivePort>();
		k = "player."+slot+".jumpport";
		SaveItemWithKey(jumpDrivePort.item, k);

		// The armor, shield and cloak keys are written only when the unit has that port. Loading
		// reads the same key spellings, including "shieldPort" and "cloakPort".
		var armorPort = inventory.combatUnit.armorPort;
		if (armorPort)
		{
			k = "player."+slot+".armorport";
			SaveItemWithKey(armorPort.item, k);
		}

		var shieldPort = inventory.combatUnit.shieldPort;
		if (shieldPort)
		{
			k = "player."+slot+".shieldPort";
			SaveItemWithKey(shieldPort.item, k);
		}

		var cloakPort = inventory.combatUnit.cloakPort;
		if (cloakPort)
		{
			k = "player."+slot+".cloakPort";
			SaveItemWithKey(cloakPort.item, k);
		}

		var kc = Zigfrak.playerKC;

		k = "player."+slot+".metric.";
		// Each key ends in the enum's name, for example "player.2.metric.Level". The load path
		// reads this key to choose the spawn level.
		foreach (Metric metric in kc.stats.Keys)
			SetInt(k+metric, kc.stats[metric]);

		k = "player."+slot+".currency.";
		foreach (CurrencyType currencyType in kc.currency.Keys)
			SetInt(k+currencyType, kc.currency[currencyType]);

		if (kc.missionHistory != null)
		{
			var sortedHistory = new List<string>();
			string s = null;
			foreach (string missionName in kc.missionHistory.Keys)
				sortedHistory.Add(missionName);

			// Names are sorted and stored under indices 0 to n-1. On load, indices at or beyond
			// maxInventorySlots are not read back.
			sortedHistory.Sort();

			for (var i = 0; i < sortedHistory.Count; i++)
			{
				k = "player."+slot+".missions."+i;
				s = sortedHistory[i];
				SetString(k+".name", s);
			}

			sortedHistory.Clear();
			sortedHistory = null;
		}

		if (kc.discoveredAreas != null)
		{
			var sortedAreas = new List<string>();
			string area = null;
			foreach (string areaName in kc.discoveredAreas.Keys)
				sortedAreas.Add(areaName);

			// Areas are stored in dictionary enumeration order. Each one gets a ".count" key
			// holding its stored value, and the load path scans indices 0 to 2499.
			for (var i = 0; i < sortedAreas.Count; i++)
			{
				k = "player."+slot+".areas."+i;
				area = sortedAreas[i];
				SetString(k, area);
				k = "player."+slot+".areas."+i+".count";
				SetInt(k, kc.discoveredAreas[area]);
			}

			sortedAreas.Clear();
			sortedAreas = null;
		}

		// Only the starter list is saved with saveStarterItems true, so it keeps only starter
		// items. The other three inventories drop non-currency starter items.
		SaveInventory(Zigfrak.playerInventory, "inventory", false);
		SaveInventory(Zigfrak.game.playerBank, "bank", false);
		SaveInventory(Zigfrak.game.playerStarterItems, "starterItems", true);
		SaveInventory(Zigfrak.game.playerTemplates, "templates", false);

		CommandToolbar.current.Save();
	}

	static public void LoadFromSlotWithShipIndex(int slot, int shipIndex)
	{
		isLoading = true;

		// Without a saved name the slot counts as empty and nothing else is touched.
		var k = "player."+slot+".name";
		if (!HasKey(k)) return;
		Zigfrak.playerName = GetString(k);

		if (Zigfrak.player)
		{
			// The existing ship is undocked before it is destroyed. Every cached player reference
			// is then cleared before the new unit is spawned.
			var dock = Zigfrak.playerDock;
			if (dock.dockingState == DockingState.Docked)
				dock.SetUndocked();

			Destroy(Zigfrak.player.gameObject);
			Zigfrak.game.cameraController.cameraMode = CameraMode.Cinema;

			Zigfrak.player = null;
			Zigfrak.playerUnit = null;
			Zigfrak.playerTA = null;
			Zigfrak.playerTD = null;
			Zigfrak.playerKC = null;
			Zigfrak.playerInventory = null;
			Zigfrak.playerAutopilot = null;
			Zigfrak.playerDock = null;
		}

		var positionManager = Zigfrak.game.positionManager;
		// The hull comes from the shipyard entry at shipIndex, and the spawn level from the saved
		// Level metric.
		var hull = GetString("player."+slot+".shipyard."+shipIndex);
		var playerUnit = CombatUnit.Spawn(hull, GetInt("player."+slot+".metric.Level"), false);
		playerUnit.SetFaction(GetInt("player."+slot+".faction"));

		string s = null;
		var kc = playerUnit.kc;
		foreach (Metric m in Enum.GetValues(typeof(Metric)))
		{
			s = "player."+slot+".metric."+m;

			if (HasKey(s))
			{
				kc.SetMetric(m, GetInt(s));
			}
		}

		// Health is recomputed only after every saved metric has been applied.
		kc.UpdateHealth();

		foreach (CurrencyType c in Enum.GetValues(typeof(CurrencyType)))
		{
			// CurrencyType.None is never loaded.
			if (c == CurrencyType.None)
				continue;

			s = "player."+slot+".currency."+c;

			if (HasKey(s))
			{
				kc.AddCurrency(c, GetInt(s));
			}
		}

		var i = 0;
		// Every index up to maxInventorySlots is probed, because saved indices are consecutive but
		// their count is not stored.
		for (i = 0; i < maxInventorySlots; i++)
		{
			s = "player."+slot+".missions."+i+".name";
			if (HasKey(s))
				kc.missionHistory[GetString(s)] = true;
		}

		i = 0;
		var areaKey = "";
		var areaCountKey = "";
		// The area text is split on "/". Only an area whose first segment equals the current
		// galaxy's string form unmasks a jump target, and the next segment names that target. An
		// area without a count key gets count 1.
		for (i = 0; i < 2500; i++)
		{
			areaKey = "player."+slot+".areas."+i;
			areaCountKey = "player."+slot+".areas."+i+".count";

			if (HasKey(areaKey))
			{
				var area = GetString(areaKey);
				var count = 1;
				if (HasKey(areaCountKey))
					count = GetInt(areaCountKey);
				kc.discoveredAreas[area] = count;

				var split = Regex.Split(area, @"/");
				if (split[0] == Zigfrak.currentGalaxy+"")
				{
					var unmaskedTarget = PositionManager.current.LookupJumpTarget(split[1]);
					if (unmaskedTarget)
						positionManager.UnmaskArea(unmaskedTarget);
				}
			}
		}

		Item gunitem = null;
		var inventory = playerUnit.inventory;
		var ik = "";
		// Auto-equip stays off while saved items are added and placed into their saved ports. It
		// is switched back on after TakeControl.
		inventory.autoEquip = false;

		PopulateInventory(inventory, "inventory");

		Component[] weaponPorts = inventory.weaponPorts;
		WeaponPort weaponPort = null;
		for (i = 0; i < maxWeaponPorts; i++)
		{
			ik = "player."+slot+".weaponport."+i;
			if (!HasKey(ik+".id")) continue;
			gunitem = LoadItemFromKey(ik);
			if (!gunitem) continue;
			// An item the inventory refuses is recycled. A weapon whose index has no port stays in
			// the inventory unequipped, and its ammo is not loaded.
			if (inventory.AddItem(gunitem))
			{
				if (i >= weaponPorts.Length) continue;
				weaponPort = (WeaponPort)weaponPorts[i];
			}
			else
			{
				gunitem.Recycle();
				continue;
			}

			// A weapon that did not load, or a port index past the port array, skips the ammo
			// through the continues above, so ammo is restored only into a real port. The ammo goes
			// aboard before the weapon is equipped, or its gunner, finding none, swaps in a weapon
			// whose ammo is.
			Item ammo = LoadItemFromKey(ik + ".ammo");
			if (ammo && !inventory.AddItem(ammo))
			{
				ammo.Recycle();
				ammo = null;
			}
			inventory.EquipInPort(gunitem, weaponPort.transform);
			if (ammo)
				inventory.EquipInPort(ammo, weaponPort.transform);
		}

		Component[] enginePorts = inventory.enginePorts;
		EnginePort enginePort = null;
		for (i = 0; i < maxEnginePorts; i++)
		{
			ik = "player."+slot+".engineport."+i;
			if (!HasKey(ik+".id")) continue;
			gunitem = LoadItemFromKey(ik);
			if (!gunitem) continue;
			if (inventory.AddItem(gunitem))
			{
				if (i >= enginePorts.Length) continue;
				enginePort = (EnginePort)enginePorts[i];
				inventory.EquipInPort(gunitem, enginePort.transform);
			}
			else
			{
				gunitem.Recycle();
				continue;
			}

			// Fuel is equipped only if the port still has no fuel instance after its engine was
			// equipped. Otherwise the fuel stays in the inventory as a plain item.
			ik += ".fuel";
			gunitem = LoadItemFromKey(ik);
			if (gunitem)
				if (inventory.AddItem(gunitem))
				{
					if (!enginePort.fuelInstance)
						inventory.EquipInPort(gunitem, enginePort.transform);
				}
				else
					gunitem.Recycle();
		}

		var jumpDrivePort = playerUnit.GetComponent<JumpDrivePort>();
		ik = "player."+slot+".jumpport";
		gunitem = LoadItemFromKey(ik);
		if (gunitem)
			if (inventory.AddItem(gunitem))
				inventory.EquipInPort(gunitem, jumpDrivePort.transform);
			else
				gunitem.Recycle();

		var armorPort = inventory.combatUnit.armorPort;
		ik = "player."+slot+".armorport";
		gunitem = LoadItemFromKey(ik);
		if (gunitem)
			if (inventory.AddItem(gunitem))
			{
				if (armorPort)
					inventory.EquipInPort(gunitem, armorPort.transform);
			}
			else
				gunitem.Recycle();

		var shieldPort = inventory.combatUnit.shieldPort;
		ik = "player."+slot+".shieldPort";
		gunitem = LoadItemFromKey(ik);
		if (gunitem)
			if (inventory.AddItem(gunitem))
			{
				if (shieldPort)
					inventory.EquipInPort(gunitem, shieldPort.transform);
			}
			else
				gunitem.Recycle();

		var cloakPort = inventory.combatUnit.cloakPort;
		ik = "player."+slot+".cloakPort";
		gunitem = LoadItemFromKey(ik);
		if (gunitem)
			if (inventory.AddItem(gunitem))
			{
				if (cloakPort)
					inventory.EquipInPort(gunitem, cloakPort.transform);
			}
			else
				gunitem.Recycle();

		// PopulateInventory clears each target first, so these lists hold exactly what the slot
		// saved.
		PopulateInventory(Zigfrak.game.playerStarterItems, "starterItems");
		PopulateInventory(Zigfrak.game.playerBank, "bank");
		PopulateInventory(Zigfrak.game.playerTemplates, "templates");

		// Each starter item in the restored starter list is spawned fresh by name and added to the
		// ship. An item that does not fit is recycled.
		foreach (Item item in Zigfrak.game.playerStarterItems.slots)
		{
			if (!item) continue;
			if (!item.isStarterItem) continue;

			var starterItem = Item.Spawn(item.name);
			if (!inventory.AddItem(starterItem))
				starterItem.Recycle();
		}

		playerUnit.TakeControl();
		inventory.autoEquip = true;

		// Completed missions are opened for inspection. While a scenario is active, only that
		// scenario mission is considered.
		foreach (Mission mission in inventory.missions)
		{
			if (!mission) continue;
			if (Mission.scenario && mission != Mission.scenario) continue;
			if (mission.IsComplete(inventory))
				InventoryUI.SetInspectMission(mission);
		}

		var galaxy = (GalaxyName)GetInt("player."+slot+".galaxy");
		var currentLocation = GetString("player."+slot+".location");
		// The scenario is cleared for the jump and then put back.
		var currentMission = Mission.scenario;
		Mission.scenario = null;
		PositionManager.JumpToTarget(galaxy, currentLocation);
		Mission.scenario = currentMission;

		CommandConsole.current.InstantiateItems();
		CommandToolbar.current.Load();

		isLoading = false;
		Zigfrak.hideGUI = false;
		PlaceboLoadingBar.Hide();
	}

	/// <summary>
	/// Loads slot indices 0 to slotsCapacity-1 for the current slot into a cleared inventory. Items
	/// that do not fit are recycled rather than left spawned.
	/// </summary>
	static public void PopulateInventory(Inventory inventory, string inventoryName)
	{
		inventory.Clear();

		for (var i = 0; i < Inventory.slotsCapacity; i++)
		{
			var key = "player."+Zigfrak.currentSlot+"."+inventoryName+"."+i;
			var item = LoadItemFromKey(key);
			if (item)
				if (!inventory.AddItem(item))
					item.Recycle();
		}
	}

	/// <summary>
	/// A persistent item writes its whole key group. For anything else, an existing group is
	/// deleted, but only when its ".name" key exists, since that key marks a stored item.
	/// </summary>
	static public void SaveItemWithKey(Item item, string key)
	{
		if (Zigfrak.currentSlot < 0)
			return;

		if (item && item.persistent)
		{
			SetString(key+".name", item.originalName);
			SetInt(key+".index", item.stackIndex);
			SetFloat(key+".durability", item.durability);
			SetString(key+".id", item.id);
			SetString(key+".ctime", Convert.ToString(item.CTime()));

			{
				if (item.type == ItemType.Document || item.type == ItemType.Container)
				{
					var n = item.unopened ? 1 : 0;
					SetInt(key+".unopened", n);
				}
			}

			// A mutator key left over from an earlier item in this slot is removed, so it cannot
			// be reapplied on load.
			if (item.mutator)
				SetString(key+".mutator", item.mutator.name);
			else if (HasKey(key+".mutator"))
				DeleteKey(key+".mutator");

			if (item.qualityMutator)
				SetString(key+".qualityMutator", item.qualityMutator.name);
			else if (HasKey(key+".qualityMutator"))
				DeleteKey(key+".qualityMutator");
		}
		else if (HasKey(key+".name"))
		{
			DeleteKey(key+".name");
			if (HasKey(key+".index"))
				DeleteKey(key+".index");
			if (HasKey(key+".durability"))
				DeleteKey(key+".durability");
			if (HasKey(key+".mutator"))
				DeleteKey(key+".mutator");
			if (HasKey(key+".qualityMutator"))
				DeleteKey(key+".qualityMutator");
			if (HasKey(key+".id"))
				DeleteKey(key+".id");
			if (HasKey(key+".ctime"))
				DeleteKey(key+".ctime");
			if (HasKey(key+".unopened"))
				DeleteKey(key+".unopened");
		}
	}

	/// <summary>
	/// Returns null when no ".name" key exists or Item.Spawn yields nothing. Saved values are
	/// clamped to the spawned item's limits, so a stored index of 120 with a stack size of 100
	/// loads as 100.
	/// </summary>
	static public Item LoadItemFromKey(string key)
	{
		Item item = null;

		if (HasKey(key+".name"))
		{
			item = Item.Spawn(GetString(key+".name"));
			if (item)
			{
				item.stackIndex = GetInt(key+".index");
				if (item.stackIndex > item.stackSize)
					item.stackIndex = item.stackSize;

				item.durability = GetFloat(key+".durability");
				if (item.durability > item.maxDurability)
					item.durability = item.maxDurability;

				var id = GetString(key + ".id");
				// An empty stored id leaves the id the item was spawned with.
				if (!String.IsNullOrEmpty(id) && id != String.Empty)
					item.id = id;

				var time = Convert.ToDouble(GetString(key+".ctime"));
				// A creation time is accepted only when it is nonzero and not later than the
				// current time.
				if (time != 0 && time < Zigfrak.UnixTime())
					item.SetCTime(time);

				{
					if (item.type == ItemType.Document || item.type == ItemType.Container)
					{
						var unopenedKey = key+".unopened";
						if (HasKey(unopenedKey))
							item.unopened = GetInt(unopenedKey) == 0 ? false : true;
					}
				}

				if (HasKey(key+".mutator"))
					item.mutator = ItemMutator.Reference(GetString(key+".mutator"));

				if (HasKey(key+".qualityMutator"))
					item.qualityMutator = ItemMutator.Reference(GetString(key+".qualityMutator"));

				// Mutations are applied only once both mutator references are set.
				if (item.mutator || item.qualityMutator)
					item.ApplyMutations();
			}
		}

		return item;
	}

	/// <summary>
	/// Every index up to slotsCapacity is written. Indices past the inventory's slot count are
	/// passed as null, which erases any stored item left from a longer inventory.
	/// </summary>
	static public void SaveInventory(Inventory inventory, string inventoryName, bool saveStarterItems)
	{
		if (Zigfrak.currentSlot < 0)
			return;

		for (var i = 0; i < Inventory.slotsCapacity; i++)
		{
			var k = "player."+Zigfrak.currentSlot+"."+inventoryName+"."+i;
			if (i >= inventory.slots.Count)
				SaveItemWithKey(null, k);
			else
			{
				var item = inventory.slots[i];
				// An item is nulled out, so its slot is erased, in three cases. In a regular
				// inventory, a starter item that is not currency is dropped; for example, a
				// starter-flagged currency item is kept. In the starter list, only starter items
				// are kept. In either, a non-persistent item is dropped.
				if (item && !saveStarterItems && item.type != ItemType.Currency && item.isStarterItem) item = null; else if (item && saveStarterItems && !item.isStarterItem) item = null; else if (item && !item.persistent) item = null;
				SaveItemWithKey(item, k);
			}
		}
	}
}
