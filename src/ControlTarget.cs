/*
 * Turns player input into smoothed yaw, pitch and roll on Guidance and switches VectorThrust
 * firing, disengaging the Autopilot whenever thrust input is present.
 */
using UnityEngine;

public class ControlTarget : MonoBehaviour
{
	public Guidance guidance;
	public VectorThrust thrust;

	public Autopilot autopilot;
	public bool applyThrust;
	public float speed;

	private static string horizontalAxis = "Horizontal Axis";
	private static string verticalAxis = "Vertical Axis";
	private static string rollAxis = "Twist Axis";
	private static string mouseThrustAxis = "Right Mouse Click";
	private static string mouseClickAxis = "Left Mouse Click";
	public static float sensitivity = 1.0f;

	public ControlTarget()
	{
		speed = 10.0f;
	}

	public static bool invertY;

	public virtual void Awake()
	{
		// Guidance and Autopilot are dereferenced without null checks here and in Update, so both
		// components must be present.
		guidance = (Guidance)transform.GetComponent(typeof(Guidance));
		guidance.useInput = true;

		thrust = (VectorThrust)transform.GetComponent(typeof(VectorThrust));
		autopilot = (Autopilot)transform.GetComponent(typeof(Autopilot));
		autopilot.engaged = false;

		foreach (Gunner gun in GetComponentsInChildren(typeof(Gunner)))
			gun.autofire = false;
	}

	public virtual void Update()
	{
		if (!Zigfrak.playerTA)
			return;

		Zigfrak.playerTA.TakePlayerInput();
		float inp;

		// Yaw and pitch input are zeroed until TargetAcquire.drawTargetOrderTimer passes, so in
		// the meantime they ease back to neutral.
		inp = Time.time >= TargetAcquire.drawTargetOrderTimer ? InputManager.GetAxis(Axis.HorizontalAxis) * sensitivity * -1 : 0;
		// The Lerp by Time.deltaTime * speed eases toward the target. At speed 10 and 60 fps it
		// closes about a sixth of the gap each frame.
		guidance.yInput = Mathf.Lerp(guidance.yInput, inp, Time.deltaTime * speed);

		inp = Time.time >= TargetAcquire.drawTargetOrderTimer ? InputManager.GetAxis(Axis.VerticalAxis) * sensitivity : 0;
		if (invertY)
			inp *= -1;
		guidance.pInput = Mathf.Lerp(guidance.pInput, inp, Time.deltaTime * speed);

		guidance.rInput = Mathf.Lerp(guidance.rInput, InputManager.GetAxis(Axis.TwistAxis) * -1 * sensitivity, Time.deltaTime * speed);

		applyThrust = InputManager.GetAxis(Axis.ForwardVector) != 0 || Input.GetAxis(mouseThrustAxis) != 0;
		if (thrust)
			if (applyThrust) {
				autopilot.engaged = false;
				if (Camera.main && thrust.inputVector != Vector3.zero)
					thrust.thrustersFiring = true;
				else
					thrust.thrustersFiring = true;
			}
			else if (!autopilot.engaged) {
				thrust.thrustersFiring = false;
			}
	}
}
