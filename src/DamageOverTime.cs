/*
 * Turns a hit into periodic damage or healing. When enabled, a coroutine waits one frame, takes
 * the item cooldown as the tick interval and the item lifetime as the span, then ticks until the
 * target dies or deactivates or the item expires. Each tick spreads a share of the hit amount over
 * the ticks, scales it by the dealer's damage multiplier, rewrites the item description and
 * applies the amount, optionally draining it back to the dealer.
 */
using System.Collections;
using System.Text.RegularExpressions;
using UnityEngine;

public class DamageOverTime : MonoBehaviour {
	public float multiplier = 0.5f;
	public bool heal = false;
	public DamageScope damageScope = DamageScope.Health;
	public bool vampiric = false;
	public bool @volatile = false;

	private Item item;
	private DamageHitInfo damageHitInfo;
	private TakeDamage targetTD;
	private TakeDamage dealerTD;

	private float amount = 0.0f;
	private float ttl = 0.0f;
	private Color color;
	private float sleepTime = 0.0f;

	public void Awake(){
		item = GetComponent<Item>();
	}

	public void OnEnable(){
		item.SetLastUsedTime();
		StartCoroutine(SlowUpdate());
	}

	private IEnumerator SlowUpdate(){
		item.description = "Computing...";
		yield return null;

		if(!Zigfrak.game) yield break;

		// The interval is floored at 0.125 s and the lifetime at 1 s, which keeps the per-tick
		// division finite.
		sleepTime = item.Cooldown();
		if(sleepTime <= 0.125f) sleepTime = 0.125f;

		ttl = item.timeToLive;
		if(ttl < 1.0f) ttl = 1.0f;

		color = (heal ? Zigfrak.game.green : Zigfrak.game.red);
		damageHitInfo = GetComponent<DamageHitInfo>();
		dealerTD = damageHitInfo.dealerTD;
		targetTD = damageHitInfo.targetTD;

		if(amount < 1) amount = 1;
		if(heal) amount *= -1;

		while (true) {
			Tick();
			yield return new WaitForSeconds(sleepTime * 0.95f);
		}
	}

	private void Tick () {
		// With a hit of 100, multiplier 0.5, lifetime 10 s and interval 0.5 s, this gives 50 / 20
		// = 2.5 per tick.
		amount = (damageHitInfo.amount * multiplier) / (ttl / sleepTime);

		// A positive share below 1 would truncate to zero, so the effect ends instead.
		if(!targetTD || !targetTD.gameObject.active || Time.time > item.ExpireTime() || (amount > 0 && amount < 1) ) {
			item.Recycle();
			return;
		}

		if(targetTD.health == 0) {
			item.Recycle();
			return;
		}

		CombatUnit dealerCU = (dealerTD ? dealerTD.GetCombatUnit() : null);
		if(dealerCU) amount *= dealerCU.GetDamageMultiplier();

		// Inserts a space before each inner capital and lowercases, so a name like MaxHealth reads
		// "max health".
		string scopeName = Regex.Replace(damageScope.ToString(), "(\\B[A-Z])", " $1").ToLower();

		if(heal){
			item.description = "Renegerating around " + Mathf.Floor(amount) + " " + scopeName + " every " + string.Format ("{0:.0}", sleepTime) + " seconds.";
			// Negated after the description is written, so the target receives a negative amount.
			amount *= -1;
		} else if(vampiric)
			item.description = "Stealing around " + Mathf.Floor(amount) + " of your " + scopeName + " every " + string.Format ("{0:.0}", sleepTime) + " seconds.";
		else
			item.description = "Suffering around " + Mathf.Floor(amount) + " damage to " + scopeName + " every " + string.Format ("{0:.0}", sleepTime) + " seconds.";

		float intensity = (@volatile ? Random.Range(0.5f, 8.0f) : 1.0f);

		targetTD.TakeDamageLite((int)(amount * intensity), damageScope, name, color);

		if(vampiric && dealerTD && dealerTD.gameObject.active)
			dealerTD.TakeDamageLite((int)(amount * intensity * -1), damageScope, name, Zigfrak.game.green);

		if(@volatile)
			item.description += " This damage is highly volatile.";
	}
}
