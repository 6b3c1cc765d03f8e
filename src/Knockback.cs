/*
 * Pushes a hit target away from the dealer, using the DamageHitInfo on this object.
 */
using UnityEngine;
public class Knockback:MonoBehaviour{
public float force=10000f;
public ForceMode forceMode=ForceMode.VelocityChange;
private Item item;
private TakeDamage targetTD;
void Awake(){item=transform.GetComponent(typeof(Item)) as Item;}
/// <summary>
/// The item is recycled on every path, so one Update applies the push. The push is skipped if
/// either side is missing or the target has no non-kinematic rigidbody. When the player is hit, a
/// one-second debuff effect that copies this item's description and image is shown.
/// </summary>
void Update(){var di=GetComponent(typeof(DamageHitInfo)) as DamageHitInfo;var targetTD=di.targetTD;var dealerTD=di.dealerTD;if(!targetTD || !dealerTD){item.Recycle();return;}if(!targetTD.rigidbody || targetTD.rigidbody.isKinematic){item.Recycle();return;}var direction=targetTD.transform.position - dealerTD.transform.position;direction.Normalize();targetTD.rigidbody.AddForce(force * direction,forceMode);if(targetTD == Zigfrak.playerTD){var pc=Zigfrak.game.genericEffect.ApplyEffect(Zigfrak.playerInventory,1f,name);pc.description=item.description;pc.timeToLive=1f;pc.isDebuff=true;pc.image=item.image;}item.Recycle();}
}
