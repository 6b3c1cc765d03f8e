/*
 * Runs one shared, static queue of items to discombobulate, learn or craft, one at a time. Add,
 * AddBatched and StartLearning append to the list. Update takes the head once nothing is in
 * progress and stamps start and end times; when the end time passes it performs the action and
 * awards experience. Remove cancels either the running item or a queued one. Every field is
 * static, so all instances share one queue, and Awake empties it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ProductionPipeline : MonoBehaviour
{
	public static Item currentItem;
	public static float startTime;
	public static float endTime;
	public static List<Item> items = new List<Item>();
	/// <summary>
	/// Byte.MaxValue, so 255.
	/// </summary>
	public static int maxSize = Byte.MaxValue;
	public static bool queuePrereqs = true;

	public virtual void Awake()
	{
		items.Clear();
		currentItem = null;
	}

	public virtual void Update()
	{
		if (!Zigfrak.playerInventory) return;

		if (currentItem == null && items.Count > 0) {
			// A destroyed head entry is dropped here; currentItem then reads as null, so the next
			// frame takes the following entry.
			currentItem = (Item)items[0];
			items.RemoveAt(0);

			if (!currentItem) return;

			// Real time is used, so Time.timeScale neither stretches nor pauses the countdown.
			startTime = Time.realtimeSinceStartup;

			if (currentItem.type == ItemType.Template) {
				// Templates take their own cooldown in seconds; everything else finishes after a
				// flat 5 seconds.
				endTime = startTime + currentItem.cooldown;

			} else {
				endTime = startTime + 5f;
			}

			if (currentItem.type != ItemType.Template) {
				StatusConsole.Write("Discombobulating:", currentItem);

			} else if (currentItem.transform.parent == Zigfrak.player) {
				StatusConsole.Write("Learning:", currentItem);

			} else {
				StatusConsole.Write("Crafting:", currentItem);
			}

		} else if (currentItem != null && Time.realtimeSinceStartup >= endTime) {
			bool success = false;

			if (currentItem.type != ItemType.Template) {
				success = currentItem.Discombobulate();

			} else if (currentItem.transform.parent == Zigfrak.player) { // learned
				success = Zigfrak.game.playerTemplates.AddItem(currentItem);

				if (success) {
					Zigfrak.playerInventory.RemoveItem(currentItem); // remove the template, it goes to the catalog instead
					StatusConsole.Write("Learned to make " + currentItem.subItem.type + ":", Zigfrak.game.green, currentItem.subItem);
				}

			} else {
				Template template = currentItem.GetComponent<Template>();
				success = template.CreateItemFromInventory(Zigfrak.playerInventory);
			}

			// after the item or template has vanished, place the experience in the player's experience bank
			if (success) {
				// Experience is a share of the level's xp requirement, picked by the produced
				// type, which is the sub item for templates. With xpForLevel 10000, a weapon gives
				// 250, ammo gives 50 and other types give 25. Discombobulating halves these, so a
				// discombobulated weapon gives 125.
				int exp = Zigfrak.playerKC.xpForLevel;
				Item learnedItem = currentItem.type != ItemType.Template ? currentItem : currentItem.subItem;

				switch (learnedItem.type) {
				case ItemType.Weapon:
					exp = (int)(exp * 0.025f);
					break;
				case ItemType.Ship:
					exp = (int)(exp * 0.05f);
					break;
				case ItemType.Ammo:
					exp = (int)(exp * 0.005f);
					break;
				default:
					exp = (int)(exp * 0.0025f);
					break;
				}

				// discombobulated items give 50% of the experience
				if (currentItem.type != ItemType.Template) exp = (int)(exp * 0.5f);

				// The int casts truncate, so small values can reach 0, and then no metric is
				// added.
				if (exp > 0) Zigfrak.playerKC.AddMetric(Metric.Experience, exp);
			}

			// Cleared even on failure, so a failed step is not retried.
			currentItem = null;
		}
	}

	public static void StartLearning(Item item)
	{
		if (items.Count > maxSize) {
			StatusConsole.Write("Production pipeline is full!", Zigfrak.game.red);
			return;
		}

		// don't queue stuff over and over
		if (item == currentItem || items.Contains(item)) return;

		// queue is not empty
		if (items.Count != 0) StatusConsole.Write("Going to learn:", item);

		items.Add(item);

		if (!InventoryUI.drawPipeline) InventoryUI.pipelineScrollPosition.y = 0;
		InventoryUI.drawPipeline = true;
	}

	public static bool Add(Item item)
	{
		if (items.Count > maxSize) {
			StatusConsole.Write("Production pipeline is full!", Zigfrak.game.red);
			return false;
		}

		// Only items with a Template are checked against the product limit and the materials;
		// others are queued as they are.
		Template template = item.GetComponent<Template>();

		if (template) {  // not all items have templates, such as tradeItems
			if (Zigfrak.playerInventory.HaveLimitForItem(item.subItem)) return false;
			if (!template.HaveStuff(Zigfrak.playerInventory)) return false;
		}

		// queue is not empty
		if (items.Count != 0) StatusConsole.Write("Queued:", item);

		items.Add(item);

		if (!InventoryUI.drawPipeline) InventoryUI.pipelineScrollPosition.y = 0;
		InventoryUI.drawPipeline = true;

		return true;
	}

	/// <summary>
	/// Unlike Add, this checks only capacity and skips the template limit and material checks.
	/// </summary>
	public static bool AddBatched(Item item)
	{
		if (items.Count > maxSize) {
			StatusConsole.Write("Production pipeline is full!", Zigfrak.game.red);
			return false;
		}

		// queue is not empty
		if (items.Count != 0) StatusConsole.Write("Queued:", item);

		items.Add(item);

		if (!InventoryUI.drawPipeline) InventoryUI.pipelineScrollPosition.y = 0;
		InventoryUI.drawPipeline = true;

		return true;
	}

	public static void Remove(Item item)
	{
		if (item == currentItem) {
			// Dropping the running item abandons its work, giving no result and no experience;
			// Update starts the next queued item on the following frame.
			currentItem = null;
			StatusConsole.Write("Canceled:", Zigfrak.game.red, item);
			return;
		}

		if (items.Remove(item))
			StatusConsole.Write("Canceled:", Zigfrak.game.red, item);
	}

	public static bool ContainsName(string itemName)
	{
		// Matches by name, so any queued instance with the same name counts.
		if (currentItem != null && currentItem.name == itemName) return true;

		foreach (Item itm in items) {
			if (itm.name == itemName) return true;
		}

		return false;
	}
}
