/*
 * Sits on the owner while the kill switch is engaged; any collision or trigger contact sets the
 * linked effect's disengage flag, which ends it on that effect's next Update.
 */
using System;
using Boo.Lang.Runtime;
using UnityEngine;

[Serializable]
public class KillSwitchEffectDisabler : MonoBehaviour // Disables the KillSwitchEffect (ie: on collision)
{
	public KillSwitchEffect effect;
	private float nextTick;
	public KillSwitchEffectDisabler()
	{
	}

	public virtual void OnCollisionEnter( Collision collision )
	{
		this.effect.disengage = true;
	}

	public virtual void OnTriggerEnter( Collider thisCollider )
	{
		this.effect.disengage = true;
	}

	public virtual void Main()
	{
	}

}
