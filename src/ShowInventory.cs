/*
 * Handles a key press that toggles one of the player's inventory panels, chosen in the Inspector,
 * and plays a sound. It does nothing during a cut scene. Any location caption is dismissed first,
 * which restores the full-screen camera and clears the fader.
 */
using UnityEngine;

[System.Serializable]
public class ShowInventory : MonoBehaviour {
	// Set in the Inspector:
	public ShowInventoryType showInventoryType;
	public EquippedContext equippedContext = EquippedContext.Weapons;

	//==============================//
	
	public void OnKeypress() {
		if (!Zigfrak.player)
			return;
		
		var zf = Zigfrak.game;

		if (CutScene.current) {
			return;
		}	
		
		if (LocationText.current) {
			Zigfrak.game.mainCamera.rect = new Rect(0f, 0f, 1f, 1f);
			Zigfrak.game.positionManager.fader.alpha = 0;
			Destroy(LocationText.current.gameObject);
		}

        switch (showInventoryType) {
            case ShowInventoryType.Player:
			    // The equipped panel follows the main inventory; opening pauses the game unless
			    // the map is showing, and closing resumes it.
			    Zigfrak.playerInventory.drawInventory = !Zigfrak.playerInventory.drawInventory;
			    Zigfrak.playerInventory.drawEquipped = Zigfrak.playerInventory.drawInventory;
			    if (Zigfrak.playerInventory.drawInventory)
			        Zigfrak.hideGUI = false;
			    zf.cameraController.audio.PlayOneShot(zf.undockSound);
			    if (Zigfrak.playerInventory.drawInventory && !zf.positionManager.showMap)
			        Zigfrak.PauseGame();
			    else
				    Zigfrak.ResumeGame();
			    break;
            case ShowInventoryType.Equipped:
			    // A key for a different equipped context switches to that context and keeps the
			    // panel open; the same context toggles the panel.
			    if (equippedContext != InventoryUI.equippedContext)
				    Zigfrak.playerInventory.drawEquipped = true;
			    else
			       Zigfrak.playerInventory.drawEquipped = !Zigfrak.playerInventory.drawEquipped;
			    InventoryUI.equippedContext = equippedContext;
			    zf.cameraController.audio.PlayOneShot(zf.undockSound);
                break;
            case ShowInventoryType.Templates:
			    Zigfrak.playerInventory.drawTemplates = !Zigfrak.playerInventory.drawTemplates;
			    zf.cameraController.audio.PlayOneShot(zf.actionSound);
                break;
        }
	}
}
