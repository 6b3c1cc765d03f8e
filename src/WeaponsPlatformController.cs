/*
 * Reacts to two subscribed events. Using this item fires every weapons platform with the same
 * platformTag at the owner's combat target. A destroyed-target event, for a player-owned item
 * still in cooldown, calls ClearLastUsedTime. Both need an owner with a combat unit and the item
 * inside its required area.
 */
using UnityEngine;

//This is the item-side controller for
//the WeaponsPlatform effect, and determines
//when the WeaponsPlatform should fire
public class WeaponsPlatformController : MonoBehaviour
{
	public Item item;
	public string platformTag;
	
	public WeaponsPlatformController ()
	{
        platformTag = string.Empty;
	}

	//----------------------------
	public virtual void Awake ()
	{
		Zigfrak.Sub(ZigEvent.UsedItem, gameObject);
		Zigfrak.Sub(ZigEvent.DestroyedTarget, gameObject);
	}
	//----------------------------
	public virtual void OnEvent (RegistrarEvent @event)
	{
		if (!item || !item.owner || !item.ownerInventory || !item.ownerInventory.combatUnit) return;	// just in case
		if (!item.InRequiredArea()) return;
        // This branch does not check which object the event names, so any DestroyedTarget event
        // counts.
        if (item.owner == Zigfrak.player && @event.eventName == ZigEvent.DestroyedTarget && !item.IsCooldownOver()) item.ClearLastUsedTime();
        else
        {
            CombatUnit myCU = item.ownerInventory.combatUnit;
            Transform combatTarget = myCU.ta.combatTarget;
            
            // Other events, a UsedItem event from another object, or a missing combat target all
            // end with no effect and no message.
            if (combatTarget && @event.eventName == ZigEvent.UsedItem)
            {
                if (!@event.obj1) return;
                GameObject cb = @event.obj1;
                if (cb != gameObject) return;
                if (WeaponsPlatform.FireOnTarget(combatTarget, platformTag))
                {
                    // Set target to reset combatTimer to current time:
                    myCU.ta.combatTimer = Time.time;
                    // The cooldown starts only when at least one platform engaged; a failure just
                    // reports to the player.
                    item.SetLastUsedTime();
                    TakeDamage td = combatTarget.GetComponent(typeof(TakeDamage)) as TakeDamage;
                    TargetAcquire tA = combatTarget.GetComponent(typeof(TargetAcquire)) as TargetAcquire;
                    // Credits the owner as the source of 1 point of hate on the target.
                    TakeDamage.AddHateFromSource(tA, myCU.ta, myCU.td, item.owner, 1);
                    if (item.owner == Zigfrak.player) SubtitleConsole.Write("Orbital Weapons Platform: Engaged");
                }
                else if (item.owner == Zigfrak.player) SubtitleConsole.Write("Failed to engage weapons platform");
            }
        }
	}
}
