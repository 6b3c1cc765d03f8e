/*
 * Every 1.25 s, while the item's owner is the player and its cooldown is still running, keeps a
 * "Cooldown: name" status effect on the player's inventory whose lifetime matches the remaining
 * cooldown.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public partial class JumpDrive : MonoBehaviour
{
	public int range = 1000;
	public Item item;
	Item effect;

	public virtual void OnEnable()
	{
		StartCoroutine(SlowUpdate());
	}

	// run this every so often
	private IEnumerator SlowUpdate()
	{
		for(;;)
		{
			yield return new WaitForSeconds(1.25f);
			_SlowUpdate();
		}
	}

	// do this work
	private void _SlowUpdate()
	{
		if(item.owner != Zigfrak.player) return;
		if(item.IsCooldownOver()) return;

		string effectName = "Cooldown: " + name;

		// The effect is created again only when it is missing, inactive or renamed. Otherwise it
		// is left to run out on its own.
		if(!effect || !effect.gameObject.active || effect.name != effectName)
		{
			effect = Zigfrak.game.genericEffect.ApplyEffect(
				Zigfrak.playerInventory, item.CooldownRemaining(),
				effectName);

			effect.description = string.Empty;
			effect.timeToLive = item.CooldownRemaining();
			effect.isDebuff = false;
			effect.image = item.image;
		}
	}
}
