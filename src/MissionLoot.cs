/*
 * Gives a mission's reward items. LootAll puts every listed item straight into the player's
 * inventory. HandleLoot, given the winner and loser of a fight, rolls chance for each item when
 * the winner carries an incomplete copy of this mission in its required area, then adds the item
 * to the winner's inventory or drops a pickup near the loser. LootAll sets wasLooted, HandleLoot
 * only reads it, and ResetStates clears it.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class MissionLoot : MonoBehaviour
{

	public Item[] items;
	
	public Mission mission;
	
	public bool magicallyLoot = true;
	
	public float chance = 1.0f;
	
	public bool wasMutation = false;
	public bool wasLooted = false;
	

	public virtual void ResetStates ()
	{
		wasLooted = false;
	}
	
	public virtual void LootAll ()
	{
		// Once looted, later calls do nothing until ResetStates runs.
		if( wasLooted ) return;
		
		foreach( Item item in items )
		{
			if(!item) continue;
			
			Item i = null;
		  	i = Item.Spawn(item.name);
			// If the inventory refuses the new item, it goes back to the recycler.
			if(!Zigfrak.playerInventory.AddItem( i)) i.Recycle();
		}
		
		wasLooted = true;
	}
	
	public virtual void HandleLoot (Transform winner, Transform loser)
	{
	
		if( wasLooted ) return;
		
		// player isn't here. Nothing to loot this time
		if(!winner) return;
		
		// mission isn't in required area so don't loot
		if(!mission.InRequiredArea()) return;
		
		Inventory inventory = (Inventory) winner.GetComponent(typeof(Inventory));
		if(!inventory) return;
		
		List<Mission> missions = inventory.missions;
		
		// GetRange makes a copy, so changes to inventory.missions during the loop don't break the
		// enumeration.
		foreach(Mission mstn in missions.GetRange(0, missions.Count))
		{
			if(mstn == null) continue;
			// Missions are matched by name, so any inventory mission with the same name counts.
			if(mission.name != mstn.name) continue;
			
			if(mstn.IsComplete(inventory)) continue;
			if(!mstn.InRequiredArea()) continue;
		
			foreach(Item item in items)
			{
				if(!item) continue;
				// Each item rolls on its own; with chance 0.25, an item is kept about one time in
				// four.
				if(UnityEngine.Random.value > chance) continue;
			 	
			 	Item i = null;
			 	if( magicallyLoot )
			 	{
			  		i = Item.Spawn(item.name);
			  
				  	if(!inventory.AddItem(i)) i.Recycle();
			  	}
			  	
			  	else
			  	{
			  		// Non-magical loot drops only items that have a pickup container; other items
			  		// give nothing.
			  		if(item.pickupContainer)
			  		{
			  			// The drop lands at a random point within 125 units of the loser.
			  			Vector3 randomPosition = loser.position + UnityEngine.Random.insideUnitSphere * 125.0f;
		  				Transform t = Pickup.Spawn(item,randomPosition) as Transform;
		  				
		  				Pickup pickup = t.GetComponent(typeof(Pickup)) as Pickup;
	  					if(!pickup) Debug.LogError("Spawned mission loot \"" + item.name + "\" with no Pickup component");
			  			else
			  			{
			  				// The pickup is tagged with this mission and subscribed to the
			  				// completion and abort events.
			  				pickup.isLootForMission = mission;
			  				
			  				Zigfrak.Sub(ZigEvent.CompletedMissionObjectives, pickup.gameObject);
	      			  		Zigfrak.Sub(ZigEvent.AbortedMission, pickup.gameObject);
			  			}
			  		}
			  	}
			
			}
		}
		
		missions = null;
	}

	public virtual void Main()
	{
	}

}
