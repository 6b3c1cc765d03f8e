/*
 * Grants items from an ItemSet into an inventory, either the whole set or a number of chance-gated
 * random picks, with a fallback item when nothing was granted.
 */
using UnityEngine;

[System.Serializable]
public class LootTableSet : MonoBehaviour {
	public ItemSet itemSet;
	public int rewardCount=1;
	public float rewardChance=1.0f;
	public bool rewardAll;
	public Item negativeItem;
	
	public void  AddItemsToInventory ( Inventory inventory  ){
		bool added=false;
		
		if(rewardAll)
		{
			foreach(var item in itemSet.Items())
			{
				var i = Item.Spawn(item.name);
				if(!inventory.AddItem(i))
				{
					Debug.LogWarning("Failed to add "+i.name+" to "+inventory.name);
					i.Recycle();
				}
				// Set even when AddItem fails, so the fallback never follows a non-empty set.
				added=true;
			}
		}
		else
		{
			for(int i=0; i<rewardCount; i++)
			{
				if(rewardChance < 1 && Random.value > rewardChance)continue;
				AddItemToInventory(inventory);
				// Counts as a grant even if the pick is then skipped for level or lootability;
				// only failed chance rolls lead to the fallback.
				added=true;
			}
		}
		
		if(!added && negativeItem)
		{
			var ni = Item.Spawn(negativeItem.name);
			if(!inventory.AddItem(ni))ni.Recycle();
		}
	}
	
	public void  AddItemToInventory ( Inventory inventory  ){
		var allItems = itemSet.Items();
		if(allItems.Length==0)return;
		var item = allItems[Random.Range(0, allItems.Length)];
		
		if(Zigfrak.playerKC){
			// Items up to two levels above the player are allowed: at level 5, requireLevel 7
			// passes and 8 is dropped.
			var playerLevel = Zigfrak.playerKC.GetMetric(Metric.Level)+2;
			if(item.requireLevel > playerLevel)return;
		}
		
		Item newItem = Item.Spawn (item.name);
		newItem.name = item.name;
		newItem.Mutate();
		
		if(!newItem.isLootable || newItem.hidden)
			newItem.Recycle();
		else if (!inventory.AddItem (newItem))
			newItem.Recycle();
	}
}
