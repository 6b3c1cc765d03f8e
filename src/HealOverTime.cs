/*
 * Heals the owner of the attached item in repeated ticks until the item expires. Each tick either
 * heals the owner or recycles the item.
 */
using UnityEngine;using System.Collections;using System.Text.RegularExpressions;
public class HealOverTime:MonoBehaviour{
private Item item;
void Awake(){item=transform.GetComponent<Item>();}
private TakeDamage td=null;
public float totalPct=1f;
public DamageScope damageScope=DamageScope.HealthAndShield;
public bool destroyWhenFull=true;
void OnEnable(){item.SetLastUsedTime();td=null;StartCoroutine(SlowUpdate());}
private float sleepTime;
/// <summary>
/// The tick interval comes from the item's cooldown and is raised to 0.125 seconds if it is
/// shorter. The description shows a placeholder until the first tick replaces it.
/// </summary>
IEnumerator SlowUpdate(){item.description="Computing...";yield return null;sleepTime=item.Cooldown();if(sleepTime <= 0.125f)sleepTime=0.125f;while(true){_SlowUpdate();yield return new WaitForSeconds(sleepTime);}}
private float totalAmount;
private float amount;
/// <summary>
/// Each tick heals maxHealth × totalPct × cooldown / timeToLive. For example, 200 × 1 × 2 / 10
/// gives 40 per tick. The regex puts a space before each inner capital, so HealthAndShield becomes
/// "health and shield". With destroyWhenFull set, the item is recycled once the scoped pools are
/// full. The heal is sent as negative damage.
/// </summary>
void _SlowUpdate(){if(!this.item.owner){item.Recycle();return;}if(td == null)td=item.owner.GetComponent<TakeDamage>();if(td == null || !td.gameObject.active || Time.time > item.ExpireTime()){item.Recycle();return;}totalAmount=td.maxHealth*totalPct;amount=totalAmount * (item.cooldown / item.timeToLive);var name001=Regex.Replace(damageScope.ToString(), @"(\B[A-Z])", @" $1").ToLower();item.description="Restoring around " + Mathf.Floor(amount) + " " + name001 + " every " + string.Format("{0:.0}", sleepTime) + " seconds.";var color=new Color();if(damageScope == DamageScope.Shield){color=(Zigfrak.game.cyan + Zigfrak.game.green) / 2f;if(destroyWhenFull && td.shield == td.maxShield){item.Recycle();return;}}else{color=Zigfrak.game.green;if(damageScope == DamageScope.Health){if(destroyWhenFull && td.health == td.maxHealth){item.Recycle();return;}}else {if(damageScope == DamageScope.HealthAndShield && destroyWhenFull && td.shield == td.maxShield && td.health == td.maxHealth){item.Recycle();return;}}}td.TakeDamageLite((int)(amount * -1),damageScope,name,color);}
}
