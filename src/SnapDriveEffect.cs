/*
 * Performs a snap drive jump when this item is used, unless a listed mission is active, the player
 * is docked, or a scenario is running. Every refusal and failure calls ClearLastUsedTime on the
 * item. The destination name comes from the saved home keys, a fixed name, or the position
 * manager's jump target. The jump goes to targetGalaxy, or to the current galaxy when that is
 * None, and a successful jump adds a cooldown effect to the player's inventory.
 */
using UnityEngine;

public class SnapDriveEffect : MonoBehaviour
{
	public SnapDriveBehavior behavior;
	public GalaxyName targetGalaxy;
	public string fixedTargetName;
	public Mission[] disableDuringMissions;
	
	private Item item;
	
	//----
	public SnapDriveEffect ()
	{
        behavior = SnapDriveBehavior.JumpTarget;
        targetGalaxy = GalaxyName.None;
	}
	//-
	public virtual void Awake ()
	{
		item = GetComponent(typeof(Item)) as Item;
		Zigfrak.Sub(ZigEvent.UsedItem, gameObject);
	}
	//-
	public virtual void OnEvent (RegistrarEvent @event)
	{
		if (!@event.obj1 || @event.obj1 != gameObject) return;
		if (@event.eventName != ZigEvent.UsedItem) return;
		Jump();
	}
	
	void Jump ()
	{
		if (disableDuringMissions != null && disableDuringMissions.Length > 0)
		{
			foreach (Mission m in disableDuringMissions)
			{
				if (Inventory.IsPlayerOnMission(m))
				{
					StatusConsole.Write("You can't use your snap drive right now.", Zigfrak.game.yellow);
					item.ClearLastUsedTime();
					return;
				}
			}
		}
		
		// Make sure we don't have a mission scenario or
		// that we're not currently landed.
		if (Zigfrak.playerDock.dockingState != DockingState.None)
		{
			StatusConsole.Write("Can't use snap drive while docked.", Zigfrak.game.yellow);
			item.ClearLastUsedTime();
		}
		else if (Mission.scenario)
		{
			StatusConsole.Write("You can't jump during a scenario!");
			item.ClearLastUsedTime();
		}
		else
		{
			PositionManager pm = PositionManager.current;
			string output = string.Empty;
	
			switch (behavior)
			{
				case SnapDriveBehavior.Home:
					string key = "player." + Zigfrak.currentSlot + ".snapHomeGalaxy";
					// Home overwrites targetGalaxy with the saved galaxy, and the field keeps it
					// for later jumps. With no saved name, output stays empty and the jump fails
					// with no target.
					if (PlayerPrefs.HasKey(key)) targetGalaxy = (GalaxyName)PlayerPrefs.GetInt(key);
					string key2 = "player." + Zigfrak.currentSlot + ".snapHome";
					if (PlayerPrefs.HasKey(key2)) output = PlayerPrefs.GetString(key2);
					break;
				case SnapDriveBehavior.Fixed:
					output = fixedTargetName;
					break;
				default:
					Transform jumpTarget = pm.JumpTarget();
					if (jumpTarget) output = jumpTarget.name;
					break;
			}
			// An empty destination reports no target; a destination equal to the current
			// lastTarget reports that the player is already there.
			if (output != string.Empty)
			if (output != pm.lastTarget.name)
			{
				GalaxyName galaxy;
				if (targetGalaxy == GalaxyName.None) galaxy = Zigfrak.currentGalaxy;
				else galaxy = this.targetGalaxy;
				PositionManager.JumpToTarget(galaxy, output);
				// The effect lasts for the item's remaining cooldown and reuses its image, showing
				// the cooldown as a non-debuff effect.
				Item effectItem = Zigfrak.game.genericEffect.ApplyEffect(Zigfrak.playerInventory, item.CooldownRemaining(),"Cooldown: " + name);
				effectItem.description = string.Empty;
				effectItem.timeToLive = item.CooldownRemaining();
				effectItem.isDebuff = false;
				effectItem.image = item.image;
			}
			else
			{
				StatusConsole.Write("Jump failed: You are already there!", Zigfrak.game.red);
				item.ClearLastUsedTime();
			}
			else
			{
				StatusConsole.Write(name + " failed: No jump target found", Zigfrak.game.red);
				item.ClearLastUsedTime();
			}
		}
	}
}
