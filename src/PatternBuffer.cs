/*
 * Exposes the most recently awakened buffer as the static current, which creates its own Inventory
 * and forwards added items to it.
 */
using UnityEngine;
[System.Serializable]
public class PatternBuffer : MonoBehaviour
{
	public Inventory inventory;
	public static PatternBuffer current;
	public virtual void Awake()
	{
		current = null;
		current = this;
		inventory = (Inventory) gameObject.AddComponent(typeof(Inventory));
	}
	public virtual bool AddItem(Item item)
	{
		return inventory.AddItem(item);
	}
}
