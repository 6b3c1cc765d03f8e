/*
 * Toggles the player's autopilot on a key press and shows a subtitle, and each frame colors this
 * item's border orange while engaged and gray otherwise.
 */
using UnityEngine;

[System.Serializable]
public class ToggleAutopilot : MonoBehaviour {
	// Cache ourselves:	
	private Item item;

	//==============================//
	
	public void Awake() {
		item = GetComponent<Item>();
	}
 
 	public void Update () {
		if (!Zigfrak.playerAutopilot) {
			return;
		}	
		var engaged = Zigfrak.playerAutopilot.engaged;
        // Each branch checks the current color first, so the color is written only when the state
        // changes.
        if (engaged && item.borderColor != Zigfrak.game.orange) {
            item.borderColor = Zigfrak.game.orange;
        }	
        else if (!engaged && item.borderColor != Color.gray) {
            item.borderColor = Color.gray;
        }	
	}
	
	public void OnKeypress() {
		var zf = Zigfrak.game;
		var player = Zigfrak.player;
		if (!player)
			return;
		Zigfrak.playerAutopilot.engaged = !Zigfrak.playerAutopilot.engaged;
        if (Zigfrak.playerAutopilot.engaged)
            SubtitleConsole.Write("Autopilot Engaged", zf.green);
        else
            SubtitleConsole.Write("Autopilot Disengaged", zf.red);
	}
}
