/*
 * Gets or adds an Inventory on this object, empties it, then refills it from every LootTableSet
 * attached here; Awake runs this reset.
 */
using UnityEngine;

public class Container : MonoBehaviour
{
	private Inventory inventory;

	public virtual void ResetStates()
	{
		if (!inventory) inventory = gameObject.GetComponent<Inventory>();
		if (!inventory) inventory = gameObject.AddComponent<Inventory>();
		inventory.Clear();
		foreach (LootTableSet ls in gameObject.GetComponents<LootTableSet>())
			ls.AddItemsToInventory(inventory);
	}

	public virtual void Awake()
	{
		ResetStates();
	}
}
