/*
 * Switches the mouse between Steering Mode, where lockCursor is true, and Cursor Mode. Entering
 * Steering Mode updates this item's description and adds a player effect that names the bound keys
 * for leaving it. Entering Cursor Mode removes and recycles that effect.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class ToggleMouseMode : MonoBehaviour {
    public static bool lockCursor = true;

	// Cache ourselves:	
	private Item item;
	private Item effect;

	private static string effectName = "Mouse Steering Mode";
	
	//==============================//

	public void Awake() {
		item = GetComponent<Item>();
		// The flag is set to true and then toggled, so every Awake leaves the mouse in Cursor Mode
		// with the matching description.
		lockCursor = true;
		OnKeypress();
	}

	
	public void OnKeypress() {
        lockCursor = !lockCursor;
        if (lockCursor) {
            item.description = "Switch mouse to Cursor Mode.\n\nMouse is currently in Steering Mode.";
            if (Zigfrak.game && Zigfrak.playerInventory) {
                // A new effect is applied only when none is held, or the held one is inactive or
                // renamed, so effects do not stack.
                if (!effect || !effect.gameObject.active || effect.name != effectName) {
					var keys = new List<string>();
					string keyString = null;

					// A key code of 0 counts as unbound; with neither key bound, the effect's
					// description stays null.
					if (InputManager.commandKeys.ContainsKey(this.name) && InputManager.commandKeys[this.name] != 0) {
            			keys.Add("«"+InputManager.commandKeys[this.name]+"»");
					}	
					if (InputManager.altCommandKeys.ContainsKey(this.name) && InputManager.altCommandKeys[this.name] != 0) {
            			keys.Add("«"+InputManager.altCommandKeys[this.name]+"»");
					}	
					if (keys.Count > 0) {
						keyString = "Press " + string.Join(" or ", keys.ToArray()) + " to switch to Cursor Mode.";
					}
					effect = Zigfrak.game.genericEffect.ApplyEffect(Zigfrak.playerInventory, 0f, effectName);
                	effect.isDebuff = false;
					effect.image = item.image;
					effect.description = keyString;
                }
            }
        }
        else {
            item.description = "Switch mouse to Steering Mode.\n\nMouse is currently in Cursor Mode.";
            if (effect) {
                if (Zigfrak.playerInventory) {
                    Zigfrak.playerInventory.effects.Remove(effect);
                }	
                effect.Recycle();
                effect = null;
            }	
        }
	}
}
