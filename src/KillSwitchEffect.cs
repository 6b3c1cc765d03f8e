/*
 * For the owning Item's lifetime, makes the owner untargetable and holds its disabled timer,
 * attaching a KillSwitchEffectDisabler whose contacts set disengage. When the timer lapses or
 * disengage is true, it restores targetability, clears the timer, flashes and destroys itself.
 */
using System;
using Boo.Lang.Runtime;
using UnityEngine;

[Serializable]
public class KillSwitchEffect : MonoBehaviour // Disables acquisition on owner
{
	public bool disengage;
	private bool engaged;
	private float disengageTimer;
	private Item item;
	public KillSwitchEffect()
	{
	}

	public virtual void Awake()
	{
		this.item = (Item)this.transform.GetComponent(typeof(Item));
		// Expiry is half a second short of the item's lifetime and also sets how long the disabler
		// lives.
		this.disengageTimer = Time.time + this.item.timeToLive - 0.5f;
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
				if ((bool)ta)
				{
					ta.targetable = false;
				}
				if ((bool)td)
				{
					td.disabledTimer = this.disengageTimer;
				}
				this.engaged = true;
				KillSwitchEffectDisabler cfd = (KillSwitchEffectDisabler)owner.gameObject.AddComponent(typeof(KillSwitchEffectDisabler));
				cfd.effect = this;
				UnityEngine.Object.Destroy(cfd, this.disengageTimer - Time.time);
			}
		}
	}

	public virtual void Main()
	{
	}

}
