using System;
using System.Text.RegularExpressions;
using UnityEngine;

/// <summary>
/// A pooled loot object that carries one Item; while the player is within radius it is pulled in,
/// and on contact the item is applied, stored or turned into credits before the pickup returns to
/// the pool.
/// </summary>
[Serializable]
public class Pickup : MonoBehaviour
{
	public Item item;
	public Mission isLootForMission;
	public AudioClip sound;
	public Beam beam; // points at the player while the pickup is being pulled in
	public int radius = 5000; // how far away it's aware of the player
	public bool tractorable = true;

	private static float nextSound; // prevent sound spam
	private float rescanTime; // how often we should rescan the player position for pickup proximity
	private float distance; // cached distance between pickup and player, refreshed once per rescan

	private string originalName; // original pickup name
	private bool isQuitting; // set this when the game is shutting down to prevent spamming the recycler with disabled gameObjects
	private bool isDestroying; // set this when the item is destroyed

	public virtual void OnTriggerEnter(Collider collider) // player hit a good (pickup) object
	{
		if (!tractorable) return;
		HandleCollision(collider.transform);
	}

	public virtual void OnCollisionEnter(Collision collision) // player hit a good (pickup) object
	{
		if (!tractorable) return;
		HandleCollision(collision.transform);
	}

	public virtual void Awake()
	{
		// The name of the pickup (i.e. powerup_energy), regardless of a (clone) suffix
		originalName = Regex.Replace(this.name, @"\(Clone\)$", string.Empty);

		// make sure no stale states breach into recycling
		ResetStates();
	}

	public virtual void ResetStates()
	{
		if (item) {
			item.Recycle(); // in case we compare object pool count to actual item count, we decrement the count
			item = null;
		}

		isLootForMission = null;
	}

	public virtual void OnApplicationQuit()
	{
		isQuitting = true;
	}

	public virtual void OnDestroy()
	{
		isDestroying = true;
	}

	public virtual void OnDisable()
	{
		// Shutdown and destruction skip this cleanup so the recycler is not handed objects that
		// are going away.
		if (isQuitting || isDestroying) return;

		// don't stay on the pickup pile
		TargetAcquire.RemovePickup(this);

		// don't let stale state info remain on the pickup when spawned again
		if (this.gameObject == null) return; // this can happen when the game is ending
		// Pooled copies are renamed to the item on spawn, so the prefab name has to be put back
		// before reuse.
		this.name = originalName; // if we're not spawned, revert to pickup.prefab name

		if (item) {
			item.Recycle(); // in case we compare object pool count to actual item count, we decrement the count
			item = null;
		}
	}

	public virtual void OnEnable()
	{
		TargetAcquire.AddPickup(this);
	}

	public static Transform Spawn(Item thisItem, Vector3 thisPos)
	{
		if (!thisItem) {
			Debug.LogError("BUG: Pickup.Spawn() called, but item is null");
			return null;
		}

		// A null return means nothing was spawned; callers must handle it.
		if (!thisItem.pickupContainer) return null; // this can happen in the loot blueprint when it has empty item field/index values

		// spawn by the item's original name when it has one
		string iname = thisItem.originalName != string.Empty ? thisItem.originalName : thisItem.name;

		Item item = null;

		// An item that is already instantiated is reused as is, so its mutated values are not
		// rolled a second time.
		if (thisItem.IsInstantiated()) {
			item = thisItem; // was already copied with .Mutate() so spawn it as is
		} else {
			item = Item.Spawn(iname);
			item.Mutate(); // randomize all qualities, any genetic inheritance, and quantity values; this normalizes powerups and items spawned in blueprint
		}

		// spawn the prefab that we use to pickup the loot item
		Transform t = Recycler.Activate(thisItem.pickupContainer, thisPos, Quaternion.identity);

		// Only federated and trade currency get the green border and a generic "Credits" name;
		// every other item keeps its own name.
		if (item.type == ItemType.Currency && (item.currencyType == CurrencyType.Federated || item.currencyType == CurrencyType.Trade)) {
			item.borderColor = Zigfrak.game.green;
			t.name = item.currencyType + " Credits";
		} else {
			t.name = item.name;
		}

		if (t.renderer) t.renderer.material.color = item.TintColor();

		t.parent = Gunner.projectiles;
		t.localScale = thisItem.pickupContainer.localScale;
		// The item rides along as a child of the container, so recycling the container also moves
		// the item.
		item.transform.parent = t; // the object containing only item info
		item.transform.localPosition = Vector3.zero;

		Pickup pickup = t.GetComponent<Pickup>();
		if (!pickup) {
			Debug.LogError("BUG: " + item.name + " spawned a pickup which has no Pickup component", t);
			return null;
		}

		pickup.item = item;
		// Loot is spawned as a solid collider, so pickup goes through OnCollisionEnter rather than
		// the trigger path.
		pickup.collider.isTrigger = false;

		// check to see if this pickup is for a runtime-obtained mission, so we can destroy/recycle it when the mission is completed
		Mission isLootForMission = pickup.isLootForMission; // mission set on the pickup
		// A mission set on the pickup wins over the one set on the item; the same lookup is
		// repeated in HandleCollision, FixedUpdate and OnEvent.
		if (isLootForMission == null) isLootForMission = item.involvesMission; // mission set on the item

		if (isLootForMission != null) {
			// listen for events involving the mission, so we can remove it when the mission is completed, or the player bails early
			Zigfrak.Sub(ZigEvent.CompletedMissionObjectives, pickup.gameObject);
			Zigfrak.Sub(ZigEvent.AbortedMission, pickup.gameObject);
		}

		// allows us to abort missions if they involve time-dependent items
		DestroyOnEvent.Register(t.gameObject, ZigEvent.UsedJumpDrive, DestroyMethod.RecycleObject);

		return t;
	}

	// what does the player do when he picks up a pickup item?
	public virtual bool HandleCollision (Transform t)
	{
		if (!tractorable) return false; // tractorable means it was spawned as loot

		if (!item) return false;

		CombatUnit target = t.GetComponent<CombatUnit>(); // who is interacting with me?
		if (!target) return false; // did not involved combatunit?

		TakeDamage damageTaker = target.td; // how is it on the receiving end, such as explosions?
		// Units that have already exploded cannot collect anything.
		if (damageTaker.Exploded()) return false;

		// A mission set on the pickup wins over the one set on the item.
		Mission isLootForMission = this.isLootForMission;
		if (isLootForMission == null) isLootForMission = item.involvesMission;
		if (isLootForMission) {
			if (t != Zigfrak.player) return false;

			// we don't have the mission yet; delete it
			if (!Inventory.IsPlayerOnMission(isLootForMission)) {
				item.Recycle();
				item = null;

				// delete it right away
				Recycler.Deactivate(this.gameObject);
				return false;
			}
		}

		// did not targeted unit have an inventory?
		Inventory inventory = target.inventory;
		// Vendors and stations never collect loot, even when they have an inventory.
		if (!inventory || inventory.isVendor || target.type == UnitType.Station) return false;

		if (item.type == ItemType.Powerup) {
			// if we're not the player, destroy/recycle pickup, since we can't use it
			if (t != Zigfrak.player) {
				item.Recycle();
				item = null;

				// delete it right away
				Recycler.Deactivate(this.gameObject);
				return false;
			}

			StatusConsole.Write(item.quality + " Powerup!", Color.white, item);
			item.SendMessage("Apply", inventory);

			// powerups are destroyed after applying them; they aren't stored in inventory
			item.Recycle();
			item = null;

			// recycle it
			Recycler.Deactivate(this.gameObject);

		} else { // not a powerup
			// try to add the item to our inventory
			if (inventory.AddItem(item)) { // added it to the inventory
				// The inventory now owns the item, so it is only cleared and not recycled.
				item = null; // only tell recycler not to destroy the object

				// recycle it
				Recycler.Deactivate(this.gameObject);

			} else { // the item could not be added to the inventory; they may not have inventory space, maybe another constraint
				inventory.RewardCreditsInstead(item);
				item.Recycle(); // in case we compare object pool count to actual item count, we decrement the count
				item = null;

				// recycle it
				Recycler.Deactivate(this.gameObject);

			}
		}

		// play the pickup sound (done with .PlayOneShot, so undock doesn't have to be enabled)
		if (t == Zigfrak.player && Time.time > nextSound) { // prevent sound spamming and eventually ear shredding
			Zigfrak.game.cameraController.audio.PlayOneShot(Zigfrak.game.undockSound);
			nextSound = Time.time + 1.25f;
		}

		return true; // we handled the collision
	}

	// is the player within radius of this pickup? if so, pull the pickup toward the player
	public virtual void FixedUpdate()
	{
		// Any pickup whose item has been taken or recycled returns itself to the pool on its next
		// physics step.
		if (item == null) {
			// no item left; return the pickup to the pool
			Recycler.Deactivate(this.gameObject);
		} else {
			if (!tractorable) return; // tractorable means it was spawned as loot
			if (!Zigfrak.player) return;

			// refresh the distance between pickup and player once per rescan
			if (Time.time > rescanTime) {
				distance = Vector3.Distance(this.transform.position, Zigfrak.player.position);
				// Distance is refreshed only once a second, so the beam and pull can lag behind
				// player movement by up to a second.
				rescanTime = Time.time + 1f;
			}

			// player not in radius
			if (distance > radius) {
				// turn pickup beam off if it was on before
				if (beam && beam.target) beam.target = null;
				return;
			}

			// block rogue loot from turning up before real world quest is triggered
			Mission isLootForMission = this.isLootForMission;
			if (isLootForMission == null) isLootForMission = item.involvesMission;

			if (isLootForMission != null) {
				if (!Inventory.IsPlayerOnMission(isLootForMission)) return; // not on mission; do not pull loot
			}

			// A negative explosion force pulls the body toward the player instead of pushing it
			// away.
			rigidbody.AddExplosionForce(-5000f, Zigfrak.player.position, radius); // extra super gravity

			// pickup beam should be pointing at player
			if (beam && beam.target == null) beam.target = Zigfrak.player;
		}
	}

	public virtual void OnEvent(RegistrarEvent @event)
	{
		// perform a null check, in case the event was triggered by something which was going to be destroyed
		if (@event.obj1 == null || item == null) return;

		// scope the event only when it involves the correct mission
		Mission isLootForMission = this.isLootForMission;
		if (isLootForMission == null) isLootForMission = item.involvesMission;

		// not for mission!
		if (isLootForMission == null) return;

		// only react to events about this mission
		if (@event.obj1.name != isLootForMission.name) return;

		switch (@event.eventName) {
			case ZigEvent.CompletedMissionObjectives:
				if (item) item.Recycle();
				item = null;
				Recycler.Deactivate(this.gameObject);
				break;

			case ZigEvent.AbortedMission:
				if (item) item.Recycle();
				item = null;
				Recycler.Deactivate(this.gameObject);
				break;
		}
	}
}
