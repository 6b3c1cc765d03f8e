/*
 * Switches the CameraController between player-follow and cinematic modes, setting GUI visibility,
 * viewport, bloom and fader colour to match. Awake caches the controller and PositionManager from
 * this object and bloom from the main camera, and subscribes to jump-drive and system-entry
 * events, which OnEvent maps to cinema and player mode. Each frame, unless jumping, engaged
 * autopilot with no docking state forces cinema, and disengaged autopilot with the player active
 * and outside the post-jump window restores the player view.
 */
using UnityEngine;
[System.Serializable]
public class CameraModeToggler : MonoBehaviour {
    CameraController controller = null;
    PositionManager pm = null;
    public BloomAndFlares bloom;
    public static CameraModeToggler current;
    
    /// <summary>
    /// Set by the jump-drive event; SetToCinema reads and clears it to enable bloom and use a white
    /// fader.
    /// </summary>
    bool usedJumpDrive;
	void Awake()
	{
	    this.bloom = Camera.main.GetComponent<BloomAndFlares>();
		Zigfrak.Sub(ZigEvent.UsedJumpDrive, gameObject);
		Zigfrak.Sub(ZigEvent.EnteredSystem, gameObject);
	    this.controller = this.GetComponent<CameraController>();
		this.pm = this.GetComponent<PositionManager>();
			current=this;
	}
	public void SetToPlayer()
	{
	if(InventoryUI.escapeToShipyard) return ;
			if (!Zigfrak.player) return ;
			this.controller.target = Zigfrak.player;
			this.controller.cameraMode = CameraMode.Player;
			var t											= this.controller.transform;
			t.position = Zigfrak.player.position;
			t.rotation = Zigfrak.player.rotation;
			Zigfrak.game.mainCamera.fieldOfView = 85.0f;
			this.bloom.enabled = Options.useBloom;
			this.pm.fader.color = Color.black;
			this.pm.fader.alpha = 1.0f;
			Zigfrak.hideGUI = false;
			Zigfrak.game.mainCamera.rect = new Rect(0, 0, 1, 1);
	}
	public void SetToCinema()
	{
// Picks a new target unless a player TargetAcquire exists and the target is null or is the
// player's docking target.
if(Zigfrak.playerTA == null || this.controller.target != null && this.controller.target != Zigfrak.playerTA.dockingTarget)
			this.controller.GetNewTarget();
			this.controller.attractTimer = Time.time + 15f + Random.value * 15f;
			this.controller.cameraMode = CameraMode.Cinema;
			Zigfrak.hideGUI = true;
			this.pm.fader.alpha = 1.0f;
			if (this.usedJumpDrive)
			{
				this.bloom.enabled = true;
				this.usedJumpDrive = false;
				this.pm.fader.color = Color.white;
			}
			else
				this.pm.fader.color = Color.black;
			this.pm.showMap = false;
			// Letterboxed view: full width, from 15% to 85% of screen height.
			Zigfrak.game.mainCamera.rect = new Rect(0, 0.15f, 1, 0.7f);
	}
	public void OnEvent(RegistrarEvent newEvent)
	{
		if(newEvent.eventName == ZigEvent.UsedJumpDrive)
		{
		    this.usedJumpDrive = true;
			SetToCinema();
			pm.fader.color = Color.white;
		}
		else
		if(newEvent.eventName == ZigEvent.EnteredSystem)
			SetToPlayer();
	}
	void Update()
	{
		if (!Zigfrak.playerAutopilot || this.pm.IsJumping())
			return ;
		if (Zigfrak.playerAutopilot.engaged
			&& this.controller.cameraMode != CameraMode.Cinema && Zigfrak.playerDock.dockingState == DockingState.None)
			this.SetToCinema();
		else if (!this.pm.WasRecentlyJumping() && Zigfrak.player.gameObject.active && !Zigfrak.playerAutopilot.engaged
			&& this.controller.cameraMode != CameraMode.Player && Zigfrak.playerDock.dockingState == DockingState.None)
			this.SetToPlayer();
	}
	
}
