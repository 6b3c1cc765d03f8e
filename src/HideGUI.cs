/*
 * Toggles the global hideGUI flag on each key press.
 */
using UnityEngine;

[System.Serializable]
public class
HideGUI:MonoBehaviour{public HideGUI(){}public virtual void OnKeypress(
){Zigfrak.hideGUI=!Zigfrak.hideGUI;}public virtual void Main(
){}}
