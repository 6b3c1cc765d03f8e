/*
 * Handles the player's dock and undock key and keeps the docking target consistent every frame.
 * Update turns autopilot off when there is no docking target, and drops the target and target dock
 * once the dock's state has gone back to None. OnKeypress takes the first case that applies: it
 * refuses to undock while held by the other side, undocks unless the scenario forces docking,
 * rejects a target without a Dock, aborts an approach already under way, or else picks the
 * friendly or enemy target by dockingTargetType and calls Knock.
 */
using UnityEngine;

[System.Serializable]
public class
DockingControl:MonoBehaviour{public DockingTargetType
dockingTargetType;public DockingControl(){}public virtual
void Update(){Transform
player=Zigfrak.player;if(!player){return
;}CombatUnit playerUnit=Zigfrak.playerUnit;if(!playerUnit){
// Autopilot is only kept on while a docking target exists.
return;}if(!playerUnit.ta.dockingTarget
&&playerUnit.autopilot.engaged){playerUnit.autopilot.engaged=false;
}else{if(playerUnit.ta.dockingTarget&&playerUnit.dock.dockingState==DockingState.None){
// A docking target whose dock state is None is cleared together with targetDock, so it is not kept
// once the dock is not docking.
playerUnit.ta.dockingTarget=null;playerUnit.dock.targetDock=null;}}}public
virtual void OnKeypress(){if(Time.timeScale==0){return;}
// Each lookup below ends the press quietly if the player, unit, game or dock is missing.
Transform player=Zigfrak.player;if(!player){return;}CombatUnit
playerUnit=Zigfrak.playerUnit;if(!playerUnit){return;}Zigfrak
game=Zigfrak.game;if(!game){return;}Dock dock=playerUnit.dock;
// The map is closed before any docking action or message.
if(!dock){return;}if(game.positionManager.showMap){game.positionManager.showMap=false;
}if(dock.dockingState==DockingState.Docked
&&dock.isSlave
&&Zigfrak.playerTA.dockingTarget!=null){StatusConsole.Write(Zigfrak.playerTA.dockingTarget.name
+" won't let you undock right now.",Zigfrak.game.yellow);}
else{if(dock.dockingState==DockingState.
Docked&&!dock.isSlave){if(Mission.scenario&&Mission.scenario.forceDocking
){StatusConsole.Write("Undocking is prevented by this scenario."
,Zigfrak.game.red);}else{StatusConsole.Write("Docking clamps released."
,Zigfrak.game.green);dock.SetUndocked();}}else{if(Zigfrak.playerTA.
target&&Zigfrak.playerTA.target.GetComponent(typeof(Dock)
)==null){game.cameraController.audio.PlayOneShot(game.
errorSound);StatusConsole.Write("You may not dock with that target."
,Zigfrak.game.red);}else{if(dock.dockingState!=DockingState.Docked&&dock.ta.dockingTarget
&&!dock.isSlave){game.cameraController.audio.PlayOneShot(game.
errorSound);StatusConsole.Write("Docking sequence aborted."
,Zigfrak.game.red);dock.Nevermind();}else{if(dock.dockingState
!=DockingState.Docked&&(Zigfrak.playerTA.target||Zigfrak.playerTA.combatTarget
)){if(Mission.scenario&&!Mission.scenario.permitDocking){StatusConsole.Write("Docking prevented by current scenario."
,Zigfrak.game.red);}else{switch(dockingTargetType){case DockingTargetType.
Target:{if(!playerUnit.ta.target){StatusConsole.Write("You are not targeting a friendly."
,Zigfrak.game.red);return;}playerUnit.ta.dockingTarget=playerUnit.ta.
target;break;}case DockingTargetType.CombatTarget:{if(!playerUnit.
ta.combatTarget){StatusConsole.Write("You are not targeting an enemy."
,Zigfrak.game.red);return;}playerUnit.ta.dockingTarget=playerUnit.ta.
combatTarget;break;}}if(dock.Knock()){game.cameraController.audio.
PlayOneShot(game.mouseDownBeep);if(playerUnit.autopilot){
// A true result from Knock means the request went through; the unit hierarchy is activated,
// autopilot is engaged and the camera switches to cinema mode.
playerUnit.gameObject.SetActiveRecursively(true);playerUnit.autopilot.
engaged=true
;CameraModeToggler.current.SetToCinema();}}}}else{game.cameraController.
audio.PlayOneShot(game.errorSound);StatusConsole.Write(
"No docking target selected.",Zigfrak.game.yellow);}}}}}}
/// <summary>
/// Main is empty; the component acts only through Update and OnKeypress.
/// </summary>
public virtual void Main(){}}
