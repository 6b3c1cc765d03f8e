/*
 * Toggles SaveGame's GUI and turns off the inventory objectives display.
 */
using UnityEngine;

[System.Serializable]
public class
Save:MonoBehaviour{public Save(){}public virtual void OnKeypress
(){SaveGame.drawGUI=!SaveGame.drawGUI;Zigfrak.playerInventory.drawObjectives
=false;}public virtual void Main(){}}
