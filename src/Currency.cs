/*
 * On reset this randomizes the sibling Item's stackIndex. With the defaults it gives 250 plus up
 * to 2000, so 250 to 2250.
 */
using UnityEngine;

public class Currency : MonoBehaviour
{
	private Item item;

	public int baseAmount = 1000;
	public int multiplier = 8;

	public virtual void Awake()
	{
		ResetStates();
	}

	public virtual void ResetStates()
	{
		if (!item) item = (Item)GetComponent(typeof(Item));
		if (!item) return;

		int basedValue = (int)Mathf.Clamp(baseAmount * .25f, 1, baseAmount);
		item.stackIndex = (int)(basedValue + (basedValue * Random.value * multiplier));
	}
}
