/*
 * Toggles the player's objectives panel, unhides the GUI when it opens, and closes the save game
 * GUI on every press.
 */
using UnityEngine;

[System.Serializable]
public class ShowMissions : MonoBehaviour {

	//==============================//
	
	public void OnKeypress() {
		var zf = Zigfrak.game;
		var player = Zigfrak.player;
		if (!player)
			return;
		Zigfrak.playerInventory.drawObjectives = !Zigfrak.playerInventory.drawObjectives;
		if (Zigfrak.playerInventory.drawObjectives)
			Zigfrak.hideGUI = false;
        SaveGame.drawGUI = false;
	}
}
