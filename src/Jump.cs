/*
 * Starts an FTL jump to the position manager's jump target. Engage unpauses and clears any pending
 * mission, then stops at the first check that fails: no player, a jump in progress, no target, a
 * scenario block, no drive port, no drive, cooldown, or a disabled unit. On success the drive's
 * range goes to jumpRange and doJump is set.
 */
using UnityEngine;

[System.Serializable]
public class
Jump:MonoBehaviour{public Jump(){}public virtual void OnKeypress
(){Engage();}public static void Engage(){if(Time.timeScale==0
){Zigfrak.ResumeGame();}InventoryUI.SetPendingMission(null);Zigfrak
game=Zigfrak.game;if(!Zigfrak.player){return;}if(game.positionManager.
IsJumping()){return;}Transform target=game.positionManager.JumpTarget
();if(!target){StatusConsole.Write("Jump failed: No navigation target selected"
);}else{if(PositionManager.BlockedByScenario(target.name)){return;
}JumpDrivePort port=Zigfrak.player.GetComponent<JumpDrivePort>();
if(!port){StatusConsole.Write("Jump failed: No FTL circuit found"
);}else{if(!port.item){StatusConsole.Write("Jump failed: No FTL drive equipped"
);}else{if(!port.item.IsCooldownOver()){string timeRemaining
=InventoryUI.TimeRemainingLabel(port.item.CooldownRemaining())
;StatusConsole.Write("Jump failed: FTL drive cooling down ("
+timeRemaining+")");}else{Dock
dock=Zigfrak.playerDock;if(dock.dockingState==DockingState.Docked
){dock.SetUndocked();}if(Zigfrak.playerTD.IsUnitDisabled()){
// A docked ship is already undocked at this point, even when being disabled then refuses the jump.
StatusConsole.Write("You can't jump while disabled!");}else
{JumpDrive drive=port.item.GetComponent<JumpDrive>();game.positionManager.
jumpRange=drive.range;game.positionManager.doJump=true;}}}}
}}public virtual void Main(){}}
