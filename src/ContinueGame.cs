/*
 * Handles player death: a coroutine recycles active effects, hides the player, damages equipped
 * gear and takes credits and experience, then sets two static timers that LateUpdate polls to
 * switch the camera and respawn the player.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ContinueGame : MonoBehaviour
{
	public GUISkin skin;

	public bool drawGUI;
	public bool didSubscribe;

	/// <summary>
	/// Static so that the coroutine, run on Zigfrak.game, can set timers that any ContinueGame
	/// instance acts on in LateUpdate; zero means nothing is pending.
	/// </summary>
	private static CameraModeToggler toggler;
	private static float respawnTime;
	private static float cameraTime;

	public virtual void LateUpdate()
	{
		// The camera branch runs before the respawn branch, and the 2.5 s gap between the timers
		// puts the respawn on a later frame.
		if (cameraTime > 0 && Time.time > cameraTime) {
			if (!toggler)
				toggler = CameraModeToggler.current;
			toggler.SetToCinema();
			cameraTime = 0;
		}
		else if (respawnTime > 0 && Time.time > respawnTime) {
			Zigfrak.player.position = new Vector3(5, 5, -25000);
			Zigfrak.player.gameObject.SetActiveRecursively(true);
			Zigfrak.game.positionManager.fader.alpha = 1;
			Zigfrak.game.positionManager.fader.color = Color.black;
			Zigfrak.Throw(ZigEvent.Spawned, Zigfrak.player.gameObject, null);
			respawnTime = 0;
		}
	}

	public static void OnDeath()
	{
		Zigfrak.game.StartCoroutine(_OnDeath());
	}

	public static IEnumerator _OnDeath()
	{
		Inventory inv = Zigfrak.playerInventory;
		// Effects already parented to the recycler are skipped and the rest are recycled, then the
		// list is cleared.
		foreach (Item effect in new List<Item>(inv.effects)) {
			if (effect == null)
				continue;
			if (effect.transform.parent == ItemRecycler.current.transform)
				continue;
			effect.Recycle();
		}
		inv.effects.Clear();

		Zigfrak.player.gameObject.SetActiveRecursively(false);
		Zigfrak.playerTD.ResetStates();

		float duraHit;
		foreach (Item item in inv.equippedInventory.Slots()) {
			if (item == null || !item.persistent || item.maxDurability == 0)
				continue;
			if (item.type != ItemType.Engine
			&& item.type != ItemType.Weapon
			&& item.type != ItemType.Shield)
				continue;
			// Each death costs 10% of max durability. With a max of 200 the loss is 20, so an item
			// at 15 drops to -5 and is destroyed.
			duraHit = item.maxDurability * .1f;
			item.durability -= duraHit;
			if (item.durability <= 0) {
				SubtitleConsole.Write("Your " + item.name + " was destroyed!", Zigfrak.game.red);
				inv.Unequip(item);
				inv.RemoveItem(item);
				item.Recycle();
			}
			yield return null;
		}
		SubtitleConsole.Write("Your equipped items suffer a 10% durability loss.", Zigfrak.game.orange);

		int tradeCredits = Zigfrak.playerKC.GetCurrency(CurrencyType.Trade);
		// This is 2.5% of trade credits, capped at 100000, so 50000 credits loses 1250. Below 40
		// credits the cast yields zero and nothing is deducted.
		int loseTradeCredits = (int)Mathf.Clamp(tradeCredits * .025f, 0, 100000);
		if (loseTradeCredits != 0) {
			Zigfrak.playerKC.DeductCurrency(CurrencyType.Trade, loseTradeCredits);
			SubtitleConsole.Write("Death Penalty: " + TargetAcquireUI.ShortNumber(loseTradeCredits) + " Trade Credits", Zigfrak.game.red);
		}

		int experience = Zigfrak.playerKC.GetMetric(Metric.Experience);
		int loseExperience = (int)(experience * .025f);
		if (loseExperience != 0) {
			Zigfrak.playerKC.SetMetric(Metric.Experience, experience - loseExperience);
			SubtitleConsole.Write("Death Penalty: " + TargetAcquireUI.ShortNumber(loseExperience) + " Experience Points", Zigfrak.game.red);
		}

		yield return new WaitForSeconds(5);

		// Both times count from after the 5 s wait, so the camera switches about 7.5 s after death
		// and the respawn comes about 10 s after.
		cameraTime = Time.time + 2.5f;
		respawnTime = Time.time + 5;
	}
}
