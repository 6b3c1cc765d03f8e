/*
 * Handles the cancel key by working down a priority chain of UI and game states. The first state
 * that applies handles the press and sets gotoNext, so every later check is skipped. The order
 * matters: overlays and panels close before the map, the map before unpausing, and targets are
 * cleared before the game is paused. Pausing happens only when nothing else claimed the press.
 */
using System;
using UnityEngine;

[Serializable]
public class Cancel : MonoBehaviour {

	public virtual void OnKeypress () {
		bool gotoNext = false;
		Zigfrak game = Zigfrak.game;
		Transform player = Zigfrak.player;
		
		if (!player)
			return;
		
		TargetAcquire ta = Zigfrak.playerTA;
		PositionManager pm = game.positionManager;
		CameraController cc = game.cameraController;
		Inventory inv = Zigfrak.playerInventory;
		
		// Cutscenes and location text use up the press without changing anything here.
		if (CutScene.current || LocationText.current)
			gotoNext = true;
		
		if (!gotoNext && InventoryUI.pendingTemplate) {
			gotoNext = true;
			InventoryUI.unsetPendingTemplate = true;
		}
			
		if (!gotoNext && inv)
			if (inv.drawInventory || inv.drawEquipped || inv.drawTemplates || inv.pendingItem || inv.modifyItem || inv.useItem || InventoryUI.GetPendingMission() || InventoryUI.GetInspectMission() || InventoryUI.drawCommands || Options.drawGUI) {
				gotoNext = true;
				inv.drawInventory = false;
				inv.drawEquipped = false;
				inv.drawTemplates = false;
				inv.pendingItem = null;
				inv.modifyItem = null;
				inv.useItem = null;
				InventoryUI.SetPendingMission (null);
				InventoryUI.SetInspectMission (null);
				InventoryUI.drawCommands = false;
				Options.drawGUI = false;
			}
		
		if (!gotoNext && pm.showMap) {
			if (pm.JumpTarget()) {
				pm.SetJumpTarget (null);
				pm.zoomLevel = 0;
				pm.SaveStartVars ();
				pm.doRefreshTargets = true;
			}
			else
				pm.showMap = false;
			
			gotoNext = true;
		}
		
		if (!gotoNext && Time.timeScale == 0) {
			gotoNext = true;
			Zigfrak.ResumeGame ();
		}
		
		if (!gotoNext && cc.target) {
			// A running target-order display is expired first, so a second press is needed to drop
			// the targets.
			if (Time.time < TargetAcquire.drawTargetOrderTimer) {
				TargetAcquire.drawTargetOrderTimer = Time.time;
				gotoNext = true;
			}
			
			if (!gotoNext)
				if (ta.target || ta.combatTarget) {
					ta.target = null;
					ta.combatTarget = null;
					gotoNext = true;
				}
		}
		
		if (!gotoNext && Time.timeScale == 1) {
			gotoNext = true;
			Zigfrak.PauseGame ();
		}
	}
}
