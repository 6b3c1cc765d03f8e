/*
 * Makes the item's owner ship knock politely on the player's dock on a slow timer. Every interval
 * seconds the coroutine runs the knock step, which does nothing while the player's dock is in any
 * docking state or the owner is missing or inactive. A non-aggressive knocker stops at the first
 * check after it has knocked. An aggressive one keeps knocking until the Docked handler sees its
 * owner dock with the player and clears aggressive.
 */
using UnityEngine;

public class FriendlyKnock : MonoBehaviour
{
	public bool aggressive;
	public float interval;
	
	private Item item;
	private bool knocked;
	private float knockTimer;
	private bool wasAggressive;
	
	//----------------------------
	public FriendlyKnock()
	{
		interval = 4.0f;
	}
	//----------------------------
	public virtual void ResetStates ()
	{
		knocked = false;
		knockTimer = Time.time + interval;
		// Restores the aggression saved in Awake, so Awake must store wasAggressive before calling
		// this.
		aggressive = wasAggressive;
	}
	//----------------------------
	public virtual void Awake ()
	{
		wasAggressive = aggressive;
		item = GetComponent(typeof(Item)) as Item;
		ResetStates();
		Zigfrak.Sub(ZigEvent.Docked, gameObject);
	}
	//----------------------------
	public virtual void OnEvent (RegistrarEvent @event)
	{
		if (!aggressive) return;
		if (@event.eventName != ZigEvent.Docked) return;
		if (!item.owner || !item.owner.gameObject.active) return;
		if (!@event.obj1) return;
		GameObject dockedObject = @event.obj1;
		if(dockedObject != item.owner.gameObject) return;
		CombatUnit cu = item.owner.GetComponent(typeof(CombatUnit)) as CombatUnit;
		if (!cu) return;
		// Only docking aimed at the player ends the aggression; docking with anything else leaves
		// the ship knocking.
		if (cu.ta.dockingTarget != Zigfrak.player) return;
		aggressive = false;	// set this last since it will depend on this state going directly to — ahem — SlowUpdate()
	}
	//----------------------------
	public virtual void OnEnable ()
	{
		StartCoroutine(SlowUpdate());
	}
	//----------------------------
	System.Collections.IEnumerator SlowUpdate ()
	{
		while (true)
		{
			yield return new WaitForSeconds(interval);
			// With interval 4 and aggressive false, the first knock comes at 4 seconds and the
			// loop ends at the 8-second check.
			if (knocked && !aggressive) yield break;
			_SlowUpdate();
		}
	}
	//----------------------------
	void _SlowUpdate () 
	{
		if (Zigfrak.playerDock && Zigfrak.playerDock.dockingState != DockingState.None) return;
		if (!item.owner || !item.owner.gameObject.active) return;
		CombatUnit ownerCU = item.owner.GetComponent(typeof(CombatUnit)) as CombatUnit;
		if (!ownerCU) return;
		ownerCU.dock.KnockPolitely();
		knocked = true;
	}
}
