/*
 * Pools deactivated Item objects by originalName so they can be reused instead of recreated.
 * AddItem parents an item under the recycler, deactivates it and stores it, up to maxListSize per
 * name. Activate takes the first pooled item for a name and reactivates it. Each Activate moves
 * its name to the front of a recency list, and names pushed past maxItemTypes have their pooled
 * objects destroyed. Awake creates the collections and sets current, so it must run first.
 */
using System;
using Boo.Lang.Runtime;
using UnityEngine;
using UnityScript.Lang;
using System.Collections.Generic;

[Serializable]
public class ItemRecycler : MonoBehaviour {
	public static ItemRecycler current;
	public Dictionary<string,List<Item>> items;
	public int maxListSize = 20;
	private List<string> mostRecentNames;
	public int maxItemTypes = 100;
	
	public void Awake()
	{
		items = new Dictionary<string, List<Item>>();
		mostRecentNames = new List<string>();
		current = this;
	}
	
	public Item Activate(string itemName)
	{
		Item item = null;
		// The name is recorded even when nothing is pooled for it.
		SetMostRecent(itemName);
		if (items.ContainsKey(itemName))
		{
			if (items[itemName].Count != 0)
			{
				item = items[itemName][0];
				items[itemName].RemoveAt(0);
			}
			if (item == null || item.gameObject == null)
			{
				return null;
			}
			
			item.gameObject.SetActiveRecursively(true);
			// Once a list is used up, its key is removed.
			if (items[itemName].Count == 0)
			{
				items[itemName] = null;
				items.Remove(itemName);
			}
		}
		return item;
	}
	
	private void SetMostRecent(string itemName)
	{
		int ri = mostRecentNames.IndexOf(itemName);
		if (ri != -1) mostRecentNames.RemoveAt(ri);
		mostRecentNames.Insert(0, itemName);
		// For example, with maxItemTypes 100 and 101 names tracked, diff is 1 and only the name at
		// index 100 is evicted.
		if (mostRecentNames.Count > maxItemTypes)
		{
			int diff = mostRecentNames.Count - maxItemTypes;
			foreach (string itemNameToRemove in mostRecentNames.GetRange(maxItemTypes, diff))
			{
				if (!items.ContainsKey(itemNameToRemove)) continue;
				foreach (Item item in items[itemNameToRemove])
				{
					if (!item) continue;
					UnityEngine.Object.Destroy(item.gameObject);
				}
				items[itemNameToRemove].Clear();
				items.Remove(itemNameToRemove);
			}
			mostRecentNames.RemoveRange(maxItemTypes, diff);
		}
	}
	
	public List<Item> AddItem (Item item)
	{
		if (!items.ContainsKey(item.originalName)) items[item.originalName] = new List<Item>();
		List<Item> list = items[item.originalName];
		item.transform.parent = this.transform;
		item.gameObject.SetActiveRecursively(false);
		
		// A duplicate is ignored. When the list already holds maxListSize items (20 by default),
		// the new item is destroyed instead of pooled, after it has already been reparented and
		// deactivated.
		if (!list.Contains(item))
		{
			if (list.Count < maxListSize)
			{
				list.Add(item);
			} else {
				GameObject.Destroy(item.gameObject);
			}
		}
		return list;
	}
}
