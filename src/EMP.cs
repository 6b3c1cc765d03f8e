/*
 * On Start, disables each active collider's object within radius on the main camera's culling
 * layers, then plays a bloom. DisableShip acts only on objects that have both TakeDamage and
 * TargetAcquire. For the player it also adds a debuff item, sometimes rings, and shakes the camera
 * with the static settings.
 */
using System;
using Boo.Lang.Runtime;
using UnityEngine;

[Serializable]
public class EMP : MonoBehaviour // EMP Effect
{
	public Transform disableEffect;
	public int radius;
	public EMP()
	{
		this.radius = 50000;
	}

	public static int numShakes = 12;
	public static Vector3 shakeAmount = new Vector3(2.5f, 2.5f, 2.5f);
	public static float shakeDist = 25f;
	public static float shakeSpeed = 25f;
	public static float shakeDecay = 0.5f;

	public virtual void Start()
	{
		ResetStates();
	}

	public virtual void ResetStates()
	{
		foreach (Collider c in Physics.OverlapSphere(this.transform.position, (float)this.radius, Zigfrak.game.mainCamera.cullingMask))
		{
			if (c == null)
			{
				continue;
			}
			if (!c.gameObject.active)
			{
				continue;
			}
			DisableShip(c.transform);
		}
		Zigfrak.Bloom();
	}

	public virtual void DisableShip( Transform them )
	{
		if (them == null || !them.gameObject.active)
		{
			return;
		}
		TakeDamage td = them.GetComponent<TakeDamage>();
		TargetAcquire ta = them.GetComponent<TargetAcquire>();
		if (ta != null && td != null)
		{
			// Gives a 15-second grace after a disable ends; e.g. at time 100, a disabledTimer of
			// 90 blocks a new disable and 84 allows it.
			if (!(td.disabledTimer <= Time.time - 15f))
			{
				return;
			}
			// A random duration of 5 to 10 seconds is shared by the timer, the visual effect and
			// the player's debuff.
			float disabledTime = 5f + UnityEngine.Random.value * 5f;
			td.disabledTimer = Time.time + disabledTime;
			if ((bool)this.disableEffect)
			{
				Transform go = (Transform)UnityEngine.Object.Instantiate(this.disableEffect, them.position, them.rotation);
				UnityEngine.Object.Destroy(go.gameObject, disabledTime);
			}
			if (td == Zigfrak.playerTD)
			{
				Item debuff = Zigfrak.game.genericEffect.ApplyEffect(Zigfrak.playerInventory, disabledTime, this.name);
				debuff.isDebuff = true;
				Item parentTorp = this.GetComponent<Item>();
				if (parentTorp != null && parentTorp.gameObject.active)
				{
					debuff.image = parentTorp.image;
					debuff.description = parentTorp.description;
				}
				if (UnityEngine.Random.value >= 0.5f)
				{
					Zigfrak.Ring();
				}
				Zigfrak.Shake(EMP.numShakes, EMP.shakeAmount, EMP.shakeAmount, EMP.shakeDist, EMP.shakeSpeed, EMP.shakeDecay);
			}
		}
	}

	public virtual void Main()
	{
	}

}
