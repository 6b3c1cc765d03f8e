/*
 * Toggles between player and cinema camera modes, hiding the player ship and unpausing the game in
 * either direction.
 */
using System;
using UnityEngine;

[Serializable]
public class CinemaMode : MonoBehaviour {
	/// <summary>
	/// Set only while in cinema mode, so LateUpdate lets Escape switch back.
	/// </summary>
	private bool on;
	
	public virtual void OnKeypress () {
		CameraModeToggler toggler = CameraModeToggler.current;
		CameraController cc = Zigfrak.game.cameraController;
		
		if (cc.cameraMode == CameraMode.Player) {
			cc.target = null;
			cc.targetOfTarget = null;
			toggler.SetToCinema ();
			Zigfrak.player.gameObject.SetActiveRecursively (false);
			Zigfrak.ResumeGame ();
			on = true;
		}
		else {
			Zigfrak.player.gameObject.SetActiveRecursively (true);
			toggler.SetToPlayer ();
			Zigfrak.ResumeGame ();
			on = false;
		}
	}
	
	public virtual void LateUpdate () {
		if (!on)
			return;
		
		if (Input.GetKeyDown (KeyCode.Escape)) {
			OnKeypress ();
		}
	}
}
