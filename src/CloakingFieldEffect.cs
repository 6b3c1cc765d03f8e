/*
 * Cloaks the owner of this object's Item for the item's lifetime. The first Update swaps the
 * owner's materials for the cloaking set, makes it untargetable, holds its disabled timer at
 * expiry and attaches a disabler linked back here. Once the timer passes or disengage is set, it
 * restores the saved materials, targetability and timer, flashes and destroys itself.
 */
using System;
using Boo.Lang.Runtime;
using UnityEngine;

[Serializable]
public class CloakingFieldEffect : MonoBehaviour // Cloaking effect on owner
{
	public Material[] originalMaterials;
	public Material[] cloakingMaterial;
	public bool disengage;
	private bool engaged;
	private float disengageTimer;
	private Item item;
	public CloakingFieldEffect()
	{
	}

	public virtual void Awake()
	{
		this.item = (Item)this.transform.GetComponent(typeof(Item));
		// Expiry falls half a second before the item's timeToLive runs out; e.g. at time 10 with
		// timeToLive 8, disengageTimer is 17.5.
		this.disengageTimer = Time.time + this.item.timeToLive - 0.5f;
	}

	public virtual void Disengage()
	{
		// An engaged cloak holds its owner disabled itself, so the unit disabler's "Disengage"
		// broadcast for that disable does not end it; a contact ends it through the disabler.
		if (!this.engaged)
		{
			this.disengage = true;
		}
	}

	public virtual void Update()
	{
		Transform owner = this.item.owner;
		if (!owner)
		{
			UnityEngine.Object.Destroy(this.transform.gameObject);
		}
		else
		{
			TargetAcquire ta = (TargetAcquire)owner.GetComponent(typeof(TargetAcquire));
			TakeDamage td = (TakeDamage)owner.GetComponent(typeof(TakeDamage));
			if (this.disengage || !(Time.time <= this.disengageTimer))
			{
				owner.renderer.materials = this.originalMaterials;
				if ((bool)ta)
				{
					ta.targetable = true;
				}
				if ((bool)td)
				{
					td.disabledTimer = 0;
				}
				Zigfrak.Flash();
				UnityEngine.Object.Destroy(this.transform.gameObject);
			}
			else if (!this.engaged)
			{
				this.originalMaterials = owner.renderer.materials;
				owner.renderer.materials = this.cloakingMaterial;
				if ((bool)ta)
				{
					ta.targetable = false;
				}
				if ((bool)td)
				{
					td.disabledTimer = this.disengageTimer;
				}
				this.engaged = true;
				CloakingFieldEffectDisabler cfd = (CloakingFieldEffectDisabler)owner.gameObject.AddComponent(typeof(CloakingFieldEffectDisabler));
				cfd.effect = this;
				// The disabler is destroyed when disengageTimer falls due, so it does not outlast
				// the cloak's natural end.
				UnityEngine.Object.Destroy(cfd, this.disengageTimer - Time.time);
			}
		}
	}

	public virtual void Main()
	{
	}

}
