/*
 * Rolls chance once, then disables the hit's target for a random time, scaled for non-player
 * targets, and shows a debuff when the player is the target; the item is then recycled.
 */
using UnityEngine;

public class ChanceToDisable : MonoBehaviour {
	public float chance = 1.0f;
	public float npcMultiplier = 1.0f;

	private Item item;
	private TakeDamage targetTD;
	private float duration = 0.0f;

	public void Awake(){
		item = transform.GetComponent<Item>();

		duration = item.timeToLive;
	}

	public void Update(){
		if(Random.value > chance){
			item.Recycle();
			return;
		}

		DamageHitInfo info = GetComponent<DamageHitInfo>();
		targetTD = info.targetTD;

		// Skips a target that is still disabled or whose disabled period ended less than 15
		// seconds ago.
		if(!targetTD || targetTD.disabledTimer > Time.time - 15.0f){
			item.Recycle();
			return;
		}
		// Lasts between one and two times the item's lifetime; 4 gives 4 to 8 seconds.
		float ttl = duration + (Random.value * duration);

		if(targetTD != Zigfrak.playerTD)
			ttl *= npcMultiplier;

		targetTD.disabledTimer = Time.time + ttl;

		if(targetTD == Zigfrak.playerTD && ttl >= 1){
			Item disableEffect = Zigfrak.game.genericEffect.ApplyEffect(Zigfrak.playerInventory, ttl, name);
			disableEffect.description = item.description;
			disableEffect.timeToLive = ttl;
			disableEffect.isDebuff = true;
			disableEffect.image = item.image;
		}

		item.Recycle();
	}
}
