/*
 * Plays the mouse-over beep and moves the player's targeting to the next target; it does nothing
 * if the player has no targeting component.
 */
using UnityEngine;

[System.Serializable]
public class
NextTarget:MonoBehaviour{public NextTarget(){}public virtual void OnKeypress
(){if(!Zigfrak.playerTA){return;}Zigfrak.game.cameraController
.audio.PlayOneShot(Zigfrak.game.mouseOverBeep);Zigfrak.playerTA
.NextTarget();}public virtual void Main(){}}
