/*
 * Lets an NPC ship that carries this item dock with disabled targets, take items from their
 * inventory, and optionally leave items behind. A coroutine polls twice a second, finds the owning
 * CombatUnit, then takes at most one step of a cycle: knock on a new target, undock after the loot
 * delay, or loot the current dock target once. knockTimer, lootTimer and lastTarget are shared
 * state that drive the cycle. KnockKnock clears lootTimer, and HandleLoot sets it and records
 * lastTarget so the same dock target is not looted again in a row.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

//This script provides NPC ships with the looting function.
//The function can be applied to any NPC ship with a dock and CombatUnit.
public class NPCAutoloot : MonoBehaviour
{
	public Item[] giveItems;
	public string[] requireTargetNames;
	public bool targetFriendlies;
	public Item[] requireItems;
	public int lootItems;
	public float lootChance;
	public bool behalfOfPlayer;
	public float lootTimer;
	private float knockTimer;
	public float sleepTime;
	public float lootSleepTime;
	public string warningString;
	public bool ignorePlayer;
	public Faction ignoreFaction;
	public Mission requireMission;
	
	
	private Transform lastTarget;
	private Item item;
	private CombatUnit owner;

	//--
	public NPCAutoloot ()
	{
		lootItems = 1;
		lootChance = 1.0f;
		sleepTime = 2.5f;
		lootSleepTime = 2.5f;
		warningString = string.Empty;
		ignoreFaction = Faction.None;
	}
	public virtual void Awake ()
	{
		item = GetComponent(typeof(Item)) as Item;
	}

	public virtual void OnEnable ()
	{
		owner = null;	// reset; owner may be gone
		StartCoroutine(SlowUpdate());
	}
	
	System.Collections.IEnumerator SlowUpdate ()
	{
		while (true)
		{
			yield return new WaitForSeconds(0.5f);
			_SlowUpdate();
		}
	}
	
	void _SlowUpdate ()
	{
		if (!owner)
		{

			Transform ownerObject = item.owner;
			if (!ownerObject) return;
			owner = ownerObject.GetComponent<CombatUnit>();
			if (!owner) return;
		}
		// Ships flown by the player, ships without a dock, and slave docks never loot on their
		// own.
		if(owner.transform == Zigfrak.player) return;
		if (!owner.dock) return;
		if (owner.dock.isSlave) return;

		// targetFriendlies selects the general target over the combat target. A knock needs
		// knockTimer to have passed, an undocked ship, and a target other than the last one
		// looted.
		Transform target = targetFriendlies ? owner.ta.target : owner.ta.combatTarget;
		if(ignorePlayer && target == Zigfrak.player) return;

		// examine my surroundings
		if (Time.time > knockTimer && owner.dock.dockingState == DockingState.None && target && lastTarget != target)
		{
			// Knock, knock...
			KnockKnock(target);
		}
		else if (owner.dock.dockingState == DockingState.Docked && lootTimer != 0 && Time.time > lootTimer)
		{
			// Undocks once lootSleepTime has passed after a loot. lootTimer is 0 until HandleLoot
			// sets it, and the lastTarget it records keeps the loot branch from running twice for
			// one dock target.
			owner.dock.SetUndocked();
		}
		else if (owner.dock.dockingState == DockingState.Docked && lastTarget != owner.ta.dockingTarget)
		{
			// Hey, are you free?
			HandleLoot(target);
		}
	}
	
	void KnockKnock (Transform target)
	{
		// Both timers are set before any check, so a rejected target still costs a full sleepTime
		// before the next knock.
		lootTimer = 0;
		knockTimer = Time.time + sleepTime;

		if(requireMission != null && !Inventory.IsPlayerOnMission(requireMission)) return;

		// check ignore factions
		TargetAcquire ta = null;
		if (target && ignoreFaction != Faction.None)
		{
			ta = target.GetComponent<TargetAcquire>();
			// With ignoreFaction set, a target lacking TargetAcquire is dropped along with targets
			// of that faction.
			if(!ta || ta.faction == ignoreFaction) target = null;
		}
		if(!target) return;
		
		// check target names
		if(requireTargetNames != null && requireTargetNames.Length > 0)
		{
			bool requireTargetMatch = false;
			string requireTargetName = null;
			
			ta = target.GetComponent<TargetAcquire>();
			if(ta)
			{
				// The first pass can redirect the knock: if the target is aiming at a differently
				// named ship whose name is required, that ship becomes the target. For example,
				// names {"Hauler"} and a target "Pirate" whose target is "Hauler" give the target
				// Hauler.
				foreach(string requireTargetName0 in requireTargetNames)
				{
					requireTargetName = requireTargetName0;
					if(requireTargetName != target.name
	                   && ta.target && ta.target.name == requireTargetName)
					{
						target = ta.target;
						requireTargetMatch = true;
						break;
					}
					if(requireTargetName != target.name
	                   && ta.combatTarget && ta.combatTarget.name == requireTargetName)
					{
						target = ta.combatTarget;
						requireTargetMatch = true;
						break;
					}
				}
			}
			// Otherwise the target's own name must be in the list; with no match the knock ends
			// here.
			if(!requireTargetMatch)
			{
				foreach(string requireTargetName0 in requireTargetNames)
				{
					requireTargetName = requireTargetName0;
					if(requireTargetName == target.name)
					{
						requireTargetMatch = true;
						break;
					}
				}
			}
			if(!requireTargetMatch)
			{
				return;
			}
		}

		// dockingTarget is assigned before the disabled check, so it changes even when the target
		// is still healthy and no docking follows.
		owner.ta.dockingTarget = target;
		
		TakeDamage td = target.GetComponent<TakeDamage>();
		if (!td) return;
		if (!td.IsUnitDisabled()) return;
		// Target is disabled so let's try to dock:
		if (owner.dock.Knock())
		{
			if (behalfOfPlayer)
			{
				Zigfrak.game.cameraController.audio.PlayOneShot(Zigfrak.game.mouseDownBeep);
				SubtitleConsole.Write(owner.name + " approaches " + target.name);
			}
			// A successful knock hands the approach to the autopilot; a refused knock puts the
			// dock into Undocking.
			owner.autopilot.behavior = AutopilotBehavior.Docking;
		}
		else owner.dock.dockingState = DockingState.Undocking;
	}
	
	void HandleLoot (Transform target)
	{
		// ===================
		// Handle Looting
		//    and giving items
		// ===================
		Inventory inv = owner.dock.targetDock.inventory; // should be the same as "target.inventory" but just to be sure
		List<Item> list = new List<Item>();
		Item item = null;
		// With requireItems set, only slots whose item name matches one of them qualify, and the
		// starter, mission and lootable checks are bypassed. Otherwise every lootable, non-starter
		// item not tied to a mission qualifies. Currency and mission-type items are never taken.
		foreach(Item entryItem in inv.slots)
		{
			if(!entryItem) continue;
			// check to see if this is a required item
			if (requireItems != null && requireItems.Length > 0)
			{
				bool forceAdd = false;
				foreach (Item reqItem in requireItems)
				{
					if (reqItem.name == entryItem.name)
					{
						forceAdd = true;
						break;
					}
				}
				if (!forceAdd) continue;
			}
			else if (entryItem.isStarterItem || entryItem.involvesMission || !entryItem.isLootable) continue;
			if (entryItem.type == ItemType.Currency) continue;
			if (entryItem.type == ItemType.Mission) continue;
			list.Add(entryItem);
		}
		bool isGiven = false;
		if (list.Count > 0)
		{
			// Each of lootItems rounds picks a random slot with replacement and goes ahead with
			// probability lootChance. With lootItems 3 and lootChance 1, there are three attempts,
			// possibly at the same item.
			for (int z = 0; z < lootItems; z++)
			{
				int lootID = Random.Range(0, list.Count);
				if (Random.value > lootChance) continue;
				item = list[lootID];
				if (!item) continue;
				isGiven = false;
				// behalfOfPlayer sends the loot to the player's inventory instead of the ship's
				// dock inventory.
				if (behalfOfPlayer && Zigfrak.playerInventory) isGiven = Inventory.GiveItem(item, inv, Zigfrak.playerInventory);
				else
					isGiven = Inventory.GiveItem(item, inv, owner.dock.inventory);
				if (isGiven && owner.ta.dockingTarget == Zigfrak.player)
				 	SubtitleConsole.Write(owner.name + " stole", item);
			}
		}
		
		// ====================
		// Handle Give Items
		// ====================	
		if (!owner.dock.isSlave && giveItems != null && giveItems.Length > 0)
		{
            isGiven = false;
            // Each give item is spawned fresh by name and moved from the ship's dock inventory
            // into the target's. The warning shows only when the target inventory is the player's
            // and at least one transfer succeeded.
            foreach (Item entryItem in giveItems)
			{
                if (!entryItem) continue;
                Item newItem = Item.Spawn(entryItem.name);
                if (Inventory.GiveItem(newItem, owner.dock.inventory, inv)) isGiven = true;
			}
			if (isGiven && inv == Zigfrak.playerInventory && warningString != string.Empty) SubtitleConsole.Write(warningString, Zigfrak.game.yellow);
		}
		
		// ====================
		// Finish
		// ====================	
		lootTimer = Time.time + lootSleepTime;
		// These two values close the cycle: the undock branch fires after lootSleepTime, and the
		// loot branch skips this dock target from now on.
		lastTarget = owner.ta.dockingTarget;
	}
}
