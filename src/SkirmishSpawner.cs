using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// Randomly creates two dynamic fleets when one is nearby.

[System.Serializable]
public class SkirmishSpawner:MonoBehaviour {
	public Transform[] spawnerPrefabs;

	private List<Transform> spawners;
	private PositionManager pm;
	
	public static SkirmishSpawner current;
	
	// initial setup
	public void Start() {
		// The latest instance to start becomes the static current one.
		current = this;
		spawners = new List<Transform>();
		pm = PositionManager.current;
		Zigfrak.Sub(ZigEvent.EnteredArea, gameObject);
		Zigfrak.Sub(ZigEvent.UsedJumpDrive, gameObject);
	}

	// react to event
	public void OnEvent(RegistrarEvent ev) {
		switch(ev.eventName) {
		case ZigEvent.EnteredArea:
			Spawn();
			break;
		case ZigEvent.UsedJumpDrive:
			StartCoroutine(Despawn());
			break;
		}
	}

	// spawn stuff
	public void Spawn() {
		List<Faction> spawnFactions = new List<Faction>();
		Sector sector = PositionManager.currentSystem.GetComponent(typeof(Sector)) as Sector;
		if(sector.faction == Faction.None) return;
		spawnFactions.Add(sector.faction);
		if(!sector.homeFactionOnly) {
			Dictionary<Transform, bool> already = new Dictionary<Transform, bool>();
			already[PositionManager.currentSystem] = true;
			// Sectors are found by the nameplates' colliders within 5000 units on the galaxy
			// camera's layers: a star's plate holds its own Sector, a planet's its star's.
			Collider[] cols = Physics.OverlapSphere(PositionManager.currentSystem.position, 5000, Zigfrak.game.galaxyCamera.cullingMask);
			foreach(Collider col in cols) {
				Sector candidate = col.GetComponent<Nameplate>().sector;
				// A sector whose several colliders are hit is counted only once.
				if(already.ContainsKey(candidate.transform)) continue;
				already[candidate.transform] = true;
				if(candidate.faction == Faction.None) continue;
				if(spawnFactions.Contains(candidate.faction)) continue;
				// Each distinct nearby faction has an even chance of joining. The list is capped
				// at three factions, counting the home faction.
				if(Random.value < 0.5) continue;
				spawnFactions.Add(candidate.faction);
				if(spawnFactions.Count == 3) break;
			}
		}
		
		// Spawn one or two factions of ships as appropriate, but don't let them stick around often.
		foreach(Faction faction in spawnFactions) {
			// The faction's enum value indexes the prefab array; an empty slot skips that faction.
			if(!spawnerPrefabs[(int)faction]) continue;
			Transform prefab = spawnerPrefabs[(int)faction];
			Transform spawner = Recycler.Activate(prefab, Vector3.zero, Quaternion.identity);
			foreach(UnitSpawner us in spawner.GetComponents(typeof(UnitSpawner))) {
				if(faction != Faction.Freerunner) us.inactiveAfterScenario = true;
				// maxActive may be 0, so some fleets spawn no ships at all.
				us.maxActive = Random.Range(0, 5);
				us.spawnTime = Random.Range(.05f, 10);
				us.eliminationInterval = Random.Range(120, 600);
				us.waveInterval = Random.Range(.05f, 45);
				us.IncrementWaveTimer();
			}
			spawners.Add(spawner);
		}
	}
	
	// clean up
	public IEnumerator Despawn() {
		// Deactivation waits one frame after a jump.
		yield return null; // allow board to update
		foreach(Transform spawner in spawners) Recycler.Deactivate(spawner.gameObject);
		spawners.Clear();
	}
	
	public IEnumerator Refresh() {
		// Despawn must finish before Spawn, or the new spawners would be deactivated as well.
		yield return StartCoroutine(Despawn());
		Spawn();
	}
}
