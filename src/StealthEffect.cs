/*
 * Cloaks the ship that owns this item by swapping the materials of every MeshRenderer under the
 * owner, except those named armorMeshName, for cloakingMaterial and making its TargetAcquire
 * untargetable, then restoring both. SetEngaged is the single gate: it changes engaged only when
 * _Engage or _Disengage reports success. OnEvent toggles the cloak when the item is used and
 * forces it off on unequip or any jump. Eight times a second _SlowUpdate caches the owner's
 * CombatUnit parts, drops the cloak when docked, disabled, in combat or outside the required area,
 * and re-engages it once the cooldown is over unless playerOnly is set.
 */
using UnityEngine;

public class StealthEffect : MonoBehaviour
{
	/// <summary>
	/// Filled by _Engage at cloak time and read back by _Disengage and OnDisable; it stays null
	/// until the first engage.
	/// </summary>
	public System.Collections.Generic.Dictionary<MeshRenderer, Material[]> originalMaterials;
	public Material[] cloakingMaterial;
	public bool engaged;
	private Item item;
	public bool playerOnly;
	/// <summary>
	/// If this is unassigned, _Engage finds one on the owner or adds one, then points it at this
	/// effect.
	/// </summary>
	public CloakingFieldEffectDisabler effectDisabler;
	public static string armorMeshName = "Armor Mesh";
	private Item effectItem;
	/// <summary>
	/// Set only in _SlowUpdate, and fetched again when the item has moved to a different owner.
	/// </summary>
	private CombatUnit unit;
	private TargetAcquire ta;
	private TakeDamage td;
	/// <summary>
	/// When true, engaging is refused while any TractorEffect under the owner is engaged;
	/// disengaging is never blocked by it.
	/// </summary>
	public bool tractorHasPriority;

	public virtual void DeactivateStealth() => SetEngaged(false);

	public virtual void Awake()
	{
		item = this.transform.GetComponent<Item>();
		if (this.camera)
			this.camera.enabled = false;
		Zigfrak.Sub(ZigEvent.UsedItem, this.gameObject);
		Zigfrak.Sub(ZigEvent.UsedJumpDrive, this.gameObject);
		Zigfrak.Sub(ZigEvent.UnequippedItem, this.gameObject);
	}

	public virtual void SetEngaged(bool newState)
	{
		// With no owner nothing changes, not even the border colour.
		if (!item.owner)
			return;
		if (tractorHasPriority)
		{
			if (newState)
			{
				var foundEngagedBeam = false;
				foreach (TractorEffect i in item.owner.GetComponentsInChildren(typeof(TractorEffect)))
				{
					if (i.engaged)
					{
						foundEngagedBeam = true;
						break;
					}
				}
				if (foundEngagedBeam)
					return;
			}
		}
		if (newState)
			item.borderColor = Zigfrak.game.yellow;
		else
			item.borderColor = Color.white;

		// A request that matches the current state falls through both branches and changes
		// nothing. _Disengage returns false when no materials were captured, and in that case
		// engaged stays true.
		if (!engaged && newState != false && _Engage())
			engaged = true;
		else if (engaged && !newState && _Disengage())
			engaged = false;
	}

	public virtual void OnEvent(RegistrarEvent @event)
	{
		// A jump drive used by any object drops the cloak, so this is checked before the obj1
		// filter.
		if (@event.eventName == ZigEvent.UsedJumpDrive)
		{
			SetEngaged(false);
			return;
		}
		if (!@event.obj1)
			return;
		var eventObj = @event.obj1;
		if (eventObj.transform != this.transform)
			return;
		if (@event.eventName == ZigEvent.UnequippedItem)
		{
			SetEngaged(false);
			return;
		}
		if (@event.eventName != ZigEvent.UsedItem)
			return;
		var usedItem = eventObj.GetComponent<Item>();
		if (!usedItem)
			return;
		// unit is set only by _SlowUpdate, so a use before its first tick for this owner is
		// ignored.
		if (!unit)
			return;
		// These checks only guard turning the cloak on; turning it off is always allowed.
		if (!engaged)
		{
			if (unit.dock.dockingState != DockingState.None)
			{
				usedItem.IssueUsedWhileDockedWarning();
				return;
			}
			if (unit.td.IsUnitDisabled())
			{
				StatusConsole.Write("Can't use while disabled");
				return;
			}
			if (unit.td.InCombat())
			{
				StatusConsole.Write("Can't use while in combat");
				return;
			}
		}
		SetEngaged(!engaged);
	}

	/// <summary>
	/// Disabling an engaged stealth restores materials and targetability directly without going
	/// through SetEngaged, so no fade message, flash or cooldown stamp happens here. One not engaged
	/// leaves them to whatever else (a cloaking field, a kill switch) holds the ship.
	/// </summary>
	public virtual void OnDisable()
	{
		StopAllCoroutines();
		if (!engaged)
			return;
		engaged = false;
		// engaged is already cleared, so when nothing was captured there is simply nothing to
		// restore.
		if (originalMaterials == null || originalMaterials.Count == 0)
			return;
		if (!item.owner)
			return;
		foreach (var i in item.owner.GetComponentsInChildren<MeshRenderer>())
		{
			// Armor meshes are skipped, matching _Engage, which never swapped them.
			if (i.name == armorMeshName)
			{
				continue;
			}
			if (originalMaterials.ContainsKey(i))
				i.materials = originalMaterials[i];
		}
		if (ta)
			ta.targetable = true;
		if (effectItem)
			effectItem.Recycle();
		if (this.camera)
			this.camera.enabled = false;
	}

	public virtual void OnEnable()
	{
		StartCoroutine(SlowUpdate());
	}
	
	System.Collections.IEnumerator SlowUpdate() 
	{
		for (;;) 
		{
			yield return new WaitForSeconds(1f/8);
			_SlowUpdate();
		}
	}
	
	void _SlowUpdate() 
	{
		if (!Zigfrak.game)
			return;
		// Acts only while owned and inUseByPort, and never while held in the starter items or the
		// bank.
		if (!item.owner || !item.inUseByPort)
			return;
		if (item.owner == Zigfrak.game.playerStarterItems.transform)
			return;
		if (item.owner == Zigfrak.game.playerBank.transform)
			return;
		if (playerOnly && item.owner != Zigfrak.player)
			return;
		if (!unit || unit.transform != item.owner)
			unit = item.owner.GetComponent<CombatUnit>();
		var dock = unit.dock;
		ta = unit.ta;
		td = unit.td;
		var thrust = unit.thrust;
		// Links this effect into the thrust component the first time a thrust component without
		// one is seen.
		if (thrust && !thrust.stealth)
			thrust.stealth = this;
		var unitDisabled = td.IsUnitDisabled();
		var inCombat = td.InCombat();
		var isInRequiredArea = item.InRequiredArea();
		if (engaged)
		{
			if (dock.dockingState != DockingState.None || unitDisabled || inCombat || !isInRequiredArea)
				SetEngaged(false);
		}
		else if (item.IsCooldownOver() && !playerOnly && dock.dockingState == DockingState.None && !unitDisabled && !inCombat)
		{
			// Automatic engaging needs the cooldown to be over, no dock, no disable, no combat and
			// the required area. A playerOnly item skips this branch and can only be engaged
			// through use.
			if (isInRequiredArea)
				SetEngaged(true);
		}
		// This is re-applied every tick, so anything that sets targetable back to true while
		// engaged is undone within an eighth of a second.
		if (engaged && ta.targetable)
			ta.targetable = false;
	}

	bool _Disengage()
	{
		if (originalMaterials != null && originalMaterials.Count > 0)
		{
			if (item.owner)
			{
				foreach (var i in item.owner.GetComponentsInChildren<MeshRenderer>())
				{
					if (i.name == armorMeshName)
					{
						continue;
					}
					if (originalMaterials.ContainsKey(i))
						i.materials = originalMaterials[i];
				}
				if (ta)
					ta.targetable = true;
				// The fade stamps the last used time, so the cooldown for automatic re-engaging
				// counts from this moment.
				item.SetLastUsedTime();
				if (effectItem)
					effectItem.Recycle();
				if (item.owner == Zigfrak.player && this.camera)
					this.camera.enabled = false;
				if (item.owner == Zigfrak.player)
					Zigfrak.Flash();
				CombatConsole.Write(this.name + " Fades!", Zigfrak.game.red, item.owner);
				return true;
			}
		}
		return false;
	}

	bool _Engage()
	{
		if (item.owner)
		{
			// This runs before the materials are captured, so whatever the Disengage handlers do
			// to the meshes is what gets saved and later restored.
			item.owner.gameObject.BroadcastMessage("Disengage", SendMessageOptions.DontRequireReceiver);//Unfortunately, the 1 argument version of BroadcastMessage is just the 2 argument version with SendMessageOptions.RequireReceiver specified. Bad design on the part of Unity, since the first argument is called options.
			// Captures each mesh's own materials; each gets them back on disengage.
			originalMaterials = new System.Collections.Generic.Dictionary<MeshRenderer, Material[]>();
			foreach (var i in item.owner.GetComponentsInChildren<MeshRenderer>())
			{
				if (i.name == armorMeshName)
				{
					continue;
				}
				originalMaterials[i] = i.materials;
				// Every renderer receives the same cloakingMaterial array.
				i.materials = cloakingMaterial;
			}
			if (ta)
				ta.targetable = false;
			item.SetLastUsedTime();
			// The player gets an inventory effect only while active and without a live one
			// already; every other case just logs the item name.
			if (item.owner == Zigfrak.player && item.owner != null && item.owner.gameObject.active && (effectItem == null || !effectItem.gameObject.active))
			{
				effectItem = Zigfrak.game.genericEffect.ApplyEffect(Zigfrak.playerInventory, 0.0f, this.name + "!");
				effectItem.isDebuff = false;
				effectItem.description = item.description;
				effectItem.image = item.image;
				effectItem.quality = item.quality;
			}
			else
				CombatConsole.Write(item.name + "!", item.owner);
			if (item.owner == Zigfrak.player && this.camera)
				this.camera.enabled = true;
			if (item.owner == Zigfrak.player && item.owner != null && item.owner.gameObject.active)
				Zigfrak.Flash();
			if (!effectDisabler)
				effectDisabler = item.owner.GetComponent<CloakingFieldEffectDisabler>();
			if (!effectDisabler)
				effectDisabler = item.owner.gameObject.AddComponent<CloakingFieldEffectDisabler>();
			if (effectDisabler)
				effectDisabler.effect = this;
			return true;
		}
		return false;
	}
}
