using UnityEngine;

/// <summary>
/// Runs one time, on the first tick after the item is active and held by the player, then the
/// coroutine ends.
/// </summary>
public class MassInfection : MonoBehaviour
{
	public Faction faction;
	public bool setTargetable;
	public Faction setFaction;
	public Item spawnItem;
	public UnitMutator applyMutator;
	public string requireTargetName = string.Empty;
	public bool downgradeStationType;
	private Item item;
	
	public virtual void Awake()
	{
		item = GetComponent<Item>();
	}
	
	public virtual void OnEnable()
	{
		StartCoroutine(SlowUpdate());
	}
	
	System.Collections.IEnumerator SlowUpdate()
	{
		for (;;)
		{
			yield return new WaitForSeconds(1);
			if (this.item == null || !this.item.gameObject.active)
				continue;
			if (this.item.owner == null || this.item.owner != Zigfrak.player)
				continue;
			foreach (TargetAcquire i in TargetAcquire.allTargets)
			{
				if (i == null || !i.gameObject.active)
					continue;
				// An empty requireTargetName matches by faction; otherwise only the name is
				// compared.
				if (requireTargetName == string.Empty)
				{
					if (i.faction != this.faction)
						continue;
				}
				else
				{
					if (i.name != requireTargetName)
						continue;
				}
				var unit = i.GetCombatUnit();
				if (!unit)
					continue;
				if (downgradeStationType && unit.type == UnitType.Station)
					MakeStationEvil(unit);
				i.targetable = setTargetable;
				if (setTargetable && i.isImposter)
					i.isImposter = false;//allow the cloaked targets to become uncloaked
				// Faction changes only when setFaction differs from the matched faction and is not
				// None.
				if (this.setFaction != this.faction && this.setFaction != Faction.None)
					unit.SetFaction((int)setFaction);
				if (this.spawnItem != null)
				{
					var spawned = Item.Spawn(this.spawnItem.name);
					// A spawned item the inventory rejects is recycled.
					if (!unit.inventory.AddItem(spawned))
						spawned.Recycle();
				}
				if (this.applyMutator != null)
				{
					unit.addedMutatorItems = false;//force re-equipping weapons
					unit.Mutate(this.applyMutator);
				}
			}
			yield break;
		}
	}

	/// <summary>
	/// Turns a station into a large hostile unit that picks its own targets, with all-round firing
	/// and turning and a hidden mesh.
	/// </summary>
	public virtual void MakeStationEvil(CombatUnit unit)
	{
		// Changing the type before EquipWeapons lets it equip as a large unit.
		unit.type = UnitType.Large;
		unit.EquipWeapons();
		unit.ta.targetable = true;
		foreach (TargetAcquire i in unit.GetComponentsInChildren(typeof(TargetAcquire)))
		{
			i.isStation = false;
			i.autoAcquire = true;
			i.isDummy = false;
			i.shortAttentionSpan = true;
			i.targetType = TargetType.Hostile;
		}
		foreach (Guidance i in unit.GetComponentsInChildren(typeof(Guidance)))
		{
			//all stations have narrow cones of fire by default
			i.wantShotAngle = 360;
			i.wantTurnAngle = 360;
		}
		foreach (Gunner i in unit.GetComponentsInChildren(typeof(Gunner)))
		{
			//because our new accuracy vs maneuverability system drastically slow down target tracking, we need to increase the ttl for all stationary enemies. see the Gunner vs turnSpeed code block.
			i.ttl *= 7.5f;
		}
		var rotation = unit.GetComponent<StationRotation>();
		Destroy(rotation);//stop station rotation from interfering with extra firepower
		var meshRenderer = unit.GetComponent<MeshRenderer>();
		// Assumes the unit has a MeshRenderer on its root.
		meshRenderer.enabled = false;
	}
}
