/*
 * Flips ControlTarget.invertY on each press and reports the new mode on the status console.
 */
using UnityEngine;

[System.Serializable] public class InvertY:MonoBehaviour{public
InvertY(){}public virtual void OnKeypress(){ControlTarget.
invertY=!ControlTarget.invertY;if(ControlTarget.invertY){StatusConsole.
Write("Y-axis input switched to stick mode (inverted)");}else{
StatusConsole.Write("Y-axis input switched back to normal");
}}public virtual void Main(){}}
