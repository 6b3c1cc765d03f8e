/*
 * Applies this modifier's ItemMutator to an inventory item by replacing the item with a freshly
 * spawned, mutated copy. ModifyItemFromInventory checks the target against the prefab, ammo and
 * ammo-type requirements in turn and reports the first mismatch. It uses up one modifier and the
 * original only after the new copy has been added.
 */
using Boo.Lang.Runtime;
using UnityEngine;

[System.Serializable]
public class Modifier : MonoBehaviour
{
	public ItemMutator mutator;

	public AmmoType requireAmmoType = AmmoType.Rocket;

	public Item requireAmmo;

	public Transform requirePrefab;

	/// <summary>
	/// The Item component on this same object, holding the modifier's own stack.
	/// </summary>
	private Item warheadItem;

	public virtual void Awake()
	{
		this.warheadItem = (Item) this.GetComponent(typeof(Item));
	}

	public virtual void ModifyItemFromInventory(Item originalItem, Inventory inventory)
	{
		if (!originalItem || !originalItem.CanApplyModifier())
		{
			StatusConsole.Write("Can't modify that type of item.", Zigfrak.game.yellow);
		}
		else if (requirePrefab && requirePrefab.name != originalItem.prefab.name)
		{
			StatusConsole.Write(name + " requires ammo using Projectile: " + requirePrefab.name, Zigfrak.game.yellow);
		}
		else if (requireAmmo && requireAmmo.name != originalItem.name)
		{
			StatusConsole.Write(name + " requires", Zigfrak.game.yellow, requireAmmo);
		}
		else if (originalItem.ammoType != requireAmmoType)
		{
			StatusConsole.Write(name + " requires " + requireAmmoType + " ammo.", Zigfrak.game.yellow);
		}
		else
		{
			Item item = Item.Spawn(originalItem.originalName);
			item.stackIndex = originalItem.stackIndex;
			item.mutator = mutator;
			// stackIndex is carried over and the quality mutator dropped before the mutations are
			// applied.
			item.qualityMutator = null;
			item.ApplyMutations();
			// If the item limit is already reached, the new copy is recycled and nothing is used
			// up.
			if (item.itemLimit > 0 && inventory.GetItemCountEverywhere(item.name) >= item.itemLimit)
			{
				Inventory.WriteItemLimitPhrase(item);
				item.Recycle();
			}
			else if (inventory.AddItem(item))
			{
				// One modifier is used: a stack above 1 drops by one; otherwise the modifier item
				// is removed and its GameObject destroyed.
				if (warheadItem.stackIndex > 1)
				{
					warheadItem.stackIndex = checked(warheadItem.stackIndex - 1);
				}
				else
				{
					inventory.RemoveItem(warheadItem);
					Destroy(gameObject);
				}
				inventory.RemoveItem(originalItem);
				originalItem.Recycle();
			}
			else
			{
				StatusConsole.Write("Unable to add item to inventory:", Zigfrak.game.yellow, item);
				item.Recycle();
			}
		}
	}
}
