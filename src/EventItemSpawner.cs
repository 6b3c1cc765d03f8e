/*
 * Gives the player a pending mission or a spawned item when a subscribed event arrives. Awake
 * subscribes this object for eventName if subscribe is set. OnEvent then checks the event's two
 * targets, the required mission and the player's inventory before acting.
 */
using UnityEngine;

[System.Serializable]
public class EventItemSpawner : MonoBehaviour {
	public bool 				subscribe = true;
	public ZigEvent 			eventName;
	public Mission mission;
	public GameObject requireTarget;
	public Item					spawnItem;
	public bool queuePendingMission;
	private Item				item;
	public string requireTargetName;
	public string requireSecondTargetName;
	public bool requireExactTarget = false;
	// Use this for initialization
	public virtual void Awake () {
		item = GetComponent<Item>();
		if (subscribe)
			Zigfrak.Sub(eventName, this.gameObject);
	}
	
	public virtual void OnEvent (RegistrarEvent e) {
		if (e.eventName != eventName)
			return;
		GameObject target = null;
		if (e.obj1)
			target = e.obj1;
			
		if (!string.IsNullOrEmpty(requireSecondTargetName))
		{
			if (!e.obj2)
				return;
			GameObject sndTarget = e.obj2;
			if (!sndTarget || sndTarget.name != requireSecondTargetName)
				return;
				
		}
		// With no first target, the event passes only when no exact match is required and a
		// required target object and a non-empty required name are not both set.
		if (!target)
		{
			if (requireExactTarget)
				return;
			if (requireTarget != null && requireTargetName != string.Empty)
				return;
		}
		else
		{
			// Reject if we had a explicit target that we didn't match
			if (requireExactTarget && requireTarget != null && target != requireTarget)
				return;
			// An exact match with no required target object means the target must be this
			// spawner's own object.
			if (requireExactTarget && requireTarget == null && target != this.gameObject)
				return;
			// Reject if target has a different name
			if (!requireExactTarget && requireTarget != null && target.name != requireTarget.name)
				return;
			if (!requireExactTarget && requireTarget == null && requireTargetName != string.Empty && target.name != requireTargetName)
				return;
		}
		Inventory inventory = Zigfrak.playerInventory;
		if (!inventory)
		{
			// Without a player inventory, the spawner destroys its own object instead of acting.
			Destroy(this.gameObject);
			return;
		}
		if (mission != null && !Inventory.IsPlayerOnMission(mission))
			return;
		// A queued mission is skipped if the player already holds one of the same name, or if it
		// is non-repeatable and already in the kill-count mission history.
		if (queuePendingMission)
		{
			var item_mission = spawnItem.GetComponent("Mission") as Mission;
			foreach (Mission old_mission in inventory.missions)
			{
				if (!old_mission)
					continue;
				if (old_mission.name == item_mission.name)
					return;
			}
			if (!item_mission.isRepeatable)
			{
				KillCount playerKc = Zigfrak.playerKC;
				if (playerKc && playerKc.missionHistory.ContainsKey(item_mission.name))
					return;
			}
			
			InventoryUI.SetPendingMission(item_mission);
		}
		else if (spawnItem && !inventory.HaveLimitForItem(spawnItem))
		{
			// The spawned copy takes the template's name, and it is recycled if the inventory
			// refuses it.
			var item = Item.Spawn(spawnItem.name);
			item.name = spawnItem.name;
			if (!inventory.AddItem(item))
				item.Recycle();
		}
	}
}
