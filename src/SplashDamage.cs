using System;
using System.Collections;
using System.Linq;
using UnityEngine;

/// <summary>
/// Deals fixed damage to every collider inside the radius, once on Awake and then every interval
/// seconds while enabled.
/// </summary>
[Serializable]
public class SplashDamage : MonoBehaviour
{
	public int radius = 5000;
	public int damageAmount = 500;
	public float interval = 1.5f;

	private float rescanTime;
	private Collider[] colliders;

	public virtual void Awake()
	{
		// pulse once right away; later pulses run on the interval coroutine
		Pulse();
	}

	public virtual void OnEnable()
	{
		// pulse on a fixed time interval
		StartCoroutine(SlowUpdate());
	}

	private IEnumerator SlowUpdate()
	{
		for (;;) {
			// The interval is clamped to at least 0.125 seconds so the loop cannot spin every
			// frame.
			if (interval < 0.125f) interval = 0.125f;

			yield return new WaitForSeconds(interval);

			_SlowUpdate();
		}
	}

	private void _SlowUpdate()
	{
		Pulse();
	}

	public virtual void Pulse()
	{
		// rescan objects in a radius
		if (colliders == null || Time.time > rescanTime) {
			colliders = Physics.OverlapSphere(this.transform.position, radius, Zigfrak.game.mainCamera.cullingMask);
			// The overlap is reused for a second, so intervals shorter than that hit the same set
			// of targets.
			rescanTime = Time.time + 1f;
		}

		foreach (Collider col in colliders) {
			if (!col || !col.gameObject.active) continue;

			ApplyDamage(col.transform);
		}
	}

	public virtual void ApplyDamage(Transform them)
	{
		// Colliders that take no damage (loot, wrecks) are passed over.
		TakeDamage tdTarget = them.GetComponent<TakeDamage>();
		if (!tdTarget) return;

		// deal damage from us
		tdTarget.TakeDamageLite(damageAmount, DamageScope.HealthAndShield, "Splash", Zigfrak.game.orange);
	}
}
