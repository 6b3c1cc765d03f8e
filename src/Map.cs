/*
 * Toggles the map, but not while paused or in cinema camera mode. If the jump drive port is empty,
 * the best hyperdrive in the inventory is equipped first; jumpRange then takes that drive's range,
 * or 0. On opening with a last target, the system map camera is placed at the target's local x and
 * z times 1000, and the galaxy camera's parent at its world x and z. Jump targets are then
 * refreshed.
 */
using System;
using System.Collections;
using Boo.Lang.Runtime;
using UnityEngine;
using UnityScript.Lang;

[System.Serializable] public class Map:MonoBehaviour{public
Map(){}public virtual void OnKeypress(){if(Time.timeScale==
0){StatusConsole.Write("Can't toggle map while paused.");return
;}Zigfrak game=Zigfrak.game;if(game.cameraController.cameraMode
==CameraMode.Cinema){return;}JumpDrivePort port=Zigfrak.player.
GetComponent<JumpDrivePort>();if(port&&!port.item){Item best=
null;IEnumerator enumerator=UnityRuntimeServices.GetEnumerator(
Zigfrak.playerInventory.slots);while(enumerator.MoveNext()){
// Only a strictly higher quality replaces best, so on a tie the first hyperdrive found is kept.
Item i=(Item)RuntimeServices.Coerce(enumerator.Current,typeof(
Item));if(!i){continue;}if(i.type!=ItemType.Hyperdrive)
{continue;}if(!best){best=i;UnityRuntimeServices.Update(enumerator,
i);}else{if(i.quality>best.quality){best=i;UnityRuntimeServices.
Update(enumerator,i);}}}if(best){Zigfrak.playerInventory.EquipInPort
(best,port.transform);}}PositionManager pos=game.positionManager
;if(port&&port.item){JumpDrive drive=port.item.GetComponent<JumpDrive
>();pos.jumpRange=drive.range;}else{pos.jumpRange=0;}pos.showMap
=!pos.showMap;if(pos.showMap&&pos.lastTarget){float newCamDstX
;newCamDstX=pos.lastTarget.localPosition.x*1000;Vector3 systemCamPos
=pos.systemMapCamera.position;systemCamPos.x
=newCamDstX;pos.systemMapCamera.position
=systemCamPos;float newCamDstZ;newCamDstZ=pos.lastTarget.localPosition
.z*1000;systemCamPos=pos.systemMapCamera.position;systemCamPos.z=newCamDstZ;
// Only x and z are changed for each camera; the height it already had is kept.
pos.systemMapCamera.position=systemCamPos;float newCamPosX;newCamPosX
=pos.lastTarget.position.x;Vector3 galaxyCamPos=pos.galaxyMapCamera.
parent.position;galaxyCamPos.x=newCamPosX;
pos.galaxyMapCamera.parent.position
=galaxyCamPos;float newCamPosZ;newCamPosZ=pos.lastTarget.position.
z;galaxyCamPos=pos.galaxyMapCamera.parent.position;galaxyCamPos.z=newCamPosZ;
// After the map event is thrown, the map position and jump targets are updated; the fader below is
// set to opaque black on every toggle, opening or closing.
pos.galaxyMapCamera.parent.position=galaxyCamPos;Zigfrak.Throw(ZigEvent
.ShowedMap,null,null);pos.SetMapPosition();pos.UpdateJumpTargets
();}if(pos.showMap){pos.UpdateJumpTargets();}if(pos.fader){
pos.fader.color=Color.black;pos.fader.alpha=1.0f;}}public virtual
void Main(){}}
