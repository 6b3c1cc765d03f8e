/*
 * Keeps a unit's items and missions, and runs the rules for taking items in, equipping them and
 * trading them. Populate builds the item list, a name index and a mission index, and creates a
 * child Inventory named equippedInventoryName that holds whatever sits in a port. OnEvent moves
 * items between this inventory and that child when EquippedItem or UnequippedItem events fire for
 * items this transform owns. AddItem checks limits and then calls _AddItem, which may turn an item
 * into credits, research or resources, merge its charges into existing stacks, or index it. After
 * a successful add, AddItem deals with the toolbar, starter copies, mission progress and
 * auto-equipping. The static BuyItem, SellItem, GiveItem and LootAll move items between two
 * inventories, charging through the player's KillCount currency.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Many branches compare the GameObject name with equippedInventoryName to tell the main inventory
/// from its equipped child, so renaming either object changes which branches run.
/// </summary>
[System.Serializable]
public class Inventory : MonoBehaviour
{
	public static bool DEBUG;
	/// <summary>
	/// IsFull compares the slot count against this shared value, so one change affects every
	/// inventory.
	/// </summary>
	public static int slotsCapacity = 512;
	/// <summary>
	/// _AddItem refuses Mission items once IsMissionLogFull sees this many entries in missions.
	/// </summary>
	public static int missionSlotsCapacity = 64;
	/// <summary>
	/// Populate gives the child object this name before adding its Inventory component, and the
	/// name is how every later check spots the child.
	/// </summary>
	private static string equippedInventoryName = "Equipped Inventory";
	private static string missionLogFullPhrase = "Mission log is full. Finish or abort some missions.";
	/// <summary>
	/// _AddItem prints this phrase when Cargo tied to a mission is added or merged, and prints
	/// collectedResourcePhrase for resources.
	/// </summary>
	private static string receivedMissionLootPhrase = "Received mission loot:";
	/// <summary>
	/// WriteItemLimitPhrase appends the bare limit, so an itemLimit of 3 prints "You can't have
	/// more than 3".
	/// </summary>
	private static string itemLimitPhrase = "You can't have more than ";
	private static string currencySuffix = " Credits";
	private static string missionLootExceedsCapacityPhrase = "Not enough room for mission cargo:";
	private static string acceptedMissionPhrase = "Accepted mission:";
	private static string autoAcceptedMissionPhrase = "Auto-Accepted mission:";
	private static string collectedResourcePhrase = "Collected resource:";
	private static string inventoryIsFullPhrase = "Inventory is full";
	/// <summary>
	/// LookRotation of -Z; TakeOwnershipOfItem gives every item it adopts this local rotation.
	/// </summary>
	private static Quaternion defaultItemRotation = Quaternion.LookRotation(Vector3.forward * (-1));
	
	/// <summary>
	/// The main item list, re-sorted by Item.Compare after each add; it can hold destroyed entries,
	/// which is why loops test each element and _AddItem prunes it every 49 adds.
	/// </summary>
	public List<Item> slots;
	public List<Mission> missions;
	/// <summary>
	/// Maps an item name to every item of that name in slots. RemoveItem deletes a key once its
	/// list is empty, so any key that is present has at least one entry and GetItem can read index
	/// 0.
	/// </summary>
	private Dictionary<string, List<Item>> indexedSlots;
	/// <summary>
	/// _AddItem files items under their involvesMission name; GetMissionItems and PurgeMissionItems
	/// read the lists back by mission name.
	/// </summary>
	private Dictionary<string, List<Item>> missionItems;
	public List<Item> effects;
	
	public bool drawGUI;
	public bool drawInventory;
	/// <summary>
	/// Makes Populate run its body once, since Awake and outside callers may both invoke it.
	/// </summary>
	private bool populated;
	public static Item inspectItem;
	public Vector2 scrollPosition;
	public Item pendingItem;
	public Item modifyItem;
	/// <summary>
	/// RejectDueToItemLimit points this at an unlocked container already held when another copy is
	/// refused; UnequipUseItem unequips and clears it.
	/// </summary>
	public Item useItem;
	public InventoryPresentation useItemPresentation;
	public Inventory useSourceInventory;
	public Dock dock;
	/// <summary>
	/// Vendors never merge incoming charges into existing stacks, so every stock item keeps its own
	/// slot.
	/// </summary>
	public bool isVendor;
	public bool isBank;
	/// <summary>
	/// Recomputed every 1.5 s by _SlowUpdate, and only while drawGUI is set.
	/// </summary>
	public bool dockedWithVendor;
	public Inventory equippedInventory;
	public bool drawEquipped;
	public bool drawTemplates;
	public bool hasMissions;
	public bool drawObjectives = true;
	/// <summary>
	/// Each element is cast to EnginePort or WeaponPort wherever these arrays are used, so a
	/// component of another type makes the cast throw InvalidCastException.
	/// </summary>
	public Component[] enginePorts;
	public Component[] weaponPorts;
	public JumpDrivePort jumpPort;
	/// <summary>
	/// Source of level, research and resource metrics. When it is unset, ItemMeetsLevelReq passes
	/// every item and GetResearch returns 0.
	/// </summary>
	public KillCount kc;
	public string uiFilterText = string.Empty;
	public ItemType uiFilterType = ItemType.None;
	public ItemQuality uiFilterQuality;
	public bool enteringFilterText;
	public bool compatibleTechOnly = true;
	public bool showEmergencyItems = true;
	/// <summary>
	/// Static, so it covers every inventory at once. Reprovision sets it while it adds starter
	/// items, which stops starter re-copies and most status messages.
	/// </summary>
	public static bool reprovisioning;
	/// <summary>
	/// Static, so the registration notice in AddMission appears at most once per run.
	/// </summary>
	private static bool alreadyNagged;
	/// <summary>
	/// OnEvent sets it to 1.25 s after an equip; _SlowUpdate reapplies the gunner mode only while
	/// Time.time is still below it.
	/// </summary>
	private float togglerTimer;
	public CombatUnit combatUnit;
	public MissionEndpoint missionEndpoint;
	public List<MissionLoot> missionLoot = new List<MissionLoot>();
	/// <summary>
	/// Set only on the equipped child, so the child can hand ownership of its items back to the
	/// main inventory.
	/// </summary>
	public Inventory parentInventory;
	public string id;
	/// <summary>
	/// Counts stores made by _AddItem; when it passes 48 the lists are pruned and the count starts
	/// again.
	/// </summary>
	private int cleanupCounter;
	
	public string[] dialogOptions;
	public Mission[] dialogMissions;
	public Mission[] dialogPrereqs;
	public Mission[] dialogExclusionPrereqs;
	public Item[] dialogSpawnItems;
	
	/// <summary>
	/// When false, AutoEquip still equips items flagged forceAutoEquip.
	/// </summary>
	public bool autoEquip = true;
	public bool isLoading;
	
	/// <summary>
	/// Only the main inventory subscribes to the four item events, so each equip or unequip is
	/// handled once, by the owner, and not again by the child.
	/// </summary>
	public virtual void Awake()
	{
		// The Unity instance ID, turned into a string by concatenation.
		id = (GetInstanceID() + string.Empty);
		Populate();
		if (name != equippedInventoryName)
		{
			Zigfrak.Sub(ZigEvent.EquippedItem, gameObject);
			Zigfrak.Sub(ZigEvent.UnequippedItem, gameObject);
			Zigfrak.Sub(ZigEvent.AddedItemToInventory, gameObject);
			Zigfrak.Sub(ZigEvent.ItemNeedsConsumable, gameObject);
		}
	}
	
	/// <summary>
	/// Idempotent through populated. For a main inventory it also creates the equipped child; the
	/// child runs Populate itself from its own Awake and stops at the name check, which is why the
	/// name must be set before AddComponent.
	/// </summary>
	public virtual void Populate()
	{
		if (populated)
		{
			return;
		}
		populated = true;
		slots = new List<Item>();
		missions = new List<Mission>();
		indexedSlots = new Dictionary<string, List<Item>>();
		missionItems = new Dictionary<string, List<Item>>();
		effects = new List<Item>();
		if (name != equippedInventoryName)
		{
			// The new GameObject starts active, so AddComponent below runs the child's Awake at
			// once.
			GameObject eq = new GameObject();
			eq.transform.parent = transform;
			eq.transform.name = equippedInventoryName;
			// The name was set on the line above; without it the child's Awake would create a
			// child of its own, again and again.
			equippedInventory = eq.AddComponent<Inventory>();
			equippedInventory.parentInventory = this;
		}
	}
	
	/// <summary>
	/// Searches four places in turn and returns the first match: own slots, the equipped child, the
	/// player's template inventory, then the command console slots. Returns null when none matches.
	/// Destroyed entries are skipped through Unity's bool conversion.
	/// </summary>
	public virtual Item GetItemById(string id)
	{
		foreach (Item i in slots)
		{
			if (!i)
			{
				continue;
			}
			if (i.id != id)
			{
				continue;
			}
			return i;
		}

		// Reads the child directly, so it assumes Populate created one; the child itself has none.
		foreach (Item u in equippedInventory.slots)
		{
			if (!u)
			{
				continue;
			}
			if (u.id != id)
			{
				continue;
			}
			return u;
		}

		// The player's template inventory is searched whatever inventory this is.
		foreach (Item p in Zigfrak.game.playerTemplates.slots)
		{
			if (!p)
			{
				continue;
			}
			if (p.id != id)
			{
				continue;
			}
			return p;
		}

		// Toolbar slots are searched last, with a plain index loop over the array.
		Item[] uis = CommandConsole.current.slots;
		for (int i = 0; i < uis.Length; i++)
		{
			if (!uis[i])
			{
				continue;
			}
			if (uis[i].id != id)
			{
				continue;
			}
			return uis[i];
		}
		return null;
	}
	
	/// <summary>
	/// Returns null for an unknown name. Otherwise it returns the first entry, which may be a
	/// destroyed object until the next cleanup.
	/// </summary>
	public virtual Item GetItem(string itemName)
	{
		if (!indexedSlots.ContainsKey(itemName))
			return null;
		return indexedSlots[itemName][0];
	}
	
	/// <summary>
	/// Returns a copy made with GetRange, so callers can add or remove items while they loop over
	/// the result. It returns null, not an empty list, when the name is unknown.
	/// </summary>
	public virtual List<Item> GetItems(string itemName)
	{
		if (indexedSlots.ContainsKey(itemName))
		{
			var iss = indexedSlots[itemName];
			return iss.GetRange(0, iss.Count);
		}
		else
		{
			return null;
		}
	}
	
	/// <summary>
	/// Same contract as GetItems: a copy, or null when nothing is filed under that mission name.
	/// </summary>
	public virtual List<Item> GetMissionItems(string missionName)
	{
		if (missionItems.ContainsKey(missionName))
		{
			var mis = missionItems[missionName];
			return mis.GetRange(0, mis.Count);
		}
		else
		{
			return null;
		}
	}
	
	/// <summary>
	/// Clears everything tied to a mission, both equipped items and stored ones, and recycles each
	/// item.
	/// </summary>
	public virtual void PurgeMissionItems(string missionName)
	{
		if (equippedInventory)
		{
			// Read from the child's index, since equipped mission items live in the child's lists.
			List<Item> mis = equippedInventory.GetMissionItems(missionName);
			if (mis != null)
			{
				foreach (Item i in mis)
				{
					if (!i)
					{
						continue;
					}
					// Unequip empties the port and raises UnequippedItem before the item is
					// removed from this inventory's lists and recycled.
					Unequip(i);
					RemoveItem(i);
					i.Recycle();
				}
			}
		}
		// The second pass uses a fresh copy, so removing items during the loop does not disturb
		// it.
		if (missionItems.ContainsKey(missionName))
		{
			foreach (Item i in GetMissionItems(missionName))
			{
				if (!i)
				{
					continue;
				}
				RemoveItem(i);
				i.Recycle();
			}
		}
	}
	
	/// <summary>
	/// For the player's own inventory, bank and template copies are added as well. Example: 1 in
	/// the bank, 0 templates, 1 equipped and 2 here gives 4.
	/// </summary>
	public virtual int GetItemCountEverywhere(string itemName)
	{
		int count = 0;
		int bankCount = 0;
		if (transform == Zigfrak.player)
		{
			bankCount = Zigfrak.game.playerBank.GetItemCount(itemName);
			count += bankCount;
		}
		int templateCount = 0;
		if (transform == Zigfrak.player)
		{
			templateCount = Zigfrak.game.playerTemplates.GetItemCount(itemName);
			count += templateCount;
		}
		if (equippedInventory)
		{
			count += equippedInventory.GetItemCount(itemName);
		}
		count += GetItemCount(itemName);
		return count;
	}
	
	/// <summary>
	/// Counts the live entries in the name list, skipping destroyed ones; 0 when the name is
	/// unknown.
	/// </summary>
	public virtual int GetItemCount(string itemName)
	{
		int count = 0;
		List<Item> items = GetItems(itemName);
		if (items != null)
		{
			foreach (Item item in items)
			{
				if (!item)
				{
					continue;
				}
				count++;
			}
		}
		return count;
	}
	
	/// <summary>
	/// Follows GetItemCountEverywhere, but sums charges through GetChargesCount for each source.
	/// </summary>
	public virtual int GetChargesCountEverywhere(string itemName)
	{
		int count = 0;
		int bankCount = 0;
		if (transform == Zigfrak.player)
		{
			bankCount = Zigfrak.game.playerBank.GetChargesCount(itemName);
			count += bankCount;
		}
		int templateCount = 0;
		if (transform == Zigfrak.player)
		{
			templateCount = Zigfrak.game.playerTemplates.GetChargesCount(itemName);
			count += templateCount;
		}
		if (equippedInventory)
		{
			count += equippedInventory.GetChargesCount(itemName);
		}
		count += GetChargesCount(itemName);
		return count;
	}
	
	/// <summary>
	/// Stackable items add their current stackIndex, and items with stackSize 0 add 1 each.
	/// Example: stacks holding 30 and 12 charges plus one non-stacking item give 43.
	/// </summary>
	public virtual int GetChargesCount(string itemName)
	{
		int count = 0;
		List<Item> items = GetItems(itemName);
		if (items != null)
		{
			foreach (Item item in items)
			{
				if (!item)
				{
					continue;
				}
				if (item.stackSize != 0)
				{
					count += item.stackIndex;
				}
				else
				{
					count++;
				}
			}
		}
		return count;
	}
	
	/// <summary>
	/// Takes charges from the item's stacks in index order until the amount is met. Example: 50
	/// from stacks of 30 and 40 recycles the first stack (20 left) and cuts the second to 20. If
	/// the stacks hold too little, everything is used and it returns without any signal.
	/// </summary>
	public virtual void ConsumeCharges(int amount, string itemName)
	{
		if (!indexedSlots.ContainsKey(itemName))
			return;
		int remaining = amount;
		foreach (Item item in GetItems(itemName))
		{
			// An item with stackSize 0 counts as a single charge and is removed whole.
			if (item.stackSize == 0)
			{
				RemoveItem(item);
				item.Recycle();
				remaining--;
			}
			else if (remaining >= item.stackIndex)
			{
				remaining -= item.stackIndex;
				// Currency stacks are set to zero and kept in place; every other emptied stack is
				// removed and recycled.
				if (item.type == ItemType.Currency)
				{
					item.stackIndex = 0;
				}
				else
				{
					RemoveItem(item);
					item.Recycle();
				}
			}
			else
			{
				// The last stack gives only part of its charges and stays in the inventory.
				item.stackIndex -= remaining;
				remaining = 0;
			}
			if (remaining == 0)
			{
				return;
			}
		}
	}
	
	/// <summary>
	/// Passes whatever GetComponent returns; when there is no Item the null goes to
	/// RemoveItem(Item), which returns true.
	/// </summary>
	public virtual bool RemoveItem(Transform instance)
	{
		Item e = instance.GetComponent<Item>();
		return RemoveItem(e);
	}
	
	/// <summary>
	/// Accepts a mission for this inventory. It applies the gates, resolves tokens in the texts,
	/// spawns the mission's starting items on an all-or-nothing basis, lists and sorts the mission,
	/// sets its state and timer, and raises AcceptedMission. Returns false when a gate fails or a
	/// spawned item cannot be stored.
	/// </summary>
	public virtual bool AddMission(Mission mission)
	{
		// An empty MasterMenu.hash blocks missions marked requiresRegistration; the notice is
		// shown once and the call returns false every time.
		if (mission.requiresRegistration && MasterMenu.hash == string.Empty)
		{
			if (!alreadyNagged)
			{
				SubtitleConsole.Write("To enjoy additional missions, please register Zigfrak!", Color.green);
				StatusConsole.Write("To enjoy additional missions, please register Zigfrak!", Color.green);
				StatusConsole.Annoy();
				alreadyNagged = true;
			}
			return false;
		}
		if (mission.isUnfinished)
		{
			return false;
		}
		if (!mission.IsShipAppropriate(Zigfrak.playerUnit))
		{
			return false;
		}
		// The resolved text is written back to the mission and its item, so later calls see text
		// that has already been resolved.
		mission.flavorText = ReplaceTokens(mission.flavorText);
		mission.completionHint = ReplaceTokens(mission.completionHint);
		Item missionItem = mission.ItemReference();
		missionItem.description = ReplaceTokens(missionItem.description);
		// Missions with waypoints subscribe to ShouldUpdateWaypoints and mark PositionManager for
		// a refresh.
		if (mission.waypointNames != null && mission.waypointNames.Length != 0)
		{
			Zigfrak.Sub(ZigEvent.ShouldUpdateWaypoints, mission.gameObject);
			PositionManager.updateWaypoints = true;
		}
		bool listed = false;
		// A mission already in the list returns true at once, without spawning items again; a
		// scenario is made the current one and selected for inspection.
		if (missions.Contains(mission))
		{
			Debug.LogWarning("Warning: Mission list already includes " + mission, transform);
			if (mission.isScenario)
			{
				Debug.Log("Info: Beginning Scenario \"" + mission.name + "\" (already in mission list) at " + Time.realtimeSinceStartup);
				Mission.scenario = mission;
				InventoryUI.SetInspectMission(mission);
			}
			listed = true;
		}
		if (listed)
		{
			return listed;
		}
		// Spawns a fresh copy of each spawnItems entry, marked non-persistent and non-starter, and
		// adds it here. Any failure rolls back every spawned copy further down.
		if (mission.spawnItems != null && mission.spawnItems.Length != 0)
		{
			List<Item> spawned = new List<Item>();
			bool allSpawned = true;
			Item[] spawnItems = mission.spawnItems;
			for (int j = 0; j < spawnItems.Length; j++)
			{
				// A Mission-type entry that is already in the player's history is skipped unless
				// the parent mission is repeatable.
				if (spawnItems[j].type == ItemType.Mission && !mission.isRepeatable && Zigfrak.playerKC.missionHistory.ContainsKey(spawnItems[j].name))
				{
					continue;
				}
				// Effect entries are applied straight to this inventory and are never stored or
				// added to the spawned list.
				if (spawnItems[j].type == ItemType.Effect)
				{
					spawnItems[j].ApplyEffect(this, spawnItems[j].timeToLive);
				}
				else
				{
					Item item = Item.Spawn(spawnItems[j].name);
					item.persistent = false;
					item.isStarterItem = false;
					spawned.Add(item);
					if (AddItem(item))
					{
						if (!item.inUseByPort)
						{
							AutoEquip(item);
						}
					}
					else
					{
						// The loop goes on after a failure, so every entry is attempted and the
						// rollback below sees all of them.
						allSpawned = false;
						if (drawGUI && Zigfrak.started)
						{
							StatusConsole.Write(missionLootExceedsCapacityPhrase, spawnItems[j]);
						}
					}
				}
			}
			// Items that were stored successfully are removed and recycled too, and the mission is
			// not listed.
			if (!allSpawned)
			{
				foreach (Item i in spawned)
				{
					RemoveItem(i);
					i.Recycle();
				}
				return false;
			}
			spawned.Clear();
			spawned = null;
		}
		if (!missions.Contains(mission))
		{
			missions.Add(mission);
			listed = true;
		}
		// A mission restored as Completed or InProgress keeps its state; any other state becomes
		// Accepted.
		if (mission.missionState != MissionState.Completed && mission.missionState != MissionState.InProgress)
		{
			mission.missionState = MissionState.Accepted;
		}
		// Reuses an existing MissionTimer or adds one. Example: timeLimit 600 at Time.time 100
		// gives expires 700.
		if (mission.timeLimit != 0)
		{
			MissionTimer missionTimer = mission.gameObject.GetComponent<MissionTimer>();
			if (!missionTimer)
			{
				missionTimer = mission.gameObject.AddComponent<MissionTimer>();
			}
			missionTimer.expires = mission.timeLimit + Time.time;
		}
		// Each EventItemSpawner on the mission subscribes its own GameObject to the event it
		// names.
		EventItemSpawner[] spawners = mission.GetComponents<EventItemSpawner>();
		for (int k = 0; k < spawners.Length; k++)
		{
			Zigfrak.Sub(spawners[k].eventName, spawners[k].gameObject);
		}
		bool continuingScenario = false;
		// A scenario that is already the static Mission.scenario counts as continuing, so
		// AcceptedMission is not raised for it again.
		if (mission.isScenario)
		{
			Zigfrak.Sub(ZigEvent.ExitedSystem, mission.gameObject);
			if (Mission.scenario && Mission.scenario == mission)
			{
				Debug.Log("Info: Continuing Scenario \"" + mission.name + "\" at " + Time.realtimeSinceStartup);
				continuingScenario = true;
			}
			else
			{
				Debug.Log("Info: Beginning Scenario \"" + mission.name + "\" at " + Time.realtimeSinceStartup);
				Mission.scenario = mission;
			}
			InventoryUI.SetInspectMission(mission);
		}
		if (mission.isMinigame)
		{
			Mission.minigame = mission;
		}
		// Only newly started missions raise AcceptedMission; a scenario that is continuing does
		// not.
		if (!continuingScenario)
		{
			Zigfrak.Throw(ZigEvent.AcceptedMission, mission.gameObject, null);
		}
		if (mission.missionState == MissionState.Completed)
		{
			InventoryUI.SetInspectMission(mission);
		}
		if (listed)
		{
			missions.Sort(new Comparison<Mission>(Item.Compare));
			drawObjectives = true;
		}
		return listed;
	}
	
	public virtual bool RemoveMission(Mission mission)
	{
		return missions.Remove(mission);
	}
	
	/// <summary>
	/// Static; returns a new string and leaves the input unchanged. PLAYERNAME tokens are replaced
	/// first. COMMAND and AXIS tokens are found by scanning the original text and are replaced in
	/// the working copy. Example: COMMAND="Fire" with Mouse0 as the only binding becomes «Fire»
	/// (Mouse0). Any other token type is replaced with an empty string.
	/// </summary>
	public static string ReplaceTokens(string text)
	{
		string str = text;
		// Reads from text and not from str, so the PLAYERNAME pass always starts from the caller's
		// string.
		str = Regex.Replace(text, "<%\\s*PLAYERNAME\\s*%>", Zigfrak.playerName);
		// The non-greedy groups capture the token type and the quoted value, and the \s* parts
		// allow spaces around them.
		foreach (Match match in Regex.Matches(text, "<%\\s*(.*?)\\s*=\\s*\"(.*?)\"\\s*%>"))
		{
			string tokenType = match.Groups[1].Value;
			string tokenValue = match.Groups[2].Value;
			string replacement = string.Empty;
			List<string> keyNames = new List<string>();
			if (tokenType == "COMMAND")
			{
				replacement = "«" + tokenValue + "»";
				if (InputManager.commandKeys.ContainsKey(tokenValue) && InputManager.commandKeys[tokenValue] != KeyCode.None)
				{
					keyNames.Add(InputManager.commandKeys[tokenValue].ToString());
				}
				if (InputManager.altCommandKeys.ContainsKey(tokenValue) && InputManager.altCommandKeys[tokenValue] != KeyCode.None)
				{
					keyNames.Add(InputManager.altCommandKeys[tokenValue].ToString());
				}
				if (keyNames.Count > 0)
				{
					replacement = replacement + " (" + string.Join(" or ", keyNames.ToArray()) + ")";
				}
			}
			else if (tokenType == "AXIS")
			{
				// Enum.Parse throws ArgumentException when the value is not an Axis name.
				Axis key = (Axis)Enum.Parse(typeof(Axis), tokenValue);
				if (InputManager.keys.ContainsKey(key) && InputManager.keys[key] != KeyCode.None)
				{
					// Each bound key is wrapped in guillemets and the bindings are joined with "
					// or ". With no binding the token is replaced with an empty string.
					keyNames.Add("«" + InputManager.keys[key] + "»");
				}
				if (InputManager.altKeys.ContainsKey(key) && InputManager.altKeys[key] != KeyCode.None)
				{
					keyNames.Add("«" + InputManager.altKeys[key] + "»");
				}
				if (keyNames.Count > 0)
				{
					replacement = string.Join(" or ", keyNames.ToArray());
				}
			}
			keyNames.Clear();
			keyNames = null;
			str = Regex.Replace(str, match.Value, replacement);
		}
		return str;
	}
	
	/// <summary>
	/// Static. While a scenario is active, only that scenario or items whose involvesMission names
	/// it count, and a completed or failed scenario makes every answer false. Otherwise the first
	/// player mission with a matching name decides: it must be in its required area and neither
	/// completed nor failed.
	/// </summary>
	public static bool IsPlayerOnMission(Mission mission)
	{
		if (!Zigfrak.game)
		{
			return false;
		}
		Inventory playerInventory = Zigfrak.playerInventory;
		if (!playerInventory)
		{
			return false;
		}
		bool result = false;
		// The scenario test overrides the player's mission list completely.
		if (Mission.scenario)
		{
			if (Mission.scenario.missionState == MissionState.Completed || Mission.scenario.missionState == MissionState.Failed)
			{
				return result;
			}
			if (Mission.scenario.name == mission.name)
			{
				result = true;
			}
			else
			{
				Item item = mission.GetItem();
				if (item.involvesMission && item.involvesMission.name == Mission.scenario.name)
				{
					result = true;
				}
			}
			return result;
		}
		// The loop stops at the first name match whatever the outcome, so duplicate entries
		// further down are never checked.
		for (int i = 0; i < playerInventory.missions.Count; i++)
		{
			if (!playerInventory.missions[i])
			{
				continue;
			}
			Mission playerMission = playerInventory.missions[i];
			if (mission.name != playerMission.name)
			{
				continue;
			}
			if (!playerMission.InRequiredArea())
			{
				break;
			}
			if (playerMission.missionState == MissionState.Completed || playerMission.missionState == MissionState.Failed)
			{
				break;
			}
			result = true;
			break;
		}
		return result;
	}
	
	/// <summary>
	/// True at 64 or more listed missions with the default capacity.
	/// </summary>
	public virtual bool IsMissionLogFull()
	{
		return missions.Count >= missionSlotsCapacity;
	}
	
	/// <summary>
	/// Returns false when the object has no Item component; otherwise the result of AddItem(Item).
	/// </summary>
	public virtual bool AddItem(GameObject gameObject)
	{
		Item item = gameObject.GetComponent<Item>();
		return item && AddItem(item);
	}
	
	public virtual bool RemoveItem(GameObject gameObject)
	{
		Item item = gameObject.GetComponent<Item>();
		return RemoveItem(item);
	}

	/// <summary>
	/// Public entry point for storing an item. Returns true when the item was stored, merged,
	/// converted or applied. Mission-tied items skip the limit check. On units, effects and
	/// powerups are used up at once. After _AddItem succeeds, the player's inventory also updates
	/// the toolbar, learns templates, copies starter items, advances missions and raises
	/// AddedItemToInventory.
	/// </summary>
	public virtual bool AddItem(Item item)
	{
		// Unity's overloaded == makes a destroyed inventory compare equal to null, so it refuses
		// items as well.
		if (item == null || this == null)
		{
			return false;
		}
		
		// HaveLimitForItem(item) prints the limit message itself when it returns true.
		if (!item.involvesMission && HaveLimitForItem(item))
		{
			return false;
		}
		
		if (!item.gameObject.active)
		{
			item.gameObject.active = true;
		}
		// On an inventory that has a CombatUnit, effects and powerups are applied and recycled and
		// never take a slot.
		if (combatUnit)
		{
			if (item.type == ItemType.Effect)
			{
				item.ApplyEffect(this, item.timeToLive);
				item.Recycle();
				return true;
			}
			if (item.type == ItemType.Powerup)
			{
				item.SendMessage("Apply", this);
				item.Recycle();
				return true;
			}
		}

		if (_AddItem(item))
		{
			// An item already held by a port ends here in a main inventory, without the ownership,
			// toolbar or auto-equip steps.
			if (name != equippedInventoryName && item.inUseByPort)
			{
				return true;
			}
			if (InventoryUI.pendingTemplate && item && transform == Zigfrak.player)
			{
				InventoryUI.pendingTemplate.SetPending();
			}
			// An item whose GameObject is inactive after _AddItem only raises the event (and only
			// for the player) before returning.
			if (!item.gameObject.active)
			{
				if (transform == Zigfrak.player)
				{
					Zigfrak.Throw(ZigEvent.AddedItemToInventory, item.gameObject, gameObject);
				}
				return true;
			}
			// Sets the parent, pose and owner fields before the toolbar and mission steps below
			// read the owner.
			TakeOwnershipOfItem(item);
			if (transform == Zigfrak.player)
			{
				// Only items with a CTime no earlier than Zigfrak.startTime go on the toolbar. The
				// three passes try, in order: an active entry of the same name already present
				// (nothing to do), the slot of replaceToolbarItem, then the first slot that is
				// empty or inactive and not held by a port.
				if (item.addToToolbar && !(item.CTime() < Zigfrak.startTime))
				{
					CommandToolbar currentToolbar = CommandToolbar.current;
					if (currentToolbar)
					{
						bool wasAdded = false;
						int i;
						for (i = 0; i < currentToolbar.items.Length; i++)
						{
							Item toolbarItem = currentToolbar.items[i];
							if (!toolbarItem || !toolbarItem.gameObject.active)
							{
								continue;
							}
							if (toolbarItem.name == item.name)
							{
								wasAdded = true;
								break;
							}
						}
						// Takes the first slot holding the item named by replaceToolbarItem,
						// whether that entry is active or not.
						if (!wasAdded && item.replaceToolbarItem)
						{
							for (i = 0; i < currentToolbar.items.Length; i++)
							{
								Item toolbarItem = currentToolbar.items[i];
								if (toolbarItem && toolbarItem.name == item.replaceToolbarItem.name)
								{
									currentToolbar.AddAtIndex(item, i);
									wasAdded = true;
									break;
								}
							}
						}
						// The fallback uses the first free slot and leaves the item off the
						// toolbar if there is none.
						if (!wasAdded)
						{
							for (i = 0; i < currentToolbar.items.Length; i++)
							{
								Item toolbarItem = currentToolbar.items[i];
								if (!toolbarItem || (!toolbarItem.inUseByPort && !toolbarItem.gameObject.active))
								{
									currentToolbar.AddAtIndex(item, i);
									break;
								}
							}
						}
					}
				}
				// Every template the player picks up goes to ProductionPipeline.StartLearning.
				if (item.type == ItemType.Template)
				{
					ProductionPipeline.StartLearning(item);
				}
				// Copies a newly gained persistent starter item into the starter inventory and
				// saves it, so Reprovision can recreate it. The copy is skipped while
				// reprovisioning or loading, for currency, and when research is short; the `this`
				// check keeps the copy's own AddItem from copying it again.
				if (!reprovisioning && this != Zigfrak.game.playerStarterItems && item.isStarterItem && item.persistent && !SaveGame.isLoading && item.type != ItemType.Currency && (item.requireResearchType == ResearchType.None || GetResearch(item.requireResearchType) >= item.requireResearchPoints))
				{
					Item starterCopy = Item.Spawn(item.name);
					if (starterCopy)
					{
						if (Zigfrak.game.playerStarterItems.AddItem(starterCopy))
						{
							SaveGame.SaveInventory(Zigfrak.game.playerStarterItems, "starterItems", true);
						}
						else
						{
							starterCopy.Recycle();
						}
					}
				}
				EventItemSpawner[] spawners = item.GetComponents<EventItemSpawner>();
				for (int k = 0; k < spawners.Length; k++)
				{
					Zigfrak.Sub(spawners[k].eventName, spawners[k].gameObject);
				}
				// Only the first mission in the list with the matching name is examined, and it
				// moves from Accepted to InProgress.
				if (item.involvesMission)
				{
					foreach (Mission mission in missions)
					{
						if (!mission)
						{
							continue;
						}
						if (mission.name != item.involvesMission.name)
						{
							continue;
						}
						if (mission.missionState == MissionState.Accepted)
						{
							mission.missionState = MissionState.InProgress;
						}
						break;
					}
				}
				Zigfrak.Throw(ZigEvent.AddedItemToInventory, item.gameObject, gameObject);
			}
			// Auto-equips by type in main inventories, only for items not already in a port;
			// armour, shields and cloaks are equipped only into an empty port.
			if (item != null && name != equippedInventoryName && !item.inUseByPort)
			{
				switch (item.type)
				{
				case ItemType.Armor:
				case ItemType.Overshield:
					// On the player's inventory TakeOwnershipOfItem has already set owner to the
					// player, so this branch equips armour only for other units. It also needs an
					// empty armour port and durability above zero.
					if (autoEquip && item.IsCooldownOver() && item.owner != Zigfrak.player && combatUnit != null && combatUnit.armorPort != null && combatUnit.armorPort.item == null && item.durability > 0)
					{
						EquipInPort(item, combatUnit.armorPort.transform);
					}
					break;
				case ItemType.Shield:
					if (item.IsCooldownOver() && autoEquip && combatUnit != null && combatUnit.td.hasShieldPort && combatUnit.td.hasShield == null)
					{
						EquipInPort(item, combatUnit.shieldPort.transform);
					}
					break;
				case ItemType.Cloak:
					if (item.IsCooldownOver() && autoEquip && combatUnit != null && combatUnit.cloakPort.item == null)
					{
						EquipInPort(item, combatUnit.cloakPort.transform);
					}
					break;
				default:
					// Other types go through AutoEquip, but not while a save is loading or for an
					// item whose GameObject is inactive.
					if (item.gameObject.active && !SaveGame.isLoading)
					{
						AutoEquip(item);
					}
					break;
				}
			}
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Does the actual storing, in this order: refusals, player resources, research conversion,
	/// player currency, direct porting of ammo and fuel, charge merging, the item limit, indexing,
	/// player mission items, parenting, messages, sorting and cleanup. Returns true when the item
	/// was stored, merged or converted, and false when it was refused.
	/// </summary>
	private bool _AddItem(Item item)
	{
		if (!item)
		{
			return false;
		}
		else if (item.type == ItemType.Mission && IsMissionLogFull())
		{
			return false;
		}
		else if (!this)
		{
			return false;
		}
		string itemName = item.name;
		// The player never stores resources. The code reads td.dealerTD's CombatUnit: when
		// td.dealer is this transform, the resource becomes metrics and XP for that dealer; when
		// it is another unit, the item is forwarded to that dealer's inventory; in every other
		// case it is refused.
		if (transform == Zigfrak.player && item.type == ItemType.Resource)
		{
			TakeDamage td = combatUnit.td;
			KillCount dealerKC = null;
			Inventory dealerInventory = null;
			if (td && td.dealerTD)
			{
				CombatUnit dealerUnit = td.dealerTD.GetCombatUnit();
				if (dealerUnit)
				{
					dealerKC = dealerUnit.kc;
					dealerInventory = dealerUnit.inventory;
				}
			}
			if (td && dealerKC)
			{
				if (td.dealer == transform)
				{
					if (dealerKC)
					{
						// XP is stackIndex × xpForLevel × 0.00025, truncated. Example: 400 units
						// with xpForLevel 5000 gives 500 XP.
						int xp = (int)(item.stackIndex * dealerKC.xpForLevel * 0.00025f);
						if (Camera.main)
						{
							CombatConsole.Write("+" + item.stackIndex + " " + item.resourceType, transform);
						}
						dealerInventory.AddResource(item.resourceType, item.stackIndex, xp);
						if (xp != 0)
						{
							KillCount.squelchConsole = true;
							dealerKC.AddMetric(Metric.Experience, xp);
						}
						item.Recycle();
						return true;
					}
				}
				else
				{
					if (dealerInventory)
					{
						// Forwarding goes through the dealer's full AddItem, limit checks
						// included.
						return dealerInventory.AddItem(item);
					}
				}
			}
			// Reached when no dealer KillCount is found or td.dealer differs from this transform
			// and the dealer unit has no inventory; the resource is refused.
			return false;
		}
		else
		{
			// The player cannot hold an item whose research requirement is unmet; it is recycled
			// and turned into research points and XP instead.
			if (transform == Zigfrak.player && item.requireResearchType != ResearchType.None)
			{
				ResearchType researchType = item.requireResearchType;
				if (GetResearch(researchType) < item.requireResearchPoints)
				{
					// amount is requireResearchPoints × 0.00375, truncated, and XP is xpForLevel ×
					// amount × 0.0005, also truncated. Example: 2000 points gives 7, and with
					// xpForLevel 5000 the XP is 17.
					int amount = (int)(item.requireResearchPoints * 0.00375f);
					if (Camera.main)
					{
						CombatConsole.Write("+" + amount + " " + researchType, transform);
					}
					StatusConsole.Write("Converted to research points:", item);
					int researchXP = (int)(Zigfrak.playerKC.xpForLevel * amount * 0.0005f);
					Zigfrak.playerInventory.AddResearch(researchType, amount, researchXP);
					if (researchXP > 0)
					{
						KillCount.squelchConsole = true;
						Zigfrak.playerKC.AddMetric(Metric.Experience, researchXP);
					}
					item.Recycle();
					return true;
				}
			}
			// Currency picked up by the player becomes credits and is recycled, so it never takes
			// a slot.
			if (transform == Zigfrak.player && item.type == ItemType.Currency)
			{
				AddCredits(item.stackIndex, item.currencyType);
				item.Recycle();
				return true;
			}
			// Active ammo and fuel in a main inventory first try AutoEquip. If a port accepts the
			// item, it is filed in the equipped child and not stored here; otherwise it falls
			// through to normal storage. Skipped while loading.
			if (item.gameObject.active && !item.inUseByPort && item.IsCooldownOver() && name != equippedInventoryName)
			{
				switch (item.type)
				{
				case ItemType.Ammo:
				case ItemType.Fuel:
					if (SaveGame.isLoading)
					{
						break;
					}
					AutoEquip(item);
					// AutoEquip gives no return value; a set inUseByPort shows that a port
					// accepted the item.
					if (item.inUseByPort)
					{
						equippedInventory.AddItem(item);
						if (Zigfrak.started && !reprovisioning && transform == Zigfrak.player)
						{
							StatusConsole.Write("Equipped " + item.type + ":", item);
						}
						return true;
					}
					break;
				}
			}
			bool mergedCharges = false;
			// Merging needs a unit, no vendor flag, a finished cooldown, a main inventory, an item
			// not in a port, and stackIndex no greater than stackSize.
			if (!isVendor && combatUnit && item.IsCooldownOver() && !item.inUseByPort && item.stackIndex <= item.stackSize && name != equippedInventoryName)
			{
				List<Item> list = GetItems(itemName);
				// Stacks in the equipped child can take charges too, except when the item is
				// Template.currentItem. GetItems returns copies, so appending here leaves the
				// indexes untouched.
				if (equippedInventory && item != Template.currentItem)
				{
					if (list != null)
					{
						List<Item> equippedItems = equippedInventory.GetItems(itemName);
						if (equippedItems != null)
						{
							foreach (Item equippedItem in equippedItems)
							{
								list.Add(equippedItem);
							}
						}
					}
					else
					{
						list = equippedInventory.GetItems(itemName);
					}
				}
				if (list != null)
				{
					foreach (Item stack in list)
					{
						if (!stack)
						{
							continue;
						}
						if (stack.stackSize == stack.stackIndex)
						{
							continue;
						}
						// Free room in this stack. Example: a stack at 80/100 and an incoming 30
						// fills the stack to 100 and leaves 10 to place elsewhere; an incoming 15
						// takes the stack to 95 and is recycled.
						int maxChargesICanTake = stack.stackSize - stack.stackIndex;
						if (maxChargesICanTake >= item.stackIndex)
						{
							if (drawGUI && item.IsCooldownOver())
							{
								if (stack.type == ItemType.Cargo && stack.involvesMission)
								{
									StatusConsole.Write(receivedMissionLootPhrase, stack);
								}
								else if (stack.type == ItemType.Resource)
								{
									StatusConsole.Write(collectedResourcePhrase, stack);
								}
								else
								{
									InventoryUI.WriteAddedCharges(item.stackIndex, stack);
								}
							}
							stack.stackIndex += item.stackIndex;
							item.Recycle();
							return true;
						}
						// A partial fill sets mergedCharges, so the leftover is not lost if the
						// item limit then refuses it.
						if (maxChargesICanTake > 0)
						{
							if (drawGUI && item.IsCooldownOver())
							{
								InventoryUI.WriteAddedCharges(maxChargesICanTake, stack);
							}
							item.stackIndex -= maxChargesICanTake;
							stack.stackIndex = stack.stackSize;
							mergedCharges = true;
						}
						// The loop goes on to the next stack until the incoming stack is empty;
						// whatever is left after the last stack is stored on its own.
						if (item.stackIndex == 0)
						{
							item.Recycle();
							return true;
						}
					}
				}
			}
			// Main inventories count existing copies (player bank, player templates of template
			// items, the equipped child, this inventory) before asking RejectDueToItemLimit.
			if (name != equippedInventoryName)
			{
				int count = 0;
				int bankCount = 0;
				if (transform == Zigfrak.player)
				{
					bankCount = Zigfrak.game.playerBank.GetItemCount(itemName);
					count += bankCount;
				}
				int templateCount = 0;
				if (transform == Zigfrak.player && item.type == ItemType.Template)
				{
					templateCount = Zigfrak.game.playerTemplates.GetItemCount(itemName);
					count += templateCount;
				}
				count += equippedInventory.GetItemCount(itemName);
				count += GetItemCount(itemName);
				// When charges were already merged the call still succeeds: the leftover stack is
				// recycled and true is returned; otherwise the item is refused.
				if (RejectDueToItemLimit(item, count, bankCount, templateCount))
				{
					if (mergedCharges)
					{
						item.Recycle();
					}
					return mergedCharges;
				}
			}
			// The slots check keeps an item from being indexed twice when it is added again.
			if (!slots.Contains(item))
			{
				slots.Add(item);
				if (!indexedSlots.ContainsKey(itemName))
					indexedSlots[itemName] = new List<Item>();
				indexedSlots[itemName].Add(item);
				if (item.involvesMission)
				{
					string involvesMissionName = item.involvesMission.name;
					if (!missionItems.ContainsKey(involvesMissionName))
						missionItems[involvesMissionName] = new List<Item>();
					missionItems[involvesMissionName].Add(item);
				}
			}
			// The player's mission items start their mission at once. History and prerequisites
			// are checked first, and every refusal removes the item again.
			if (item.type == ItemType.Mission && transform == Zigfrak.player)
			{
				Mission m = item.MissionReference();
				KillCount c = Zigfrak.playerKC;
				bool havePrereqs = true;
				// A mission already in the history is refused unless it is repeatable; a
				// repeatable one must also meet repeatablePrereqs when it has any.
				if (c.missionHistory.ContainsKey(m.name))
				{
					if (m.isRepeatable)
					{
						if (m.repeatablePrereqs != null && m.repeatablePrereqs.Length != 0)
							havePrereqs = MissionEndpoint.HavePrereqs(m.repeatablePrereqs);
					}
					else
					{
						StatusConsole.Write("You have already completed", Zigfrak.game.orange, item);
						// The item was already added to the slot lists, so it is taken out again.
						RemoveItem(item);
						return false;
					}
				}
				// Regular prereqs are checked only while havePrereqs is still true.
				if (havePrereqs && m.prereqs != null && m.prereqs.Length != 0)
					havePrereqs = MissionEndpoint.HavePrereqs(m.prereqs);
				if (!havePrereqs)
				{
					StatusConsole.Write("You haven't completed prereqs for", Zigfrak.game.orange, item);
					RemoveItem(item);
					return false;
				}
				// Ownership is taken before AddMission, which may spawn items that look the
				// mission up.
				TakeOwnershipOfItem(item);
				AddMission(m);
				m.IsComplete(this);
				if (m.missionState == MissionState.Completed && m.completionHint != string.Empty)
				{
					m.StartCoroutine(m.WriteCompletionHintDelayed());
				}
			}
			// The equipped child leaves the parent of its items unchanged.
			if (name != equippedInventoryName)
			{
				item.transform.parent = transform;
			}
			// Messages only for GUI inventories after the game has started, and never for hidden
			// or locked items; generic adds stay quiet while reprovisioning, for Mission items and
			// while a cooldown runs.
			if (drawGUI && Zigfrak.started && !item.hidden && !item.locked)
			{
				if (item.type == ItemType.Cargo && item.involvesMission)
				{
					StatusConsole.Write(receivedMissionLootPhrase, item);
				}
				else if (item.type == ItemType.Resource)
				{
					StatusConsole.Write(collectedResourcePhrase, item);
				}
				else if (item.type == ItemType.Powerup)
				{
					StatusConsole.Write(item.quality + " Powerup!", item);
				}
				else if (!reprovisioning && item.type != ItemType.Mission && item.IsCooldownOver())
				{
					StatusConsole.Write("Added " + item.type + ":", item);
				}
			}
			// Sorting runs on every successful store, so slot order always follows Item.Compare.
			Sort();
			cleanupCounter++;
			// The counter reaches 49 on the 49th store and then resets. Pruning covers slots,
			// missions and the index lists under this item's name only, including any missionItems
			// key equal to that name.
			if (cleanupCounter > 48)
			{
				cleanupCounter = 0;
				slots.RemoveAll(new Predicate<Item>(Zigfrak.ObjectIsNull));
				if (indexedSlots.ContainsKey(itemName))
				{
					indexedSlots[itemName].RemoveAll(new Predicate<Item>(Zigfrak.ObjectIsNull));
					if (indexedSlots[itemName].Count == 0)
					{
						indexedSlots[itemName].Clear();
						indexedSlots[itemName] = null;
						indexedSlots.Remove(itemName);
					}
				}
				if (missionItems.ContainsKey(itemName))
				{
					missionItems[itemName].RemoveAll(new Predicate<Item>(Zigfrak.ObjectIsNull));
					if (missionItems[itemName].Count == 0)
					{
						missionItems[itemName].Clear();
						missionItems[itemName] = null;
						missionItems.Remove(itemName);
					}
				}
				missions.RemoveAll(new Predicate<Mission>(Zigfrak.ObjectIsNull));
			}
			return true;
		}
	}
	
	/// <summary>
	/// Returns true when count, the copies already held, has reached the limit; an itemLimit of 0
	/// means no limit. Example: limit 3 with count 3 is rejected, count 2 is accepted. The messages
	/// appear only for GUI inventories and not while reprovisioning.
	/// </summary>
	private bool RejectDueToItemLimit(Item item, int count, int bankCount, int templateCount)
	{
		int itemLimit = item.itemLimit;
		// The starter inventory never keeps more than 2 copies, whatever limit the item itself
		// carries.
		if (this == Zigfrak.game.playerStarterItems && itemLimit > 2)
		{
			itemLimit = 2;
		}
		if (itemLimit != 0 && count >= itemLimit)
		{
			if (drawGUI && Zigfrak.started && Zigfrak.player && !reprovisioning)
			{
				WriteItemLimitPhrase(item);
				if (bankCount == 1)
				{
					StatusConsole.Write("There is 1 [" + item.name + "] in your bank.");
				}
				else if (bankCount != 0)
				{
					StatusConsole.Write("There are " + bankCount + " [" + item.name + "] in your bank.");
				}
				if (templateCount != 0)
				{
					StatusConsole.Write("Template is already known!", Zigfrak.game.orange, item);
				}
				// When a container is refused, the unlocked copy already held becomes useItem
				// instead.
				if (item.type == ItemType.Container)
				{
					Item container = GetItem(item.name);
					if (container && !container.locked)
					{
						useItem = container;
					}
				}
			}
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Re-parents the item under this transform with a zeroed position and the default rotation,
	/// then sets its owner. The equipped child hands ownership to its parent, an inventory named
	/// "Player Bank" hands it to the player, and any other inventory keeps it. Always returns true.
	/// </summary>
	private bool TakeOwnershipOfItem(Item item)
	{
		item.transform.parent = transform;
		item.transform.localPosition = Vector3.zero;
		item.transform.localRotation = defaultItemRotation;
		if (name == equippedInventoryName)
		{
			item.owner = transform.parent;
			item.ownerInventory = parentInventory;
		}
		else if (name == "Player Bank")
		{
			item.owner = Zigfrak.player;
			item.ownerInventory = Zigfrak.playerInventory;
		}
		else
		{
			item.owner = transform;
			item.ownerInventory = this;
		}
		return true;
	}
	
	/// <summary>
	/// Only inventories with a CombatUnit run the slow update loop.
	/// </summary>
	public virtual void OnEnable()
	{
		if (combatUnit)
		{
			StartCoroutine(SlowUpdate());
		}
	}
	
	/// <summary>
	/// Endless loop; each pass waits at least 1.5 s.
	/// </summary>
	private IEnumerator SlowUpdate()
	{
		while (true)
		{
			_SlowUpdate();
			yield return new WaitForSeconds(1.5f);
		}
	}
	
	/// <summary>
	/// Does nothing until Zigfrak.game exists.
	/// </summary>
	private void _SlowUpdate()
	{
		if (!Zigfrak.game)
		{
			return;
		}
		if (drawGUI)
		{
			// True only when docked to a dock whose TargetAcquire exists, whose reputation toward
			// this dock's faction is not Hated, and whose inventory is a vendor.
			dockedWithVendor = (dock != null && 
				dock.dockingState == DockingState.Docked && 
				dock.targetDock != null && 
				dock.targetDock.ta != null && 
				!(dock.targetDock.ta.ReputationForFaction(dock.ta.faction) == Reputation.Hated) && 
				dock.targetDock.inventory.isVendor);
		}
		// Reapplies the current gunner mode with WeaponPortClass.None after a recent equip. The
		// 1.25 s window is shorter than the 1.5 s tick, so it falls into at most one pass.
		if (combatUnit && combatUnit.toggler != null && togglerTimer != 0 && togglerTimer > Time.time)
		{
			GunnerState _gunnerState = combatUnit.toggler.gunnerState;
			if (_gunnerState == GunnerState.Player)
			{
				combatUnit.toggler.SetGunsToPlayer(WeaponPortClass.None);
			}
			else if (_gunnerState == GunnerState.Siege)
			{
				combatUnit.toggler.SetGunsToSiegeAI(WeaponPortClass.None);
			}
			else if (_gunnerState == GunnerState.Single)
			{
				combatUnit.toggler.SetGunsToSingleAI(WeaponPortClass.None);
			}
		}
	}
	
	/// <summary>
	/// Handles only events whose first object carries an Item owned by this transform.
	/// </summary>
	public virtual void OnEvent(RegistrarEvent @event)
	{
		if (!@event.obj1)
		{
			return;
		}
		GameObject eventObject = @event.obj1;
		if (!eventObject)
		{
			return;
		}
		Item component = eventObject.GetComponent<Item>();
		// Items owned by other transforms are ignored, so every inventory subscribed to the same
		// event reacts only to its own items.
		if (!component || component.owner != transform)
		{
			return;
		}
		if (@event.eventName == ZigEvent.EquippedItem)
		{
			// The move into the child happens only when the item really came out of this
			// inventory, so an item listed nowhere here is not added to the child.
			if (RemoveItem(component))
			{
				equippedInventory.AddItem(component);
				if (Zigfrak.started && !reprovisioning && transform == Zigfrak.player)
				{
					StatusConsole.Write("Equipped " + component.type + ":", component);
				}
				// For the player, a newly equipped weapon or engine raises a delayed
				// ItemNeedsConsumable so ammo or fuel can be loaded. Skipped while loading.
				if (!SaveGame.isLoading && ((component.type == ItemType.Weapon || component.type == ItemType.Engine) && transform == Zigfrak.player))
				{
					Zigfrak.ThrowDelayed(ZigEvent.ItemNeedsConsumable, component.gameObject, null);
				}
				togglerTimer = Time.time + 1.25f;
			}
		}
		else if (@event.eventName == ZigEvent.UnequippedItem)
		{
			// Unequipping moves the item from the child back here through AddItem, after clearing
			// its port and stamping its last-use time; AddItem may then merge it or equip it
			// again.
			if (equippedInventory.RemoveItem(component))
			{
				component.SetLastUsedTime();
				component.inUseByPort = null;
				AddItem(component);
			}
		}
		else if (@event.eventName == ZigEvent.ItemNeedsConsumable)
		{
			// Finds the port holding the item and loads ammo or fuel only when nothing is loaded
			// yet.
			if (weaponPorts != null && component.type == ItemType.Weapon)
			{
				for (int i = 0; i < weaponPorts.Length; i++)
				{
					WeaponPort weaponPort = (WeaponPort)weaponPorts[i];
					if (weaponPort.item != component)
					{
						continue;
					}
					Gunner gunner = weaponPort.instance.GetComponent<Gunner>();
					if (gunner.ammoItemInstance)
					{
						break;
					}
					gunner.LoadAmmo(null);
					break;
				}
			}
			else if (enginePorts != null && component.type == ItemType.Engine)
			{
				for (int j = 0; j < enginePorts.Length; j++)
				{
					EnginePort enginePort = (EnginePort)enginePorts[j];
					if (enginePort.item != component)
					{
						continue;
					}
					if (enginePort.fuelInstance)
					{
						break;
					}
					VectorThrust thrust = combatUnit.thrust;
					thrust.FindFuelForPort(enginePort);
					break;
				}
			}
		}
	}
	
	/// <summary>
	/// Takes the item out of slots and out of both indexes, and drops its mission from the log when
	/// it is a Mission item. Returns whether it was in slots; a null item returns true.
	/// Reparenting, the template refresh and the child's unequip messages run only when it was in
	/// slots.
	/// </summary>
	public virtual bool RemoveItem(Item item)
	{
		if (item == null)
		{
			return true;
		}
		string itemName = item.name;
		if (item.type == ItemType.Mission)
		{
			Mission mission = item.MissionReference();
			RemoveMission(mission);
		}
		// The index removals below run even when the item was not in slots.
		bool result = slots.Remove(item);
		if (indexedSlots.ContainsKey(itemName))
		{
			indexedSlots[itemName].Remove(item);
			if (indexedSlots[itemName].Count == 0)
			{
				indexedSlots[itemName].Clear();
				indexedSlots[itemName] = null;
				indexedSlots.Remove(itemName);
			}
		}
		// missionItems is also checked under the item's own name; the next block removes it from
		// the list keyed by its involvesMission name, which is the key _AddItem uses.
		if (missionItems.ContainsKey(itemName))
		{
			missionItems[itemName].Remove(item);
			if (missionItems[itemName].Count == 0)
			{
				missionItems[itemName].Clear();
				missionItems[itemName] = null;
				missionItems.Remove(itemName);
			}
		}
		if (item.involvesMission)
		{
			string involvesMissionName = item.involvesMission.name;
			if (missionItems.ContainsKey(involvesMissionName) && missionItems[involvesMissionName].Contains(item))
			{
				missionItems[involvesMissionName].Remove(item);
			}
		}
		// The parent is cleared only when it is still this transform, so an item already moved
		// elsewhere keeps its new parent.
		if (result)
		{
			if (item.transform.parent == transform)
			{
				item.transform.parent = null;
			}
			if (InventoryUI.pendingTemplate && item.owner == Zigfrak.player)
			{
				InventoryUI.pendingTemplate.SetPending();
			}
			// When the child lets go of an item, its last-use time is stamped; for the player, an
			// empty stack reports Depleted and anything else Unequipped.
			if (name == equippedInventoryName)
			{
				item.SetLastUsedTime();
				if (item.owner == Zigfrak.player)
				{
					if (item.stackSize != 0 && item.stackIndex == 0)
					{
						StatusConsole.Write("Depleted " + item.type + ":", item);
					}
					else
					{
						StatusConsole.Write("Unequipped " + item.type + ":", item);
					}
				}
			}
		}
		return result;
	}
	
	/// <summary>
	/// Static purchase. The checks run in order: the target's limit, research, resource costs, then
	/// credits. The item is then taken from the vendor (limited supply) or spawned fresh from
	/// originalName with its mutators copied. If the target refuses it, the credits are refunded
	/// and the item goes back to the vendor or is recycled.
	/// </summary>
	public static bool BuyItem(Item item, Inventory sourceInventory, Inventory targetInventory)
	{
		// HaveLimitForItem prints its own message when the limit has been reached.
		if (targetInventory.HaveLimitForItem(item))
		{
			return false;
		}
		Metric metric = default(Metric);
		int cost = item.BuyCost();
		KillCount killCount = targetInventory.combatUnit.kc;
		// The research requirement is checked against the target unit's KillCount metric for that
		// research type.
		if (item.requireResearchType != ResearchType.None)
		{
			if (!killCount)
			{
				StatusConsole.Write("What the I didn't even");
				return false;
			}
			ResearchType researchType = item.requireResearchType;
			metric = MetricForResearchType(researchType);
			if (killCount.GetMetric(metric) < item.requireResearchPoints)
			{
				StatusConsole.Write("You must conduct additional " + researchType + " research.");
				return false;
			}
		}
		// Each required resource is checked and, when there is enough, set to available minus
		// required before the next one is read.
		if (item.requireResourceTypes.Length != 0)
		{
			if (!killCount)
			{
				StatusConsole.Write("What the I didn't even");
				return false;
			}
			for (int j = 0; j < item.requireResourceTypes.Length; j++)
			{
				ResourceType resourceType = item.requireResourceTypes[j];
				switch (resourceType)
				{
				case ResourceType.Mineral:
					metric = Metric.MineralResource;
					break;
				case ResourceType.Energy:
					metric = Metric.EnergyResource;
					break;
				case ResourceType.Exotic:
					metric = Metric.ExoticResource;
					break;
				case ResourceType.Nuclear:
					metric = Metric.NuclearResource;
					break;
				}
				int available = killCount.GetMetric(metric);
				int required = (int)item.ResourceCost(resourceType);
				if (available < required)
				{
					StatusConsole.Write("You must gather additional " + resourceType + " resources.");
					return false;
				}
				killCount.SetMetric(metric, available - required);
			}
		}
		// A cost of 0 skips the credit step; DeductCredits refuses any inventory that is not the
		// player's.
		if (cost != 0 && !targetInventory.DeductCredits(cost, item.currencyType))
		{
			StatusConsole.Write("You can't afford", item);
			return false;
		}
		Item boughtItem = null;
		// A limited-supply purchase moves the vendor's own instance, so the stock gets smaller.
		if (item.limitedVendorSupply)
		{
			boughtItem = item;
			sourceInventory.RemoveItem(boughtItem);
		}
		else
		{
			boughtItem = Item.Spawn(item.originalName);
			if (item.mutator || item.qualityMutator)
			{
				boughtItem.mutator = item.mutator;
				boughtItem.qualityMutator = item.qualityMutator;
				boughtItem.ApplyMutations();
			}
		}
		// On refusal only the credits are refunded.
		if (!targetInventory.AddItem(boughtItem))
		{
			targetInventory.RefundCredits(cost, item.currencyType);
			if (item.limitedVendorSupply)
			{
				sourceInventory.AddItem(boughtItem);
			}
			else
			{
				boughtItem.Recycle();
			}
			return false;
		}
		return true;
	}
	
	/// <summary>
	/// Charges SellPrice and moves the item from source to target; if the target refuses it, the
	/// price is refunded and the item stays with the source.
	/// </summary>
	public static bool BuybackItem(Item item, Inventory sourceInventory, Inventory targetInventory)
	{
		int price = item.SellPrice();
		if (!targetInventory.DeductCredits(price, item.currencyType))
		{
			StatusConsole.Write("You can't afford to buy back", item);
			return false;
		}
		// The item leaves the source only after the target has accepted it.
		if (targetInventory.AddItem(item))
		{
			sourceInventory.RemoveItem(item);
		}
		else
		{
			targetInventory.RefundCredits(price, item.currencyType);
		}
		return true;
	}
	
	/// <summary>
	/// Adds a fresh copy of each starter template whose research requirement the player meets;
	/// refused copies are recycled. The static flag is set for the whole pass, which silences
	/// messages and stops starter copies being made again.
	/// </summary>
	public virtual void Reprovision()
	{
		reprovisioning = true;
		foreach (Item i in Zigfrak.game.playerStarterItems.slots)
		{
			if (!i)
			{
				continue;
			}
			if (!i.isStarterItem)
			{
				continue;
			}
			if (i.requireResearchType != ResearchType.None && GetResearch(i.requireResearchType) < i.requireResearchPoints)
			{
				continue;
			}
			Item item = Item.Spawn(i.name);
			if (!AddItem(item))
			{
				item.Recycle();
			}
		}
		reprovisioning = false;
	}
	
	/// <summary>
	/// Repairs damaged items here and charges the payer per item. Items without a currency or with
	/// zero base cost are repaired for free, and an item the payer cannot afford is skipped and
	/// left damaged.
	/// </summary>
	public virtual void RepairItems(Inventory payer)
	{
		foreach (Item i in slots)
		{
			if (!i)
			{
				continue;
			}
			// Durability() is read as a percentage: 40 gives a damage fraction of 0.6.
			float damage = 1f - i.Durability() / 100f;
			if (!(damage > 0))
			{
				continue;
			}
			if (i.currencyType == CurrencyType.None || i.baseCost == 0)
			{
				StatusConsole.Write("Repaired at no cost:", i);
			}
			else
			{
				// Example: damage 0.6 and SellPrice 500 give 0.6 × 500 × 0.333 + 1 = 100.9,
				// truncated to 100.
				int cost = (int)(damage * i.SellPrice() * 0.333f + 1);
				if (!payer.DeductCredits(cost, i.currencyType))
				{
					StatusConsole.Write("Need " + string.Format(InventoryUI.numberFormat, cost) + " " + i.currencyType + " Cr to repair", i);
					continue;
				}
				StatusConsole.Write("Repaired for " + string.Format(InventoryUI.numberFormat, cost) + " " + i.currencyType + " Cr:", i);
			}
			i.durability = i.maxDurability;
		}
	}
	
	/// <summary>
	/// Refills fuel stacks that are below capacity and have a tech type; free when there is no
	/// currency or no base cost, skipped when the payer cannot afford it.
	/// </summary>
	public virtual void Refuel(Inventory payer)
	{
		foreach (Item i in slots)
		{
			if (!i || i.type != ItemType.Fuel || i.stackIndex == i.stackSize || i.techType == TechType.None)
			{
				continue;
			}
			if (i.currencyType == CurrencyType.None || i.baseCost == 0)
			{
				StatusConsole.Write("Refueled at no cost:", i);
			}
			else
			{
				// Example: 25 of 100 charges gives missing 0.75; with BuyCost 200 the cost is
				// (int)(150 + 1) = 151.
				float missing = i.stackIndex / (i.stackSize * 1f);
				missing = 1f - missing;
				int cost = (int)(missing * i.BuyCost() + 1);
				if (!payer.DeductCredits(cost, i.currencyType))
				{
					StatusConsole.Write("Need " + string.Format(InventoryUI.numberFormat, cost) + " " + i.currencyType + " Cr to refuel", i);
					continue;
				}
				StatusConsole.Write("Refueled for " + string.Format(InventoryUI.numberFormat, cost) + " " + i.currencyType + " Cr:", i);
			}
			i.stackIndex = i.stackSize;
		}
	}
	
	/// <summary>
	/// Static. Moves every lootable, visible item from source to target; an item the target refuses
	/// is paid out as credits and recycled.
	/// </summary>
	public static void LootAll(Inventory source, Inventory target)
	{
		if (target.drawGUI)
		{
			StatusConsole.Write("Looting everything from " + source.name + "...");
		}
		// Slots() returns a copy, so items can be removed from the source during the loop.
		foreach (Item i in source.Slots())
		{
			if (!i)
			{
				continue;
			}
			if (!i.isLootable || i.hidden)
			{
				continue;
			}
			// The last-use stamp is cleared before the item is offered to the target.
			if (source.RemoveItem(i))
			{
				i.ClearLastUsedTime();
				if (!target.AddItem(i))
				{
					target.RewardCreditsInstead(i);
					i.Recycle();
				}
			}
		}
	}
	
	/// <summary>
	/// Static. Pays the seller SellPrice, removes the item and adds it to PatternBuffer.current; an
	/// item with a SellPrice of 0 is refused.
	/// </summary>
	public static bool SellItem(Item item, Inventory sourceInventory, Inventory targetInventory)
	{
		if (item.SellPrice() == 0)
		{
			StatusConsole.Write("The vendor does not want that item.");
			return false;
		}
		sourceInventory.AddCredits(item.SellPrice(), item.currencyType);
		sourceInventory.RemoveItem(item);
		PatternBuffer.current.AddItem(item);
		return true;
	}
	
	/// <summary>
	/// Static transfer with no payment. Starter items never leave. The bank refuses items with zero
	/// cost, Trash quality or a mission tie. Items with requireLootTargets are accepted only by a
	/// unit whose name is listed, and that unit can then be mutated, renamed and moved to another
	/// faction. On every refusal the item goes back to the source.
	/// </summary>
	public static bool GiveItem(Item item, Inventory sourceInventory, Inventory targetInventory)
	{
		if (item.isStarterItem)
		{
			if (sourceInventory == Zigfrak.playerInventory)
			{
				StatusConsole.Write("You can't give that item away!");
			}
			return false;
		}
		// These items are refused only when the target is the player bank; other targets accept
		// them.
		if (item.baseCost == 0 || item.quality == ItemQuality.Trash || item.involvesMission)
		{
			if (targetInventory == Zigfrak.game.playerBank)
			{
				if (sourceInventory == Zigfrak.playerInventory)
				{
					StatusConsole.Write("The bank doesn't want", item);
				}
				return false;
			}
		}
		// The item leaves the source first, and each refusal path below adds it back.
		sourceInventory.RemoveItem(item);
		// Only the target's unit name is compared with the list; a target without a CombatUnit
		// never wants the item.
		if (item.requireLootTargets != null && item.requireLootTargets.Length != 0)
		{
			bool wanted = false;
			CombatUnit combatUnit = targetInventory.combatUnit;
			if (combatUnit)
			{
				string[] requireLootTargets = item.requireLootTargets;
				for (int i = 0; i < requireLootTargets.Length; i++)
				{
					if (requireLootTargets[i] == combatUnit.name)
					{
						wanted = true;
						break;
					}
				}
			}
			if (!wanted)
			{
				if (sourceInventory == Zigfrak.playerInventory)
				{
					StatusConsole.Write(targetInventory.name + " doesn't want", item);
				}
				sourceInventory.AddItem(item);
				return false;
			}
			// The change-owner effects are applied before AddItem is called.
			if (item.changeOwnerMutator)
			{
				combatUnit.Mutate(item.changeOwnerMutator);
			}
			if (item.changeOwnerName != string.Empty)
			{
				targetInventory.name = item.changeOwnerName;
			}
			if (item.changeOwnerFaction != Faction.None)
			{
				combatUnit.SetFaction((int)item.changeOwnerFaction);
			}
		}
		if (targetInventory.AddItem(item))
		{
			Zigfrak.Throw(ZigEvent.GaveAwayItem, item.gameObject, targetInventory.gameObject);
			if (sourceInventory == Zigfrak.playerInventory)
			{
				StatusConsole.Write("Gave to " + targetInventory.name + ":", item);
			}
			return true;
		}
		if (sourceInventory == Zigfrak.playerInventory)
		{
			StatusConsole.Write(targetInventory.name + " can't take", item);
		}
		sourceInventory.AddItem(item);
		return false;
	}
	
	/// <summary>
	/// Pays SellPrice only for items that have a base cost and a currency type.
	/// </summary>
	public virtual void RewardCreditsInstead(Item item)
	{
		if (item.baseCost != 0 && item.currencyType != CurrencyType.None)
		{
			AddCredits(item.SellPrice(), item.currencyType);
		}
	}
	
	/// <summary>
	/// Only the player's inventory takes credits, through its KillCount; for any other inventory
	/// the call does nothing.
	/// </summary>
	public virtual void AddCredits(int amount, CurrencyType currencyType)
	{
		if (this != Zigfrak.playerInventory)
		{
			return;
		}
		Zigfrak.playerKC.AddCurrency(currencyType, amount);
		if (!drawGUI || reprovisioning)
		{
			return;
		}
		string text = Item.LabelForCurrencyType(currencyType);
		// A single unit drops the label's last character, except for DarkMatter; larger amounts go
		// through the buffered writer with {0:N0} formatting.
		if (amount == 1 && currencyType != CurrencyType.DarkMatter)
		{
			text = text.Substring(0, text.Length - 1);
			StatusConsole.Write("Received 1 " + text, Item.CurrencyColor(currencyType));
		}
		else
		{
			StatusConsole.WriteBuffered("Received {0:N0} " + text, amount, null, Item.CurrencyColor(currencyType));
		}
	}
	
	/// <summary>
	/// Same as AddCredits, with "Refunded" wording.
	/// </summary>
	public virtual void RefundCredits(int amount, CurrencyType currencyType)
	{
		if (this != Zigfrak.playerInventory)
		{
			return;
		}
		Zigfrak.playerKC.AddCurrency(currencyType, amount);
		if (!drawGUI || reprovisioning)
		{
			return;
		}
		string text = Item.LabelForCurrencyType(currencyType);
		if (amount == 1 && currencyType != CurrencyType.DarkMatter)
		{
			text = text.Substring(0, text.Length - 1);
			StatusConsole.Write("Refunded 1 " + text, Item.CurrencyColor(currencyType));
		}
		else
		{
			StatusConsole.WriteBuffered("Refunded {0:N0} " + text, amount, null, Item.CurrencyColor(currencyType));
		}
	}
	
	/// <summary>
	/// Returns false when the player's KillCount cannot cover the amount; a non-player inventory
	/// logs an error and returns false.
	/// </summary>
	public virtual bool DeductCredits(int amount, CurrencyType currencyType)
	{
		if (this != Zigfrak.playerInventory)
		{
			Debug.LogError("BUG: Tried to deduct " + amount + " " + currencyType + " credits from a non-player inventory.");
			return false;
		}
		if (Zigfrak.playerKC.DeductCurrency(currencyType, amount))
		{
			if (!drawGUI) return true;
			string text = Item.LabelForCurrencyType(currencyType);
			if (amount == 1 && currencyType != CurrencyType.DarkMatter)
			{
				text = text.Substring(0, text.Length - 1);
				StatusConsole.Write("Spent 1 " + text, Zigfrak.game.orange);
			}
			else
			{
				StatusConsole.WriteBuffered("Spent {0:N0} " + text, amount, null, Zigfrak.game.orange);
			}
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Unequips the item in every weapon, engine, jump, armour, shield and cloak port; the equipped
	/// child returns at once.
	/// </summary>
	public virtual void UnequipAllItems()
	{
		if (name == equippedInventoryName)
		{
			return;
		}
		if (weaponPorts != null)
		{
			for (int i = 0; i < weaponPorts.Length; i++)
			{
				WeaponPort weaponPort = (WeaponPort)weaponPorts[i];
				if (weaponPort.item)
				{
					Unequip(weaponPort.item);
				}
			}
		}
		if (enginePorts != null)
		{
			for (int j = 0; j < enginePorts.Length; j++)
			{
				EnginePort enginePort = (EnginePort)enginePorts[j];
				if (enginePort.item)
				{
					Unequip(enginePort.item);
				}
			}
		}
		if (jumpPort && jumpPort.item)
		{
			Unequip(jumpPort.item);
		}
		if (combatUnit && combatUnit.armorPort && combatUnit.armorPort.item)
		{
			Unequip(combatUnit.armorPort.item);
		}
		if (combatUnit && combatUnit.shieldPort && combatUnit.shieldPort.item)
		{
			Unequip(combatUnit.shieldPort.item);
		}
		if (combatUnit && combatUnit.cloakPort && combatUnit.cloakPort.item)
		{
			Unequip(combatUnit.cloakPort.item);
		}
	}
	
	/// <summary>
	/// Unequip reads useItem's fields right away, so useItem must be set before calling this.
	/// </summary>
	public virtual void UnequipUseItem()
	{
		Unequip(useItem);
		useItem = null;
	}
	
	/// <summary>
	/// Picks a port for the item by type and equips it there, or leaves it where it is. It is used
	/// both when items arrive and when a mission starts.
	/// </summary>
	public virtual void AutoEquip(Item item)
	{
		// forceAutoEquip items get through even when this inventory has autoEquip turned off.
		if (!autoEquip && !item.forceAutoEquip)
		{
			return;
		}
		if (!item)
		{
			return;
		}
		if (!item.IsCooldownOver())
		{
			return;
		}
		if (!ItemMeetsLevelReq(item))
		{
			return;
		}
		// In the player's inventory, items whose quality value is 1 or lower are not
		// auto-equipped, except hyperdrives.
		if (this == Zigfrak.playerInventory && (int)item.quality <= 1 && item.type != ItemType.Hyperdrive)
		{
			return;
		}
		if (item.type == ItemType.Hyperdrive && this != Zigfrak.playerInventory)
		{
			return;
		}
		if (item == Template.currentItem)
		{
			return;
		}
		// Skips the item held in Template.currentItem or Gunner.regeneratingItem.
		if (item == global::Gunner.regeneratingItem)
		{
			return;
		}
		switch (item.type)
		{
		// A weapon is equipped only if this inventory holds ammo matching the first weapon port's
		// tech type.
		case ItemType.Weapon:
		{
			if (weaponPorts == null || weaponPorts.Length == 0)
			{
				return;
			}
			TechType techType = ((WeaponPort)weaponPorts[0]).techType;
			// Collects the ammo types held; the weapon's ammoType must be among them.
			Dictionary<AmmoType, bool> ammoTypes = new Dictionary<AmmoType, bool>();
			foreach (Item slotItem in slots)
			{
				if (!slotItem)
				{
					continue;
				}
				if (slotItem.type != ItemType.Ammo)
				{
					continue;
				}
				if (slotItem.techType != techType)
				{
					continue;
				}
				ammoTypes[slotItem.ammoType] = true;
			}
			if (ammoTypes.Count == 0)
			{
				return;
			}
			WeaponPort targetPort = null;
			// Forced or on-mission weapons take the first compatible port that does not already
			// hold one of the same name; other weapons remember the last empty compatible port.
			for (int i = 0; i < weaponPorts.Length; i++)
			{
				WeaponPort weaponPort = (WeaponPort)weaponPorts[i];
				if (item == weaponPort.item)
				{
					return;
				}
				techType = weaponPort.techType;
				if (ammoTypes.ContainsKey(item.ammoType) && (item.requirePortClass == WeaponPortClass.None || weaponPort.portClass == item.requirePortClass) && Item.IsTechCompat(techType, item.techType))
				{
					if (item.forceAutoEquip || (item.involvesMission && IsPlayerOnMission(item.involvesMission)))
					{
						if (weaponPort.item && weaponPort.item.name == item.name)
						{
							continue;
						}
						EquipInPort(item, weaponPort.transform);
						return;
					}
					// A later empty port overwrites an earlier one, so the last match wins.
					if (weaponPort.item == null)
					{
						targetPort = weaponPort;
					}
				}
			}
			// With no empty port, the last compatible port holding a lower-quality weapon is
			// replaced.
			if (targetPort == null)
			{
				for (int i = 0; i < weaponPorts.Length; i++)
				{
					WeaponPort weaponPort = (WeaponPort)weaponPorts[i];
					if (ammoTypes.ContainsKey(item.ammoType) && weaponPort.item != null && weaponPort.item.quality < item.quality && (item.requirePortClass == WeaponPortClass.None || weaponPort.portClass == item.requirePortClass) && Item.IsTechCompat(weaponPort.techType, item.techType))
					{
						targetPort = weaponPort;
					}
				}
			}
			ammoTypes.Clear();
			ammoTypes = null;
			if (targetPort != null)
			{
				EquipInPort(item, targetPort.transform);
			}
			break;
		}
		// Ammo goes to a port whose weapon uses the same ammo type. The last port without loaded
		// ammo is preferred, then the last one whose loaded ammo is of lower quality and not
		// forced.
		case ItemType.Ammo:
		{
			if (weaponPorts == null || weaponPorts.Length == 0)
			{
				return;
			}
			WeaponPort targetPort = null;
			for (int i = 0; i < weaponPorts.Length; i++)
			{
				WeaponPort weaponPort = (WeaponPort)weaponPorts[i];
				if (weaponPort.instance == null || weaponPort.item == null)
				{
					continue;
				}
				Gunner gunner = weaponPort.instance.GetComponent<Gunner>();
				if (gunner != null && weaponPort.item.ammoType == item.ammoType && (item.requirePortClass == WeaponPortClass.None || weaponPort.portClass == item.requirePortClass) && Item.IsTechCompat(weaponPort.techType, item.techType))
				{
					// Forced or on-mission ammo replaces anything except ammo of the same name or
					// other forced ammo.
					if (item.forceAutoEquip || (item.involvesMission && IsPlayerOnMission(item.involvesMission)))
					{
						if (gunner.ammoItemInstance && (gunner.ammoItemInstance.name == item.name || gunner.ammoItemInstance.forceAutoEquip))
						{
							continue;
						}
						EquipInPort(item, weaponPort.transform);
						return;
					}
					if (gunner.ammoItemInstance == null)
					{
						targetPort = weaponPort;
					}
				}
			}
			// Forced ammo already loaded is never replaced by the quality upgrade below.
			if (targetPort == null)
			{
				for (int i = 0; i < weaponPorts.Length; i++)
				{
					WeaponPort weaponPort = (WeaponPort)weaponPorts[i];
					if (weaponPort.instance == null || weaponPort.item == null)
					{
						continue;
					}
					Gunner gunner = weaponPort.instance.GetComponent<Gunner>();
					if (gunner != null && weaponPort.item.ammoType == item.ammoType && gunner.ammoItemInstance != null && gunner.ammoItemInstance.quality < item.quality && !gunner.ammoItemInstance.forceAutoEquip && (item.requirePortClass == WeaponPortClass.None || weaponPort.portClass == item.requirePortClass) && Item.IsTechCompat(weaponPort.techType, item.techType))
					{
						targetPort = weaponPort;
					}
				}
			}
			if (targetPort != null)
			{
				EquipInPort(item, targetPort.transform);
			}
			break;
		}
		// An owned engine must suit its owner's size, and a compatible fuel must be present here
		// or in the equipped child.
		case ItemType.Engine:
		{
			if (enginePorts == null || enginePorts.Length == 0)
			{
				return;
			}
			// A size check happens only when the engine has an owner.
			if (item.owner && !ItemIsCorrectSize(item))
			{
				return;
			}
			// Fuel types from both inventories count, so an engine can go in when its fuel is
			// already equipped.
			Dictionary<FuelType, bool> fuelTypes = new Dictionary<FuelType, bool>();
			foreach (Item slotItem in slots)
			{
				if (!slotItem)
				{
					continue;
				}
				if (slotItem.type != ItemType.Fuel)
				{
					continue;
				}
				if (!Item.IsTechCompat(slotItem.techType, item.techType))
				{
					continue;
				}
				fuelTypes[slotItem.fuelType] = true;
			}
			foreach (Item equippedItem in equippedInventory.slots)
			{
				if (!equippedItem)
				{
					continue;
				}
				if (equippedItem.type != ItemType.Fuel)
				{
					continue;
				}
				if (!Item.IsTechCompat(equippedItem.techType, item.techType))
				{
					continue;
				}
				fuelTypes[equippedItem.fuelType] = true;
			}
			if (fuelTypes.Count == 0)
			{
				return;
			}
			// The last empty compatible port is chosen first, then the last one holding a
			// lower-quality engine.
			EnginePort targetPort = null;
			for (int i = 0; i < enginePorts.Length; i++)
			{
				EnginePort enginePort = (EnginePort)enginePorts[i];
				if (enginePort != null && enginePort.item == null && Item.IsTechCompat(enginePort.techType, item.techType) && fuelTypes.ContainsKey(item.fuelType))
				{
					targetPort = enginePort;
				}
			}
			// The quality comparison reads the enum order of ItemQuality.
			if (targetPort == null)
			{
				for (int i = 0; i < enginePorts.Length; i++)
				{
					EnginePort enginePort = (EnginePort)enginePorts[i];
					if (enginePort != null && enginePort.item != null && enginePort.item.quality < item.quality && Item.IsTechCompat(enginePort.techType, item.techType) && fuelTypes.ContainsKey(item.fuelType))
					{
						targetPort = enginePort;
					}
				}
			}
			fuelTypes.Clear();
			fuelTypes = null;
			if (targetPort != null)
			{
				EquipInPort(item, targetPort.transform);
			}
			break;
		}
		// Fuel goes to the last port whose engine has no fuel and uses this fuel type, or else to
		// the last one whose loaded fuel is of lower quality.
		case ItemType.Fuel:
		{
			if (enginePorts == null || enginePorts.Length == 0)
			{
				return;
			}
			EnginePort targetPort = null;
			for (int i = 0; i < enginePorts.Length; i++)
			{
				EnginePort enginePort = (EnginePort)enginePorts[i];
				if (enginePort.item != null && enginePort.fuelInstance == null && enginePort.item.fuelType == item.fuelType && Item.IsTechCompat(enginePort.techType, item.techType))
				{
					targetPort = enginePort;
				}
			}
			if (targetPort == null)
			{
				for (int i = 0; i < enginePorts.Length; i++)
				{
					EnginePort enginePort = (EnginePort)enginePorts[i];
					if (enginePort.item != null && enginePort.fuelInstance != null && enginePort.fuelInstance.quality < item.quality && enginePort.item.fuelType == item.fuelType && Item.IsTechCompat(enginePort.techType, item.techType))
					{
						targetPort = enginePort;
					}
				}
			}
			if (targetPort != null)
			{
				EquipInPort(item, targetPort.transform);
			}
			break;
		}
		// Replaces the jump drive only when the port is empty or holds a lower-quality one.
		case ItemType.Hyperdrive:
			if (jumpPort != null && Item.IsTechCompat(jumpPort.techType, item.techType) && (jumpPort.item == null || jumpPort.item.quality < item.quality))
			{
				EquipInPort(item, jumpPort.transform);
			}
			break;
		}
	}
	
	/// <summary>
	/// Static. Passes when there is no player KillCount or when requireLevel is 1 or lower.
	/// Example: requireLevel 5 against level 4 fails.
	/// </summary>
	public static bool ItemMeetsPlayerLevelReq(Item item)
	{
		if (!Zigfrak.playerKC)
		{
			return true;
		}
		bool meetsLevel = false;
		if (item.requireLevel <= 1)
		{
			meetsLevel = true;
		}
		else if (item.requireLevel <= Zigfrak.playerKC.GetMetric(Metric.Level))
		{
			meetsLevel = true;
		}
		return meetsLevel;
	}
	
	/// <summary>
	/// Same rule as ItemMeetsPlayerLevelReq, but read from this inventory's kc.
	/// </summary>
	public virtual bool ItemMeetsLevelReq(Item item)
	{
		if (!kc)
		{
			return true;
		}
		bool meetsLevel = false;
		if (item.requireLevel <= 1)
		{
			meetsLevel = true;
		}
		else if (item.requireLevel <= kc.GetMetric(Metric.Level))
		{
			meetsLevel = true;
		}
		return meetsLevel;
	}
	
	/// <summary>
	/// Large items need a unit that is not Small, and other items need a Small unit; an item with
	/// no owner fails.
	/// </summary>
	public static bool ItemIsCorrectSize(Item item)
	{
		if (item == null || item.owner == null)
		{
			return false;
		}
		CombatUnit unit = item.owner.GetComponent<CombatUnit>();
		// Reads the owner's CombatUnit type directly.
		if ((item.isLarge && unit.type == UnitType.Small) || (!item.isLarge && unit.type != UnitType.Small))
		{
			return false;
		}
		return true;
	}
	
	/// <summary>
	/// Equips the item into the port whose transform matches, after checking area, level and engine
	/// size. A port with an incompatible tech type triggers a warning and nothing is equipped.
	/// </summary>
	public virtual void EquipInPort(Item item, Transform port)
	{
		if (item == null)
		{
			return;
		}
		if (!item.InRequiredArea())
		{
			if (drawGUI)
			{
				StatusConsole.Write("Wrong area for item:", Zigfrak.game.red, item);
				StatusConsole.Write("Requires area(s): " + string.Join(", ", item.requireAreas), Zigfrak.game.red);
			}
			return;
		}
		// An item already in a port is unequipped first, so it never sits in two ports.
		if (item.inUseByPort != null)
		{
			Unequip(item);
		}
		if (!ItemMeetsLevelReq(item))
		{
			if (drawGUI)
			{
				item.IssueLevelWarning();
			}
			return;
		}
		// Only engines are size-checked here, and only when they have an owner.
		if (item.owner && item.type == ItemType.Engine && !ItemIsCorrectSize(item))
		{
			if (drawGUI)
			{
				if (item.isLarge)
				{
					StatusConsole.Write(item.name + " requires large ship");
				}
				else
				{
					StatusConsole.Write(item.name + " requires small ship");
				}
			}
			return;
		}
		// Weapons, ammo, engines and fuel pick their port by comparing transforms; armour and
		// overshields share armorPort.
		switch (item.type)
		{
		case ItemType.Weapon:
		{
			for (int i = 0; i < weaponPorts.Length; i++)
			{
				WeaponPort weaponPort = (WeaponPort)weaponPorts[i];
				if (weaponPort.transform != port.transform)
				{
					continue;
				}
				if (!Item.IsTechCompat(item.techType, weaponPort.techType))
				{
					if (drawGUI)
					{
						Item.IssueTechTypeWarning(item.techType, weaponPort.techType);
					}
					return;
				}
				if (item.requirePortClass != WeaponPortClass.None && item.requirePortClass != weaponPort.portClass)
				{
					if (drawGUI)
					{
						Item.IssuePortMismatchWarning(item.requirePortClass, weaponPort.portClass);
					}
					continue;
				}
				weaponPort.Equip(item, this);
				break;
			}
			break;
		}
		case ItemType.Ammo:
		{
			for (int i = 0; i < weaponPorts.Length; i++)
			{
				WeaponPort weaponPort = (WeaponPort)weaponPorts[i];
				if (weaponPort.transform != port.transform)
				{
					continue;
				}
				if (!Item.IsTechCompat(item.techType, weaponPort.techType))
				{
					if (drawGUI)
					{
						Item.IssueTechTypeWarning(item.techType, weaponPort.techType);
					}
					break;
				}
				EquipAmmo.EquipInPortFromInventory(item, weaponPort, this);
				break;
			}
			break;
		}
		case ItemType.Engine:
		{
			for (int i = 0; i < enginePorts.Length; i++)
			{
				EnginePort enginePort = (EnginePort)enginePorts[i];
				if (enginePort.transform != port.transform)
				{
					continue;
				}
				if (!Item.IsTechCompat(item.techType, enginePort.techType))
				{
					if (drawGUI)
					{
						Item.IssueTechTypeWarning(item.techType, enginePort.techType);
					}
					break;
				}
				EquipEngine.EquipInPortFromInventory(item, enginePort, this);
				break;
			}
			break;
		}
		case ItemType.Fuel:
		{
			for (int i = 0; i < enginePorts.Length; i++)
			{
				EnginePort enginePort = (EnginePort)enginePorts[i];
				if (enginePort.transform != port.transform)
				{
					continue;
				}
				if (!Item.IsTechCompat(item.techType, enginePort.techType))
				{
					if (drawGUI)
					{
						Item.IssueTechTypeWarning(item.techType, enginePort.techType);
					}
					break;
				}
				EquipFuel.EquipInPortFromInventory(item, enginePort, this);
				break;
			}
			break;
		}
		case ItemType.Hyperdrive:
			if (jumpPort.transform != port.transform)
			{
				break;
			}
			if (!Item.IsTechCompat(item.techType, jumpPort.techType))
			{
				if (drawGUI)
				{
					Item.IssueTechTypeWarning(item.techType, jumpPort.techType);
				}
			}
			else
			{
				EquipJumpDrive.EquipInPortFromInventory(item, jumpPort, this);
			}
			break;
		case ItemType.Armor:
			if (!combatUnit.armorPort)
			{
				break;
			}
			combatUnit.armorPort.Equip(item, this);
			break;
		case ItemType.Overshield:
			if (!combatUnit.armorPort)
			{
				break;
			}
			combatUnit.armorPort.Equip(item, this);
			break;
		case ItemType.Shield:
			if (!combatUnit.shieldPort)
			{
				break;
			}
			combatUnit.shieldPort.Equip(item, this);
			break;
		case ItemType.Cloak:
			if (!combatUnit.cloakPort)
			{
				break;
			}
			combatUnit.cloakPort.Equip(item, this);
			break;
		}
	}
	
	/// <summary>
	/// Takes the item out of its port, tears down the port's instance where there is one, clears
	/// inUseByPort, and raises UnequippedItem so the owner's OnEvent can move it back from the
	/// equipped child.
	/// </summary>
	public virtual void Unequip(Item item)
	{
		WeaponPort weaponPort = null;
		EnginePort enginePort = null;
		// The last-use stamp is set at the start for every type, even when no port holds the item.
		item.SetLastUsedTime();
		if (item.type == ItemType.Weapon)
		{
			for (int i = 0; i < weaponPorts.Length; i++)
			{
				if (((WeaponPort)weaponPorts[i]).item != item)
				{
					continue;
				}
				weaponPort = (WeaponPort)weaponPorts[i];
				break;
			}
			if (weaponPort == null)
			{
				item.inUseByPort = null;
				return;
			}
			// The loaded magazine is refunded while the gunner instance still exists, before the
			// instance is destroyed.
			if (weaponPort.instance)
			{
				Gunner gunner = weaponPort.instance.GetComponent<Gunner>();
				EquipAmmo.RefundMagazine(this, gunner);
			}
			weaponPort.item = null;
			if (weaponPort.instance)
			{
				Object.Destroy(weaponPort.instance.gameObject);
			}
		}
		else if (item.type == ItemType.Ammo)
		{
			for (int j = 0; j < weaponPorts.Length; j++)
			{
				WeaponPort ammoPort = (WeaponPort)weaponPorts[j];
				Gunner gunner = (!ammoPort.instance) ? null : ammoPort.instance.GetComponent<Gunner>();
				if (!gunner || gunner.ammoItemInstance != item)
				{
					continue;
				}
				EquipAmmo.RefundMagazine(this, gunner);
				gunner.wantAmmoName = string.Empty;
				gunner.ammoItemInstance = null;
				break;
			}
		}
		else if (item.type == ItemType.Engine)
		{
			for (int k = 0; k < enginePorts.Length; k++)
			{
				if (((EnginePort)enginePorts[k]).item != item)
				{
					continue;
				}
				enginePort = (EnginePort)enginePorts[k];
				break;
			}
			// An engine not in any port only has its port flag cleared, as for weapons.
			if (enginePort == null)
			{
				item.inUseByPort = null;
				return;
			}
			// Fuel is unequipped first, through a recursive call, so it raises its own
			// UnequippedItem event.
			if (enginePort.fuelInstance)
			{
				Unequip(enginePort.fuelInstance);
			}
			enginePort.item = null;
			if (enginePort.instance)
			{
				Object.Destroy(enginePort.instance.gameObject);
			}
			// Thrust states are reset once the engine has left the port.
			VectorThrust thrust = combatUnit.thrust;
			if (thrust)
			{
				thrust.ResetStates();
			}
		}
		else if (item.type == ItemType.Fuel)
		{
			for (int l = 0; l < enginePorts.Length; l++)
			{
				EnginePort fuelPort = (EnginePort)enginePorts[l];
				if (fuelPort.fuelInstance != item)
				{
					continue;
				}
				fuelPort.fuelInstance = null;
				break;
			}
		}
		else if (item.type == ItemType.Hyperdrive)
		{
			jumpPort.item = null;
		}
		else if (item.type == ItemType.Armor || item.type == ItemType.Overshield)
		{
			combatUnit.armorPort.item = null;
		}
		else if (item.type == ItemType.Shield)
		{
			combatUnit.shieldPort.item = null;
		}
		else if (item.type == ItemType.Cloak)
		{
			combatUnit.cloakPort.item = null;
		}
		// Every path that reaches this point clears the flag and raises the event.
		item.inUseByPort = null;
		Zigfrak.Throw(ZigEvent.UnequippedItem, item.gameObject, gameObject);
	}
	
	/// <summary>
	/// Adds resources to kc; without kc nothing happens. Mineral, Energy and Nuclear have their own
	/// metrics, and every other type goes to ExoticResource. An xp of 0 adds silently.
	/// </summary>
	public virtual void AddResource(ResourceType resourceType, int amount, int xp)
	{
		if (!kc)
		{
			return;
		}
		Metric metric = Metric.ExoticResource;
		if (resourceType == ResourceType.Mineral)
		{
			metric = Metric.MineralResource;
		}
		else if (resourceType == ResourceType.Energy)
		{
			metric = Metric.EnergyResource;
		}
		else if (resourceType == ResourceType.Nuclear)
		{
			metric = Metric.NuclearResource;
		}
		// Silent path: only the metric changes and nothing is printed.
		if (xp == 0)
		{
			kc.AddMetric(metric, amount);
			return;
		}
		KillCount.squelchConsole = true;
		kc.AddMetric(metric, amount);
		// The regex puts a space before each capital that is not at the start: MineralResource
		// becomes "Mineral Resource".
		string resourceLabel = Regex.Replace(metric + string.Empty, "(\\B[A-Z])", " $1");
		// At or above the level cap the message shows the TradeCreditsForXP value in place of the
		// XP.
		if (kc.GetMetric(Metric.Level) >= KillCount.levelCap)
		{
			int credits = KillCount.TradeCreditsForXP(xp);
			if (amount == 1)
			{
				StatusConsole.Write("+" + amount + " " + resourceLabel + " (+" + string.Format(InventoryUI.numberFormat, credits) + " Trade Credits)", Zigfrak.game.green);
			}
			else
			{
				StatusConsole.WriteBuffered("+{0:N0} " + resourceLabel + "s (+{1:N0} Trade Credits)", amount, credits, null, Zigfrak.game.green);
			}
		}
		else if (amount == 1)
		{
			StatusConsole.Write("+" + amount + " " + resourceLabel + " (+" + string.Format(InventoryUI.numberFormat, xp) + " XP)", Zigfrak.game.green);
		}
		else
		{
			StatusConsole.WriteBuffered("+{0:N0} " + resourceLabel + "s (+{1:N0} XP)", amount, xp, null, StatusConsole.defaultColor);
		}
	}
	
	/// <summary>
	/// Static. An unmapped research type, None for example, returns default(Metric).
	/// </summary>
	public static Metric MetricForResearchType(ResearchType researchType)
	{
		Metric result = default(Metric);
		switch (researchType)
		{
		case ResearchType.Human:
			result = Metric.HumanResearch;
			break;
		case ResearchType.Xenoid:
			result = Metric.XenoidResearch;
			break;
		case ResearchType.Guardian:
			result = Metric.GuardianResearch;
			break;
		}
		return result;
	}
	
	/// <summary>
	/// Static. Hybrid tech counts as Xenoid research; unmapped tech types return
	/// default(ResearchType).
	/// </summary>
	public static ResearchType ResearchTypeForTechType(TechType techType)
	{
		ResearchType result = default(ResearchType);
		switch (techType)
		{
		case TechType.Human:
			result = ResearchType.Human;
			break;
		case TechType.Xenoid:
		case TechType.Hybrid:
			result = ResearchType.Xenoid;
			break;
		case TechType.Artifact:
			result = ResearchType.Guardian;
			break;
		}
		return result;
	}
	
	/// <summary>
	/// Returns 0 without kc.
	/// </summary>
	public virtual int GetResearch(ResearchType researchType)
	{
		if (!kc)
		{
			return 0;
		}
		Metric metric = MetricForResearchType(researchType);
		return kc.GetMetric(metric);
	}
	
	/// <summary>
	/// Same as AddResource, but for research metrics; it always uses the buffered plural message.
	/// </summary>
	public virtual void AddResearch(ResearchType researchType, int amount, int xp)
	{
		if (!kc)
		{
			return;
		}
		Metric metric = MetricForResearchType(researchType);
		if (xp == 0)
		{
			kc.AddMetric(metric, amount);
			return;
		}
		KillCount.squelchConsole = true;
		kc.AddMetric(metric, amount);
		string text = Regex.Replace(metric + string.Empty, "(\\B[A-Z])", " $1");
		if (kc.GetMetric(Metric.Level) >= KillCount.levelCap)
		{
			int credits = KillCount.TradeCreditsForXP(xp);
			StatusConsole.WriteBuffered("+{0:N0} " + text + " (+{1:N0} Trade Credits)", amount, credits, null, Zigfrak.game.green);
		}
		else
		{
			StatusConsole.WriteBuffered("+{0:N0} " + text + " (+{1:N0} XP)", amount, xp, null, Zigfrak.game.green);
		}
	}
	
	/// <summary>
	/// True at 512 or more slots with the default capacity.
	/// </summary>
	public virtual bool IsFull()
	{
		return slots.Count >= slotsCapacity;
	}
	
	/// <summary>
	/// Ejects an item as a pickup container behind the unit. It refuses when the item is outside
	/// its required area or the unit is docked. The container gets the item, a tint, velocity, a
	/// lifetime and a jump-drive cleanup.
	/// </summary>
	public virtual bool JettisonItem(Item item)
	{
		if (!item.InRequiredArea())
		{
			if (transform == Zigfrak.player)
			{
				string text = ((item.requireAreas.Length != 1) ? "Requires areas: " : "Requires area: ");
				StatusConsole.Write(text + string.Join(", ", item.requireAreas));
			}
			return false;
		}
		if (dock && dock.dockingState == DockingState.Docked)
		{
			if (transform == Zigfrak.player)
			{
				Zigfrak.game.cameraController.audio.PlayOneShot(Zigfrak.game.errorSound);
				StatusConsole.Write("You can't jettison items while docked.");
			}
			return false;
		}
		// The container appears 1000 units behind the unit, facing the same way.
		Transform container = Recycler.Activate(item.pickupContainer, transform.position + transform.forward * (-1000), transform.rotation);
		if (container.renderer)
		{
			// The tint is the average of the item tint and gray. Example: red (1,0,0,1) gives
			// (0.75,0.25,0.25,1).
			container.renderer.material.color = (item.TintColor() + Color.gray) / 2;
		}
		container.name = item.name;
		container.parent = global::Gunner.projectiles;
		RemoveItem(item);
		item.owner = null;
		item.transform.parent = container;
		item.transform.localPosition = Vector3.zero;
		Pickup pickup = container.GetComponent<Pickup>();
		if (pickup)
		{
			pickup.item = item;
		}
		// Random.value lies in [0,1], so the lifetime is 120 to 180 seconds.
		Recycler.Deactivate(container.gameObject, 120 + UnityEngine.Random.value * 60);
		// The container inherits the unit's velocity, then gets a backward impulse.
		container.rigidbody.velocity = rigidbody.velocity;
		container.rigidbody.AddForce(transform.forward * (-5000), ForceMode.Impulse);
		Zigfrak.game.cameraController.audio.PlayOneShot(Zigfrak.game.undockSound);
		Zigfrak.Throw(ZigEvent.JettisonedItem, item.gameObject, null);
		TargetAcquire ta = combatUnit.ta;
		if (ta)
		{
			ta.combatTimer = Time.time;
		}
		TargetAcquire containerTA = container.GetComponent<TargetAcquire>();
		if (containerTA)
		{
			TargetAcquire.AddTarget(containerTA);
		}
		if (transform == Zigfrak.player)
		{
			StatusConsole.Write("Jettisoned item:", item);
		}
		// The container is recycled when the UsedJumpDrive event fires.
		DestroyOnEvent.Register(container.gameObject, ZigEvent.UsedJumpDrive, DestroyMethod.RecycleObject);
		return true;
	}
	
	/// <summary>
	/// Unequips everything, recycles the items, destroys the mission objects, empties all
	/// collections, then clears the equipped child the same way.
	/// </summary>
	public virtual void Clear()
	{
		UnequipAllItems();
		for (int i = 0; i < slots.Count; i++)
		{
			Item slotItem = slots[i];
			if (!slotItem)
			{
				continue;
			}
			slotItem.Recycle();
			slots[i] = null;
		}
		for (int i = 0; i < missions.Count; i++)
		{
			Mission mission = missions[i];
			if (!mission)
			{
				continue;
			}
			Object.Destroy(mission.gameObject);
			missions[i] = null;
		}
		slots.Clear();
		indexedSlots.Clear();
		missionItems.Clear();
		missions.Clear();
		// The child's UnequipAllItems returns at once because of its name, so the child only
		// recycles and clears.
		if (equippedInventory)
		{
			equippedInventory.Clear();
		}
	}
	
	/// <summary>
	/// For a mission-giving inventory, lists the missions in its slots that the player may accept
	/// now: level, registration, unfinished state, ship, the scenario slot, history, repeatability,
	/// missions already active and prereqs are all checked. Returns an empty list when hasMissions
	/// is false.
	/// </summary>
	public virtual List<Mission> AvailableMissions()
	{
		List<Mission> list = new List<Mission>();
		if (hasMissions)
		{
			// Names of the missions the player already holds; these are never offered again.
			Dictionary<string, bool> activeMissions = new Dictionary<string, bool>();
			foreach (Mission i in Zigfrak.playerInventory.missions)
			{
				if (!i)
				{
					continue;
				}
				activeMissions[i.name] = true;
			}
			for (int j = 0; j < slots.Count; j++)
			{
				Item item = slots[j];
				if (!item)
				{
					continue;
				}
				if (item.type != ItemType.Mission)
				{
					continue;
				}
				if (!ItemMeetsPlayerLevelReq(item))
				{
					continue;
				}
				Mission mission = item.MissionReference();
				if (mission.requiresRegistration && MasterMenu.hash == string.Empty)
				{
					continue;
				}
				if (mission.isUnfinished)
				{
					continue;
				}
				if (!mission.IsShipAppropriate(Zigfrak.playerUnit))
				{
					continue;
				}
				// While any scenario is active, no other scenario is offered.
				if (mission.isScenario && Mission.scenario)
				{
					continue;
				}
				Dictionary<string, bool> missionHistory = Zigfrak.playerKC.missionHistory;
				bool excluded = false;
				// A completed mission that is not repeatable is dropped; a repeatable one needs
				// every non-null repeatablePrereq in the history.
				if (missionHistory.ContainsKey(mission.name))
				{
					if (mission.isRepeatable)
					{
						if (mission.repeatablePrereqs != null && mission.repeatablePrereqs.Length != 0)
						{
							Mission[] repeatablePrereqs = mission.repeatablePrereqs;
							foreach (Mission prereq in repeatablePrereqs)
							{
								if (prereq && !missionHistory.ContainsKey(prereq.name))
								{
									excluded = true;
									break;
								}
							}
						}
					}
					else
					{
						excluded = true;
					}
				}
				if (excluded)
				{
					continue;
				}
				// This check and the active-mission check use the item name, while the history
				// check above uses the mission name.
				if (mission.hiddenWhenRepeatable && missionHistory.ContainsKey(item.name))
				{
					continue;
				}
				if (activeMissions.ContainsKey(item.name))
				{
					excluded = true;
				}
				if (excluded)
				{
					continue;
				}
				// Null prereqs are ignored; any prereq missing from the history excludes the
				// mission.
				Mission[] prereqs = mission.prereqs;
				foreach (Mission m in prereqs)
				{
					if (!m)
					{
						continue;
					}
					if (!missionHistory.ContainsKey(m.name))
					{
						excluded = true;
						break;
					}
				}
				if (!excluded)
				{
					list.Add(mission);
				}
			}
			activeMissions.Clear();
		}
		return list;
	}
	
	/// <summary>
	/// A shallow copy, safe to loop over while items are added or removed.
	/// </summary>
	public virtual List<Item> Slots()
	{
		return slots.GetRange(0, slots.Count);
	}
	
	/// <summary>
	/// Checks adding one unit and prints the limit message.
	/// </summary>
	public virtual bool HaveLimitForItem(Item item)
	{
		return HaveLimitForItem(item, 1, true);
	}
	
	/// <summary>
	/// Returns true when adding quantity would go over the item's limit; an itemLimit of 0 never
	/// limits. Stackable items compare charges, everything else compares counts. Example: limit 1
	/// with one already held gives 2 &gt; 1, true.
	/// </summary>
	public virtual bool HaveLimitForItem(Item item, int quantity, bool printMessage)
	{
		bool result = false;
		if (item.itemLimit == 0)
		{
			return result;
		}
		int count = 0;
		// Example for stacks: limit 2 with stackSize 100 allows 200 charges; 150 held plus an
		// incoming stackIndex of 60 gives 210, true.
		if (item.stackSize > 1)
		{
			int maxCharges = item.itemLimit * item.stackSize;
			count = GetChargesCountEverywhere(item.name);
			// Each template in the production pipeline whose subItem has this name adds the
			// incoming item's stackIndex to the count.
			foreach (Item i in ProductionPipeline.items)
			{
				if (i == null || i.type != ItemType.Template)
				{
					continue;
				}
				if (i.subItem.name == item.name)
				{
					count += item.stackIndex;
				}
			}
			if (count + item.stackIndex * quantity > maxCharges)
			{
				result = true;
			}
		}
		else
		{
			// Non-stacking count: every copy anywhere plus one for each matching template in the
			// production pipeline.
			count = GetItemCountEverywhere(item.name);
			foreach (Item j in ProductionPipeline.items)
			{
				if (j == null || j.type != ItemType.Template)
				{
					continue;
				}
				if (j.subItem.name == item.name)
				{
					count++;
				}
			}
			if (count + quantity > item.itemLimit)
			{
				result = true;
			}
		}
		if (printMessage && result && drawGUI && !reprovisioning)
		{
			WriteItemLimitPhrase(item);
		}
		return result;
	}
	
	/// <summary>
	/// Static. Stackable items report the total charges allowed, itemLimit × stackSize; other items
	/// report the item limit.
	/// </summary>
	public static void WriteItemLimitPhrase(Item item)
	{
		if (item.stackSize > 1)
		{
			int maxCharges = item.itemLimit * item.stackSize;
			// Fuel passes 1% of the charge total to TimeRemainingLabel: 200 charges are passed as
			// 2.
			if (item.type == ItemType.Fuel)
			{
				StatusConsole.Write("Can't exceed " + InventoryUI.TimeRemainingLabel(maxCharges * 0.01f) + " capacity of", Zigfrak.game.yellow, item);
			}
			else
			{
				StatusConsole.Write("Can't exceed " + string.Format(InventoryUI.numberFormat, maxCharges) + " charges of", Zigfrak.game.yellow, item);
			}
		}
		else
		{
			StatusConsole.Write(itemLimitPhrase + item.itemLimit, Zigfrak.game.yellow, item);
		}
	}
	
	/// <summary>
	/// Keeps slots in Item.Compare order; _AddItem calls it after each store.
	/// </summary>
	public virtual void Sort()
	{
		slots.Sort(new Comparison<Item>(Item.Compare));
	}
}
