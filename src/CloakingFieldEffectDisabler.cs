using System;
using UnityEngine;

[Serializable]
public class CloakingFieldEffectDisabler : MonoBehaviour // Ends a cloak or stealth effect on its owner (ie: on collision)
{
	/// <summary>
	/// A CloakingFieldEffect or a StealthEffect; set right after AddComponent.
	/// </summary>
	public MonoBehaviour effect;

	/// <summary>
	/// Any collision or trigger contact drops the cloak: the cloak on its next Update, stealth at once.
	/// </summary>
	public virtual void OnCollisionEnter(Collision collision)
	{
		EndEffect();
	}

	public virtual void OnTriggerEnter(Collider thisCollider)
	{
		EndEffect();
	}

	private void EndEffect()
	{
		if (!effect) return;
		CloakingFieldEffect cloak = effect as CloakingFieldEffect;
		if (cloak) cloak.disengage = true;
		StealthEffect stealth = effect as StealthEffect;
		if (stealth && stealth.engaged) stealth.DeactivateStealth();
	}
}
