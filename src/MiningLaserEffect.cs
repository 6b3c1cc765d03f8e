/*
 * Runs a targeted damage beam through the states None, Engaging and Engaged. OnEvent handles
 * events: a UsedItem from this object picks and checks a target and moves to Engaging, a player
 * click on a mineable target raises that use, and destroying the last target resets the cooldown.
 * FixedUpdate applies damageEffect once on Engaging and returns to None when the tick time passes
 * or the target is gone. While the player is on a listed mission, both drop the target.
 */
using System;
using Boo.Lang.Runtime;
using UnityEngine;

[Serializable]
public class MiningLaserEffect : MonoBehaviour // Applies some effect
{
	public Item item;
	public Transform target;
	private Transform lastTarget;
	public string requireTargetName;
	public bool targetFriendlies;
	public bool playerOnly;
	public Item damageEffect;
	/// <summary>
	/// Time at which an Engaged laser releases its target; it is set in the Engaging step and
	/// zeroed when the last target is destroyed.
	/// </summary>
	private float nextTick;
	public float damageAmount;
	public bool damageAmountIsPercent;
	public LaserState state;
	public int maxDistance;
	private DamageOverTime dot;
	public bool resetOnDestroy;
	public Transform overrideTarget;
	public bool engageOnClick;
	public Mission[] disengageDuringMissions;
	public Beam beamPrefab;
	private Beam beam;
	/// <summary>
	/// The player's cooldown display item; it counts as stale unless it is still active and still
	/// named cooldownEffectName.
	/// </summary>
	private Item cooldownEffect;
	private string cooldownEffectName;
	public float damageCap;
	public MiningLaserEffect()
	{
		this.damageAmount = 1250;
		this.state = LaserState.None;
		this.maxDistance = 42500;
		this.resetOnDestroy = true;
	}

	public virtual void Awake()
	{
		if ((bool)this.beamPrefab)
		{
			this.beam = (Beam)UnityEngine.Object.Instantiate(this.beamPrefab, this.transform.position, Quaternion.identity);
			this.beam.transform.parent = this.transform;
			this.beam.transform.localPosition = Vector3.zero;
		}
		Zigfrak.Sub(ZigEvent.UsedItem, this.gameObject);
		Zigfrak.Sub(ZigEvent.ClickedPrefab, this.gameObject);
		Zigfrak.Sub(ZigEvent.DestroyedTarget, this.gameObject);
		// damageEffect must be set; dot is null when it has no DamageOverTime, which turns off
		// percent damage and the click shortcut.
		this.dot = damageEffect.GetComponent<DamageOverTime>();
	}

	public virtual void Start()
	{
		this.cooldownEffectName = "Cooldown: " + this.name;
	}

	public virtual void OnEvent( RegistrarEvent @event )
	{
		if (!this.item.owner || !@event.obj1)
		{
			return;
		}
		if (@event.eventName == ZigEvent.SharedCooldown)
		{
			return;
		}
		// While the player is on any listed mission, every event only drops the target and beam
		// and marks the item used, so it cools down without firing.
		if (disengageDuringMissions != null && this.disengageDuringMissions.Length > 0)
		{
			foreach (Mission mission in this.disengageDuringMissions)
			{
				if (mission == null)
				{
					continue;
				}
				if (!Inventory.IsPlayerOnMission(mission))
				{
					continue;
				}
				if ((bool)this.target)
				{
					this.target = null;
				}
				if ((bool)this.beam && (bool)this.beam.target)
				{
					this.beam.target = null;
				}
				this.item.SetLastUsedTime();
				return;
			}
		}
		// A player click on a mineable target with a non-shield damage scope becomes a delayed
		// UsedItem from this object, which the last branch then handles.
		if (engageOnClick && this.state != LaserState.Engaged && @event.eventName == ZigEvent.ClickedPrefab && this.item.owner == Zigfrak.player)
		{
			TakeDamage td = @event.obj1.GetComponent<TakeDamage>();
			if ((bool)this.dot && (bool)td && td.mineable && this.dot.damageScope != DamageScope.Shield)
			{
				Zigfrak.ThrowDelayed(ZigEvent.UsedItem, this.gameObject, (GameObject)null);
			}
		}
		else if (resetOnDestroy && (bool)this.lastTarget && @event.eventName == ZigEvent.DestroyedTarget && @event.obj1 == this.item.owner.gameObject && @event.obj2 == this.lastTarget.gameObject)
		{
			// Destroying the target last locked by this laser, by this owner, clears the tick time
			// and the used time and removes the player's cooldown display, so the laser can fire
			// again at once.
			this.nextTick = 0;
			this.item.ClearLastUsedTime();
			if (this.cooldownEffect != null && this.cooldownEffect.gameObject.active && this.cooldownEffect.name == this.cooldownEffectName)
			{
				Zigfrak.playerInventory.RemoveItem(this.cooldownEffect);
				this.cooldownEffect.Recycle();
				this.cooldownEffect = null;
			}
		}
		else
		{
			if (@event.eventName != ZigEvent.UsedItem)
			{
				return;
			}
			GameObject eventRequester = @event.obj1;
			if (eventRequester != this.gameObject)
			{
				return;
			}
			if (this.state == LaserState.Engaged)
			{
				return;
			}
			CombatUnit player = this.item.owner.GetComponent<CombatUnit>();
			if ((bool)player.autopilot)
			{
				// A docking, docked or disabled owner cancels the use by clearing the used time.
				if (player.autopilot.behavior == AutopilotBehavior.Docking || player.dock.dockingState == DockingState.Docked)
				{
					if (player.transform == Zigfrak.player)
					{
						this.item.IssueUsedWhileDockedWarning();
					}
					this.item.ClearLastUsedTime();
					return;
				}
			}
			if (player.td.IsUnitDisabled())
			{
				if (player.transform == Zigfrak.player)
				{
					StatusConsole.Write("Can't use while disabled");
				}
				this.item.ClearLastUsedTime();
				return;
			}
			// overrideTarget skips the selection rules but still faces the range and sight checks.
			if ((bool)this.overrideTarget)
			{
				this.target = this.overrideTarget;
				this.lastTarget = this.target;
			}
			else
			{
				if (!player.ta.target)
				{
					this.item.ClearLastUsedTime();
					return;
				}
				Transform tempTarget = null;
				TakeDamage targetHealth = player.ta.target.GetComponent<TakeDamage>();
				if (!targetHealth)
				{
					this.item.ClearLastUsedTime();
					return;
				}
				// The choice order is: the current target if mineable; else, with
				// targetFriendlies, the current target unless its faction is Hated; else the
				// combat target.
				if ((bool)player.ta.target && targetHealth.mineable)
				{
					tempTarget = player.ta.target;
				}
				if (!tempTarget)
				{
					if (targetFriendlies && (bool)player.ta.target)
					{
						TargetAcquire ta_target = player.ta.target.GetComponent<TargetAcquire>();
						if ((bool)ta_target && player.ta.ReputationForFaction(ta_target.faction) != Reputation.Hated)
						{
							tempTarget = player.ta.target;
						}
					}
					else
					{
						tempTarget = player.ta.combatTarget;
					}
				}
				if ((bool)tempTarget)
				{
					// An empty requireTargetName accepts any name; otherwise the name must match
					// exactly, and a mismatch leaves target unchanged.
					if (requireTargetName == string.Empty || requireTargetName == tempTarget.name)
					{
						this.target = tempTarget;
						this.lastTarget = this.target;
					}
				}
			}
			if ((bool)this.target)
			{
				// Range is measured from this object's position; with the default 42500, a target
				// 43000 away is dropped with a warning.
				if (!(Vector3.Distance(this.transform.position, this.target.position) <= maxDistance))
				{
					if (player.transform == Zigfrak.player)
					{
						StatusConsole.Write(this.target.name + " is too far away (>" + TargetAcquireUI.ShortNumber(maxDistance) + ")", Zigfrak.game.red);
					}
					this.target = null;
				}
				else if (!Guidance.HaveLineOfSight(this.item.owner, this.target, null))
				{
					if (player.transform == Zigfrak.player)
					{
						StatusConsole.Write("Missing line of sight to " + this.target.name, Zigfrak.game.red);
					}
					this.target = null;
				}
			}
			// A target that passes sets the used time and starts Engaging; otherwise the used time
			// is cleared and the laser stays idle.
			if ((bool)this.target)
			{
				this.item.SetLastUsedTime();
				this.state = LaserState.Engaging;
			}
			else
			{
				this.item.ClearLastUsedTime();
				this.state = LaserState.None;
			}
		}
	}

	public virtual void Disengage()
	{
		this.target = null;
	}

	public virtual void FixedUpdate()
	{
		float cooldownTime = item.CooldownRemaining();
		// This is the same mission gate as in OnEvent, and here it also forces None every physics
		// step.
		if (this.disengageDuringMissions != null && this.disengageDuringMissions.Length > 0)
		{
			foreach (Mission mission in this.disengageDuringMissions)
			{
				if (mission == null)
				{
					continue;
				}
				if (!Inventory.IsPlayerOnMission(mission))
				{
					continue;
				}
				if ((bool)this.target)
				{
					this.target = null;
				}
				if ((bool)this.beam && (bool)this.beam.target)
				{
					this.beam.target = null;
				}
				this.state = LaserState.None;
				this.item.SetLastUsedTime();
				return;
			}
		}
		switch (this.state)
		{
			case LaserState.None:
				// In None the target and beam are cleared every step, so a target survives only
				// through the Engaging state that OnEvent sets with it.
				if ((bool)this.target)
				{
					this.target = null;
				}
				if ((bool)this.beam && (bool)this.beam.target)
				{
					this.beam.target = null;
				}
				break;
			case LaserState.Engaging:
				if ((bool)this.beam && this.beam.target != this.target)
				{
					this.beam.target = this.target;
				}
				if (!this.target || !this.target.gameObject.active)
				{
					this.state = LaserState.None;
				}
				else
				{
					TakeDamage health = this.target.GetComponent<TakeDamage>();
					float damage;
					// Percent damage scales by the target's maximums: damageAmount 0.1 with
					// maxHealth 2000 and maxShield 1000 gives 200 for Health, 100 for Shield and
					// 300 for any other scope.
					if ((bool)this.dot && this.damageAmountIsPercent)
					{
						DamageScope damageScope = this.dot.damageScope;
						if (damageScope == DamageScope.Health)
						{
							damage = health.maxHealth * this.damageAmount;
						}
						else if (damageScope == DamageScope.Shield)
						{
							damage = health.maxShield * this.damageAmount;
						}
						else
						{
							damage = (health.maxHealth + health.maxShield) * this.damageAmount;
						}
					}
					else
					{
						damage = this.damageAmount;
					}
					// Player damage is capped at 5000; for other owners the cap is damageCap,
					// where zero means no cap.
					if (this.item.owner == Zigfrak.player)
					{
						if (damage > 5000)
						{
							damage = 5000f;
						}
					}
					else
					{
						if (this.damageCap != 0 && damage > this.damageCap)
						{
							damage = this.damageCap;
						}
					}
					// Negative damage heals, so a target at full health and shield cancels the
					// use; only the player gets the message and a cleared used time.
					if (damage < 0 && health.health == health.maxHealth && health.shield == health.maxShield)
					{
						if (this.item.owner == Zigfrak.player)
						{
							StatusConsole.Write("Target is already at full health.");
							this.item.ClearLastUsedTime();
						}
						this.state = LaserState.None;
						return;
					}
					float timeToLive = this.item.timeToLive;
					// The cap comes first, then mining scales; e.g. 1250 damage with timeToLive 4
					// on a mineable target becomes 25000 over 10 seconds.
					if (health.mineable)
					{
						damage *= 20;
						timeToLive *= 2.5f;
					}
					this.nextTick = Time.time + timeToLive;
					Inventory targetInventory = this.target.GetComponent<Inventory>();
					Item effect = null;
					// A target with an Inventory gets the effect as an item; any other target gets
					// it through its transform.
					if (targetInventory != null)
					{
						effect = damageEffect.ApplyEffect(targetInventory, timeToLive);
					}
					else
					{
						effect = damageEffect.ApplyEffect(this.target, timeToLive);
					}
					TakeDamage sourceHealth = this.item.ownerInventory.combatUnit.td;
					// Damage is truncated to int; the hit also adds hate toward the owner and
					// restarts the owner's combat timer.
					effect.SetEffectInfo((int)damage, sourceHealth, health);
					TakeDamage.AddHateFromSource(health.ta, this.item.ownerInventory.combatUnit.ta, sourceHealth, sourceHealth.transform, 1);
					TargetAcquire combatTimerTA = this.item.owner.GetComponent<TargetAcquire>();
					combatTimerTA.combatTimer = Time.time;
					if (this.item.owner == Zigfrak.player)
					{
						// A new cooldown display is made only when none is live; its duration,
						// image and buff flag are then refreshed each time.
						if (this.cooldownEffect == null || !this.cooldownEffect.gameObject.active || this.cooldownEffect.name != this.cooldownEffectName)
						{
							this.cooldownEffect = Zigfrak.game.genericEffect.ApplyEffect(Zigfrak.playerInventory, this.item.CooldownRemaining(), this.cooldownEffectName);
							if (this.resetOnDestroy)
							{
								this.cooldownEffect.description = "Destroying «" + this.target.name + "» will clear this cooldown.";
							}
							else
							{
								this.cooldownEffect.description = string.Empty;
							}
						}
						this.cooldownEffect.timeToLive = this.item.CooldownRemaining();
						this.cooldownEffect.isDebuff = false;
						this.cooldownEffect.image = this.item.image;
					}
					this.state = LaserState.Engaged;
				}
				break;
			case LaserState.Engaged:
				// Past nextTick the target is released, which drops the state to None in the same
				// step.
				if (!(Time.time <= this.nextTick))
				{
					this.target = null;
				}
				if (!this.target || !this.target.gameObject.active)
				{
					this.state = LaserState.None;
				}
				break;
		}
	}

	public virtual void Main()
	{
	}

}
