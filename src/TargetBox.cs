using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Screen-centred lock box that every 0.5 s collects the targetable ships in view and tints itself
/// by the best reputation among them.
/// </summary>
[System.Serializable]
public class TargetBox : MonoBehaviour {

	public Texture2D tex;
	public Texture2D smallTex;
	public GUISkin mySkin;

	public TakeDamage[] targets;
	Rect box;
	Rect smallBox;
	
	static float defaultAlpha = 0.875f;
	public static float alpha;
	Color fadedColor = Color.gray;
	public Color color = Color.gray;

	/// <summary>
	/// Last TargetBox to wake; a later instance replaces it.
	/// </summary>
	public static TargetBox current;
	Reputation rep;

	public virtual void Awake ()
	{
		current = this;
	}
	
	public virtual void OnGUI () {
		// Runtime check
		if (!Zigfrak.game || !Zigfrak.player)
			return;
			
		// Don't update if unnecessary
		if (Zigfrak.game.cameraController.cameraMode == CameraMode.Cinema)
			return;
		
		// If it's disabled...
		if (Zigfrak.game.positionManager.showMap)
			return;
			
		// Hide when docked
		if (Zigfrak.playerDock.dockingState != DockingState.None)
			return;
		
		// Hide when paused
		if (Time.timeScale == 0) {
			return;
		}
		
		// Hide when asked not to
		if (LocationText.current) {
			return;
		}
		
		GUI.skin = mySkin;
		
		TargetAcquire ta = Zigfrak.playerTA;
	
		// Recalculate color and alpha
		if (ta.ShouldShowStats() || targets != null && targets.Length != 0) {
	
			// Fade to gray if empty
			if (targets == null || targets.Length == 0) {
				// Lerp factor of deltaTime*2 moves the colour about 1/30 of the way per frame at
				// 60 fps, so changes ease in over roughly half a second.
				color = Color.Lerp(color, fadedColor, Time.deltaTime * 2);
			// Replace color based on reputation
			} else if (rep == Reputation.Friendly) {
				color = Color.Lerp(color, Zigfrak.game.green, Time.deltaTime * 2);
			} else if (rep == Reputation.Hated) {
				color = Color.Lerp(color, Zigfrak.game.red, Time.deltaTime * 2);
			} else {
				color = Color.Lerp(color, Color.white, Time.deltaTime * 2);
			}
			alpha = Mathf.Lerp(alpha, defaultAlpha, Time.deltaTime * 2);
			
		// Not visible, dim the colour
		} else {
			color = Color.Lerp(color, fadedColor, Time.deltaTime * 2);
			
			if (Options.autoHideXHairs) {
				alpha = Mathf.Lerp(alpha, 0, Time.deltaTime * 2);
			} else {
				// Without auto-hide the box settles at 0.875*0.75, about 0.66 alpha, instead of
				// vanishing.
				alpha = Mathf.Lerp(alpha, defaultAlpha * 0.75f, Time.deltaTime * 2);
			}
		}
		
		// Draw large box
		GUI.color = color;
		Color c = GUI.color;
		// Only alpha is replaced; the reputation tint from color is kept.
		GUI.color = c = new Color(c.r, c.g, c.b, alpha);
		GUI.Label(box, tex);
	
		// Maintain a constant small box so you have a sense of how big the box is.
		GUI.color = c = new Color(c.r, c.g, c.b, 1);
		GUI.Label(smallBox, smallTex);
		
		GUI.color = Color.white;
	}

	public virtual void OnEnable ()
	{
		StartCoroutine(SlowUpdate());
	}

	/// <summary>
	/// Runs until the component is disabled; OnEnable starts a fresh loop each time.
	/// </summary>
	IEnumerator SlowUpdate() {
		while (true) {
			yield return new WaitForSeconds(0.5f);
			_SlowUpdate();
		}
	}
	
	void _SlowUpdate () {
		// Runtime check
		if (!Zigfrak.game || !Zigfrak.player)
			return;
			
		// Don't update if unnecessary
		if (Zigfrak.game.cameraController.cameraMode == CameraMode.Cinema)
			return;
		
		// If it's disabled...
		if (Zigfrak.game.positionManager.showMap)
			return;
		
		// If it's not visible...
		if (Zigfrak.playerDock.dockingState == DockingState.Docked)
			return;
		
		// Redefine boundaries in case resolution changed
		box = new Rect(Screen.width * 0.5f - 96, Screen.height * 0.5f - 96, 192, 192);
		// Fixed pixel sizes: 192x192 large box and 24x24 small box, both centred, e.g. 864..1056
		// wide on a 1920 screen.
		smallBox = new Rect(Screen.width * 0.5f - 12, Screen.height * 0.5f - 12, 24, 24);
		
		// Find targets inside
		Reputation bestRep = Reputation.Friendly;
		List<TakeDamage> newTargets = new List<TakeDamage>();
		Camera cam = Zigfrak.game.mainCamera;
		TakeDamage td = null;
		
		foreach (TargetAcquire ta in TargetAcquire.allTargets) {
			if (!ta || !ta.gameObject.active) {
				continue;
			}
			if (!ta.targetable) {
				continue;
			}
			if (ta.isImposter) {
				continue;
			}
			// Find the TD
			td = ta.GetTakeDamage();
			// TD may have been removed while we were waiting for an update... recheck
			if (!td) {
				continue;
			}
			// Never lock the TD for the player
			if (td == Zigfrak.playerTD) {
				continue;
			}
			// Filter projectiles
			if (td.isProjectile) {
				continue;
			}
			
			// z is depth in front of the camera; points behind it can still land inside the box,
			// hence the z>0 check below.
			Vector3 pos = cam.WorldToScreenPoint(ta.transform.position);
			
			// Add if inside
			if (pos.z > 0 && box.Contains(pos)) {
				newTargets.Add(td);
				Reputation targetRep = ta.ReputationForFaction(Zigfrak.playerTA.faction);
				// Lower enum value wins, so the harshest reputation present decides the tint.
				if (targetRep < bestRep)
					bestRep = targetRep;
			}
		}
		
		// With no hits rep keeps its old value; OnGUI fades to gray on the empty array instead.
		if (newTargets.Count == 0)
			targets = newTargets.ToArray();
		else {
			// Cull TDs with confusing reps
			List<TakeDamage> newTargets2 = new List<TakeDamage>();
			foreach (TakeDamage newtd in newTargets) {
				// Targets without a TargetAcquire count as Neutral and are dropped unless Neutral
				// is the best.
				Reputation targetRep = !newtd.ta ? Reputation.Neutral : newtd.ta.ReputationForFaction(Zigfrak.playerTA.faction);
				if (targetRep != bestRep) continue;
				newTargets2.Add(newtd);
			}
	
			targets = newTargets2.ToArray();
			rep = bestRep;
		}
	}
}
