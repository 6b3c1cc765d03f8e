/*
 * Sets cursor visibility every frame by testing conditions in a fixed order where the first match
 * wins: no game, docked or confirming, paused, or map shown shows it; jumping, dragging, mouse
 * steering, cinema camera or a location text hides it; otherwise it shows.
 */
using System;
using UnityEngine;
[System.Serializable]
public class HideCursor : MonoBehaviour {
public 	void Update () {
	if (!Zigfrak.game) {
		Screen.showCursor = true;
		return;
	}
	if (Zigfrak.playerDock && (Zigfrak.playerDock.dockingState == DockingState.Docked || Zigfrak.playerDock.dockingState == DockingState.Confirming)) {
		Screen.showCursor = true;
		return;
	}
	if (Time.timeScale == 0) {
		Screen.showCursor = true;
		return;
	}
	if (PositionManager.current.showMap) {
		Screen.showCursor = true;
		return;
	}
	if (PositionManager.current.IsJumping()) {
		Screen.showCursor = false;
		return;
	}
	if (InventoryUI.isDragging) {
		Screen.showCursor = false;
		return;
	}
	if (CameraController.useMouseSteering) {
		Screen.showCursor = false;
		return;
	}
	if (Zigfrak.game.cameraController.cameraMode == CameraMode.Cinema) {
		Screen.showCursor = false;
		return;
	}
	if (LocationText.current) {
		Screen.showCursor = false;
		return;
	}
	Screen.showCursor = true;
}}
