/*
 * Turns the owner of this item into a copy of the player. On enable it starts two coroutines.
 * Deploy copies the player's look, mass, name and stats onto the owner's unit and publishes it in
 * the static currentClone. SlowUpdate checks every 2.5 seconds whether to switch that unit's
 * faction.
 */
using UnityEngine;
using System.Collections;
using System;

[Serializable]
public class PlayerCloner : MonoBehaviour
{
	public String prefix;
	private Item item;
	private CombatUnit unit;
	public static CombatUnit currentClone;
	public Mission flipFactionOnScenario;
	public Faction flipFaction;
	
	/// <summary>
	/// Makes the faction switch happen at most once, until ResetStates clears it.
	/// </summary>
	private bool flipped;
	
	public virtual void ResetStates()
	{
		flipped = false;
	}
	
	public virtual void OnEnable()
	{
		item = transform.GetComponent(typeof(Item)) as Item;
		StartCoroutine(Deploy());
		StartCoroutine(SlowUpdate());
	}
	
	private IEnumerator SlowUpdate()
	{
		while (true)
		{
			yield return new WaitForSeconds (2.5f);
			_SlowUpdate();
		}
	}
	
	private void _SlowUpdate()
	{
		// The unit is null until Deploy has found an owner, so no switch happens before that.
		if (unit && flipFactionOnScenario && !flipped && flipFactionOnScenario.name == Mission.scenario.name)
		{
			unit.SetFaction((int) flipFaction);
			flipped = true;
		}
	}
	
	
	public virtual IEnumerator Deploy()
	{
		// Waits one frame before reading item.owner.
		yield return null;
		
		if (!item.owner)
			yield break;
		
		unit = item.owner.GetComponent(typeof(CombatUnit)) as CombatUnit;
		unit.thumbnail = Zigfrak.playerUnit.thumbnail;	
		unit.rigidbody.mass = Zigfrak.player.rigidbody.mass;
		
		MeshFilter playerMeshFilter = Zigfrak.player.GetComponent(typeof(MeshFilter)) as MeshFilter;
		MeshFilter myMeshFilter = item.owner.GetComponent(typeof(MeshFilter)) as MeshFilter;
		
		myMeshFilter.mesh = playerMeshFilter.mesh;
		
		item.owner.localScale = Zigfrak.player.localScale;
		
		var x=0;
		MeshRenderer[] rs = item.owner.GetComponentsInChildren<MeshRenderer>();
		for (int rsLength=rs.Length;x<rsLength;x++)
		{
			rs[x].materials = Zigfrak.player.renderer.materials;
		}
		
		// A null or empty prefix gives just the player's name; a prefix of "Clone" gives "Clone"
		// plus a space plus the name.
		if (!String.IsNullOrEmpty(prefix) && prefix != String.Empty)
			unit.name = prefix +" "+ Zigfrak.playerName;
		else
			unit.name = Zigfrak.playerName;
		
		currentClone = unit;
		
		yield return new WaitForSeconds(0.125f);
		
		TakeDamage td = unit.td;
		// The clone gets twice the player's base values, so a base health of 100 becomes 200.
		td.baseHealth = Zigfrak.playerTD.baseHealth * 2;
		td.baseShield = Zigfrak.playerTD.baseShield * 2;
		
		unit.SetLevel(Zigfrak.playerKC.GetMetric(Metric.Level));
		unit.kc.SetMetric(Metric.Experience, Zigfrak.playerKC.GetMetric(Metric.Experience));
	}
}
