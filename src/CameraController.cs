using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class CameraController : MonoBehaviour {
			
	public static bool useMouseSteering;
	public float torque = 7.5f;
	public float keyboardTorqueTimer;				//keyboard input keeps control of the steering until this time
	private float rollTimer;								//camera rolls to level, eases into this a few seconds after rotating
	private Quaternion horizonRot;					//used to level the camera to the horzion, a final position we can lerp to then return to
	public bool snapToTargetOfTarget;
	private float yawVelocity;
	private float pitchVelocity;
	private float rollVelocity;
	public float sizeFactor = 1;						//determine camera distanece according to target objective size , can be changed according to user prefs
	
	public Transform target;							//the object the camera centers around
	private TargetAcquire ta;
	private Transform myTransform;						//cache our transform class
	public Transform targetOfTarget;						//target of the target object - gets its ta script
	public TargetAcquire ttTA;
	public float attractTimer;							//attract mode timer - camera moves to new target
	private float exitTimer;
	private Camera myCamera;							//child camera obj - gets its transform
	static string musicBoxName = "Music Box";
	static GameObject music;
	private static string fireAxis = "Left Mouse Click";
	private static string mouseXAxis = "Mouse Horizontal";
	private static string mouseYAxis = "Mouse Vertical";
	private static string mouseScrollAxis = "Mouse Scrollwheel";
	private static string keyXAxis = "Vertical Axis";
	private static string keyYAxis = "Horizontal Axis";
	private static string keyZAxis = "Twist Axis";

	public static Vector3 up = Vector3.up;

	private Vector3 cameraVelocity;						//velocity used by the camera
	private Vector3 prevToTPos;
	private float prevToTTimer;
	

	private static AudioListener listener;
	public float fovTarget = 90;
	
	private Quaternion tempRotation = Quaternion.identity;
	public CameraMode cameraMode;	

	void Start () {
		myTransform = transform;
		myCamera = transform.GetComponentInChildren(typeof(Camera)) as Camera;
		origRotation = myCamera.transform.localRotation;
		horizonRot = Quaternion.LookRotation(myTransform.forward, Vector3.up);		//initial rotation
	}
	void FixedUpdate() 
	{
		if (!myCamera) 														return;
		if (!Zigfrak.started)												return;
		if (Zigfrak.game.positionManager.IsJumping())						return;
		
		CombatUnit unit					= null;
		if (target != null)
		{
			// The TargetAcquire lookup is repeated only when the target has changed, to avoid
			// calling GetComponent every physics step.
			if(!ta || ta.transform != target)
				ta							= target.GetComponent(typeof(TargetAcquire)) as TargetAcquire;
		}
		if (ta)
			unit						= ta.GetCombatUnit();
						
		if (target != null && target.gameObject.active)
			UpdateLocalPosition			(target, unit);
	
		if (target && target.rigidbody)
		{
			cameraVelocity 				= target.rigidbody.velocity;
			// A docked unit takes the dock's velocity, so the camera tracks the moving host rather
			// than the idle ship.
			if (unit && ta && ta.dockingTarget)
			{
				Dock dock				= unit.dock;
				if (dock.dockingState == DockingState.Docked)
				{
					targetOfTarget		= null;
					ttTA				= null;
					cameraVelocity		= ta.dockingTarget.rigidbody.velocity;
				}
				else
				{
					targetOfTarget		= ta.dockingTarget;
					ttTA				= targetOfTarget.GetComponent(typeof(TargetAcquire)) as TargetAcquire;
				}
			}
			else if (ta && ta.combatTarget)
			{				
				targetOfTarget			= ta.combatTarget;
				ttTA					= targetOfTarget.GetComponent(typeof(TargetAcquire)) as TargetAcquire;
			}
			else if (ta && ta.target)
			{
				targetOfTarget			= ta.target;
				ttTA					= targetOfTarget.GetComponent(typeof(TargetAcquire)) as TargetAcquire;
			}
			else
			{
				targetOfTarget			= null;
				ttTA					= null;
			}
		}
		if(cameraMode == CameraMode.Cinema)
		{
			if (target == null || !target.gameObject.active)
			{
				//use PositionManager.lastTarget to locate the camera where it currently resides and point it at its target
				if (PositionManager.current.lastTarget != null)
					{
					var focalVector			= PositionManager.current.galaxyCamera.position - PositionManager.current.lastTarget.position;
					// Same guard: a zero focal vector would give LookRotation no direction.
					if (focalVector == Vector3.zero)
						focalVector			= Vector3.forward;
					var focalRot			= Quaternion.LookRotation(focalVector);
					transform.rotation			= focalRot;
					}
			}
			else
			{
			var newDistance					= Vector3.Distance(target.position, transform.position);
			var newFPS						= myCamera.fieldOfView;
			// Cinema orbit offset: depth is 2.5x the target size, clamped between targetSize and
			// 5000 + targetSize. For a size of 100 that gives z = 250, before the 5000-unit
			// forward shift on the next line.
			var newPos						= new Vector3(0, 0, Mathf.Clamp((targetSize) * 2.5f, targetSize, 5000 + targetSize));
			newPos							-= target.forward * 5000;			// bring it forward wrt the target
			// Time.time * 5 gives 5 degrees per second, so one full orbit takes 72 seconds. The
			// modulo keeps the angle inside 0..360.
			newPos							= Quaternion.AngleAxis(Time.time * 5 % 360, target.up) * newPos;	//make it revolve around the target on its vertical axis
			

			// Past 30000 units the camera jumps straight into orbit position with a fixed 35 FOV,
			// because lerping at 0.0025 * deltaTime would take far too long to close the gap.
			if (newDistance >= 30000 + targetSize)
			{
				transform.position				= target.position - newPos;
				transform.rotation				= Quaternion.LookRotation(transform.position - target.position);
				myCamera.fieldOfView			= 35;				
			}
			else
			{
				// The farther the target, the narrower the FOV, so a distant target still fills
				// the frame. Each band also lerps faster as the target gets closer.
				if (newDistance >= 25000 + targetSize)
					newFPS						= Mathf.Lerp(newFPS, 5, Time.deltaTime * 2);
				else if (newDistance >= 17500 + targetSize)
					newFPS						= Mathf.Lerp(newFPS, 7.5f, Time.deltaTime * 3);
				else if (newDistance >= 10000 + targetSize)
					newFPS						= Mathf.Lerp(newFPS, 15, Time.deltaTime * 4);
				else if (newDistance >= 5000 + targetSize)
					newFPS						= Mathf.Lerp(newFPS, 30, Time.deltaTime * 5);
				else
					newFPS						= Mathf.Lerp(newFPS, 45, Time.deltaTime * 6);
				
				myCamera.fieldOfView			= newFPS;
				var velocity					= Vector3.zero;
				if (target.rigidbody)
					velocity					= target.rigidbody.velocity;
				// Aiming at position + velocity leads the target by one second of travel. The tiny
				// lerp factor makes the camera drift rather than follow.
				transform.position				= Vector3.Lerp(transform.position, target.position + velocity - newPos, Time.deltaTime * 0.0025f);
				
				
				
				//look at target
				var camAngle					=  Vector3.zero;
				camAngle						= transform.position - (target.position + velocity);
				// LookRotation cannot handle a zero vector, so an arbitrary non-zero direction is
				// used when the camera sits exactly on the lead point.
				if (camAngle == Vector3.zero)
					camAngle					= Vector3.one;
				else
					camAngle.Normalize();
				var qx							= Quaternion.LookRotation(camAngle, up);
				transform.rotation				= Quaternion.Slerp (transform.rotation, qx, Time.deltaTime);
				
				//pan camera back to look at target
				qx								= Quaternion.LookRotation(target.position + velocity * 0.25f - myCamera.transform.position, target.up);
				myCamera.transform.rotation		= Quaternion.Slerp(myCamera.transform.rotation, qx, Time.deltaTime * torque);
			}
			}
		}
		else
			Zigfrak.game.mainCamera.transform.localRotation		= origRotation;
	}
	private void UpdateLocalPosition(Transform target, CombatUnit unit)
	{
		var zDist							= 0;
		var yDist							= 0;
		// The cast truncates sizeFactor, so 1.9 becomes 1, and any value below 1 becomes 0, which
		// selects the narrower FOV below. Cinema mode always uses 2.
		int dist							= (int)(cameraMode == CameraMode.Cinema ? 2 : sizeFactor);		// go back to original position
		if (target && target.collider)			//we have a target, we also need its radius
		{
			if (unit && unit.type == UnitType.Station)
			{
				yDist						= 12500;
				zDist						= 32000;
				myTransform.position		= Vector3.Lerp(myTransform.position, target.position + cameraVelocity, Time.deltaTime);
			}
			else
			{
				float radius;
				if (unit && unit == Zigfrak.playerUnit &&
					(unit.dock.dockingState == DockingState.Docked || unit.dock.dockingState == DockingState.Symbiosis) &&
					unit.dock.targetDock != null)
				{
					//retain the same zoom level as the larger object displays
					radius					= target.collider.bounds.size.magnitude + unit.dock.targetDock.transform.collider.bounds.size.magnitude;
					myTransform.position	= Vector3.Lerp(myTransform.position, (target.position + unit.dock.targetDock.transform.position) * 0.5f + cameraVelocity, Time.deltaTime);
				}
				else
				{
					radius						= target.collider.bounds.size.magnitude;
					myTransform.position		= Vector3.Lerp(myTransform.position, target.position + cameraVelocity, Time.deltaTime);
				}
				// Example: radius 40 and dist 1 give zDist = 40 * 0.5 * 2.25 = 45 and yDist = 16.
				// Values are truncated to int.
				zDist							= (int)(radius * 0.5f * (dist + 1.25f));
				yDist							= (int)(zDist * 0.375f);
				
				if(dist == 0)
					fovTarget					= Options.fov - 5;
				else
					fovTarget					= Options.fov;
			}
		}
		else
		{
			yDist								= 180 * dist;
			zDist								= 320 * dist;
		}
		
		// Y and Z ease separately toward their targets at rate 4 per second. Each one writes
		// localPosition back before the next read, so the second lerp sees the first one's result.
		float tempY							= Mathf.Lerp(myCamera.transform.localPosition.y, yDist, Time.deltaTime * 4);
		Vector3 tempP						= myCamera.transform.localPosition;
		tempP.y								= tempY;
		myCamera.transform.localPosition	= tempP;
		float tempZ							= Mathf.Lerp(myCamera.transform.localPosition.z, zDist, Time.deltaTime * 4);
		Vector3 tempPos						= myCamera.transform.localPosition;
		tempPos.z							= tempZ;
		myCamera.transform.localPosition	= tempPos;
	}
	void Update() 
	{
	if (!myCamera) 		return;
	if (!Zigfrak.started) return;
	if (Time.timeScale == 0)	return;
	if (Zigfrak.game.positionManager.IsJumping())						return;
	if (PositionManager.current.showMap)
		{
			if (Screen.lockCursor)
				Screen.lockCursor					= false;
			
			return;
		}
	
	if(cameraMode == CameraMode.Cinema)
	{
		if (!target || !target.gameObject.active || Time.time > attractTimer)	
			{
			// Each cinema shot lasts between 15 and 30 seconds.
			attractTimer	= Time.time + 15 + Random.value * 15;
			if (target && target != Zigfrak.player)
				{
				if (!ta || ta.transform != target)
					ta			= target.GetComponent(typeof(TargetAcquire)) as TargetAcquire;
				// Only a moving target (speed above 10) that has its own TargetAcquire is chained
				// to. Otherwise a random unit is picked instead.
				if (ta && ta.target && ta.target.rigidbody && ta.target.rigidbody.velocity.sqrMagnitude > 100 && ta.target.GetComponent(typeof(TargetAcquire)))
					{
					target		= ta.target;
					return;
					}
				}
			GetNewTarget();
			}
		else
		if(!target || CutScene.current && Time.time > attractTimer)
			{
				attractTimer	= Time.time + 15 + Random.value * 15;
				GetNewTarget();
			}
	}
	else
	{
		
		float mouseSteering				= 0f;			//fire button input
		if (!playerThrust && Zigfrak.player)
			playerThrust				= Zigfrak.playerUnit.thrust;
		
		// read the fire button only when no GUI control is active
		if (UnityEngine.GUIUtility.hotControl == 0)
			mouseSteering					= Input.GetAxis(fireAxis);
		
		// determine whether to use the mouse as swivel input, or stick to key steering
		if (ToggleMouseMode.lockCursor || mouseSteering > 0)
		{
			useMouseSteering				= true;
		}
		else
			useMouseSteering				= false;
		
		var sensFactor						= Options.sensitivity * 0.01f;
		var yaw								= Input.GetAxis(mouseXAxis) * sensFactor;			//mouse motion on X, degrees rotation around the up axis
		var pitch							= Input.GetAxis(mouseYAxis) * 0.5f * sensFactor;			//mouse motion on Y, degrees rotation around the right axis
		if (invertY)
			pitch							*= -1;
		var scrollWheel						= Input.GetAxis(mouseScrollAxis);
		if (scrollWheel > 0)
			scrollWheel						= Mathf.Lerp(scrollWheel, 1,  Time.deltaTime * 3);
		else if (scrollWheel < 0)
			scrollWheel						= Mathf.Lerp(scrollWheel, -1,  Time.deltaTime * 3);
		else
			scrollWheel						= Mathf.Lerp(scrollWheel, 0,  Time.deltaTime * 3);
		var mouseX							= Input.mousePosition.x;
		var mouseY							= Input.mousePosition.y;
		// This applies the lock state decided in the previous frame. The new value below takes
		// effect next Update.
		Screen.lockCursor					= lockCursor;
		const float threshold 				= 0.05f;
		// The cursor locks only when the mouse is steering, some axis passes the 0.05 dead zone,
		// and the pointer is inside the window.
		if (useMouseSteering && 
			(Mathf.Abs(yaw) >= threshold || 
			Mathf.Abs(pitch) >= threshold || 
			Mathf.Abs(scrollWheel) >= threshold) &&
			mouseX >= 0 && mouseX < Screen.width && mouseY >= 0 && mouseY < Screen.height)
			lockCursor						= true;
		else
			lockCursor						= false;
		// Steering velocities ease toward the input, or toward zero when unlocked, at deltaTime *
		// torque per frame.
		var fraction						= Time.deltaTime * torque;					//amount to make manual motion assist in turning the ship
		if (lockCursor)
		{
			yawVelocity						= Mathf.Lerp(yawVelocity, yaw, fraction);
			pitchVelocity					= Mathf.Lerp(pitchVelocity, pitch, fraction);
			rollVelocity					= Mathf.Lerp(rollVelocity, scrollWheel, fraction);
		}
		else
		{
			yawVelocity						= Mathf.Lerp(yawVelocity, 0f, fraction);
			pitchVelocity					= Mathf.Lerp(pitchVelocity, 0f, fraction);
			rollVelocity					= Mathf.Lerp(rollVelocity, 0f, fraction);
		}
		
		// Yaw and pitch are doubled relative to roll, so the scroll wheel rolls at half their
		// rate.
		var motor							= Vector3.up * torque * yawVelocity * 2 + Vector3.right * torque * pitchVelocity * 2 + Vector3.forward * torque * rollVelocity;
		
		if (ta && targetOfTarget && !ta.target)
			targetOfTarget					= null;
		
		if (target)
		{
			// The camera renders only the target's layer. The & 31 keeps the shift inside a 32-bit
			// mask.
			myCamera.cullingMask			= 1 << (target.gameObject.layer & 31);
			if (Time.time < rollTimer)
			{
				// A ship that is upside down levels to an inverted horizon instead of flipping
				// over.
				if (target.up.y > 0)
					up						= Vector3.up;
				else
					up						= Vector3.up * -1;
			}
		}
		myCamera.fieldOfView				= Mathf.Lerp(myCamera.fieldOfView, fovTarget, Time.deltaTime * 4);
		
		if ((cameraMode == CameraMode.Attract || cameraMode == CameraMode.Cinema) && Time.time >= attractTimer)					// if its in attract mode and timer is up, get a new target
		{
			attractTimer					= Time.time + 15 + Random.value * 15;
			GetNewTarget();
		}
		else
		{
			if (target && targetOfTarget && snapToTargetOfTarget)			//if there's a target in the crosshair, we need to turn to it and then lock camera
			{
				var tempPos					= target.position - targetOfTarget.position;
				tempPos.Normalize();
				if (Options.trackHorizon)
					tempRotation			= Quaternion.LookRotation(tempPos, up);
				else
					tempRotation			= Quaternion.LookRotation(tempPos, target.up);		// don't upset the ship's position
				prevToTPos					= targetOfTarget.position;						//last loooked targetOfTarget position
				// The target-of-target position is held for 0.125 seconds.
				prevToTTimer				= Time.time + 0.125f;						 		//remember it momentarily
			}
			else if (target)
				tempRotation				= target.rotation;
		} // it's not in attract mode
		var usingAutopilot					= false;
		CombatUnit unit						= null;
		if (ta)
			unit							= ta.GetCombatUnit();
		Dock dock							= null;
		if (unit)
			dock							= unit.dock;
		if (dock && dock.isStation && dock.dockingState == DockingState.Docked)
			usingAutopilot					= true;
		if (usingAutopilot)
			useMouseSteering				= false;
		
		var keyboarding						= false;
		if (!usingAutopilot && !useMouseSteering)						// key input only counts when the mouse and autopilot are not steering
			{
			if (InputManager.GetAxis(Axis.VerticalAxis) != 0 ||
				InputManager.GetAxis(Axis.HorizontalAxis) != 0 ||
				InputManager.GetAxis(Axis.TwistAxis) != 0)	//timer to let key input overtake mouse
				keyboardTorqueTimer			= Time.time + 0.5f;
			}
		if (Time.time < keyboardTorqueTimer)
			keyboarding						= true;
		
		if (Options.trackHorizon)
			if (keyboarding || lockCursor)
				rollTimer					= Time.time + 5;

		//snapping to target, maintain orientation to target also
		if (targetOfTarget && snapToTargetOfTarget || (keyboarding || usingAutopilot || PositionManager.current.WasRecentlyJumping()))						
			myTransform.rotation				= Quaternion.Lerp (myTransform.rotation, tempRotation, Time.deltaTime * torque);
		else
		{
			myTransform.Rotate(motor);
			if (Options.trackHorizon)
				if(Time.time > rollTimer)							// camera's been idle long enough, level it to the horizon
				{
				horizonRot				= Quaternion.LookRotation(myTransform.forward, up);
				// The slerp weight grows by 0.1 per second after rollTimer, so levelling completes
				// within 10 seconds.
				myTransform.rotation = Quaternion.Slerp(myTransform.rotation, horizonRot,Mathf.Clamp((Time.time - rollTimer) * 0.1f,0,1));	// slowly roll to level
				}
		}
		}
}

	public static bool invertY;
	public void GetNewTarget()
	{
		// A live player is always preferred. Random units are chosen only when the player is
		// absent or inactive.
		if(Zigfrak.player && Zigfrak.player.gameObject.active)
			{
				target					= Zigfrak.player;
				targetSize				= target.collider.bounds.size.magnitude;
				return;
				
			}

		var targets						= TargetAcquire.allTargets;
		if (targets.Count == 0)			return;

		var list						= new List<CombatUnit>();
		foreach (var element in targets)							// get a list of units we can target
		{
			var testTA					= element as TargetAcquire;
			// The current target is excluded, so a new pick always differs when any other unit
			// exists.
			if(!testTA || testTA.transform == target || !testTA.gameObject.active) continue;
			
			var unit					= testTA.GetCombatUnit() as CombatUnit;
			if (!unit)													continue;
			else
				list.Add(unit);
		}

		if (list.Count == 0)
			list						= null;
		else
		{
			var ta						= list[Random.Range(0, list.Count)];
			if (!ta)
			{
				list.Clear();
				list					= null;
			}
			else
			{
				list.Clear();
				list					= null;
				target					= ta.transform;
				targetSize				= target.collider.bounds.size.magnitude;
				var newPos				= new Vector3(0, 0, targetSize * 2.5f);
				transform.position		= target.position - newPos;
				transform.rotation		= Quaternion.LookRotation(transform.position - target.position);
				// A newly chosen unit is framed from 2.5x its size behind, at a 35 FOV.
				myCamera.fieldOfView	= 35;
			}
		}
		return;		
	}

	private Quaternion origRotation;
	private float targetSize;
	private VectorThrust playerThrust;
	private bool lockCursor					= false;
}
