/*
 * Spawns waves of enemy units whose types depend on the colour of a splat-map pixel at the
 * player's galaxy sector. SetPrefabs turns the sector into image coordinates and fills the prefab
 * list from the colour sets, and PreorderUnits asks UnitPrespawner to prepare those prefabs. A
 * coroutine ticks every 0.25 seconds and runs the timers: a periodic despawn sweep, the wait
 * between waves, and spawn pacing until _maxActive tracked units exist. Events clear units on
 * jumps, area exits and accepted missions, and rebuild the prefab list on entering a system or
 * spawning. Recycled units are dropped from units.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public class SplatUnitSpawner : MonoBehaviour {

	public List<CombatUnit> units;

	public Texture2D splatMap;

	public Transform[] redSet;
	public Transform[] greenSet;
	public Transform[] blueSet;
	public Transform[] blackSet;

	public float galaxyRadius = 2*16000;

	public int maxActive = 4;
	public bool scaleMaxActiveWithLevel;
	/// <summary>
	/// Effective unit cap read by _SlowUpdate, set only by ScaleMaxActive and never above
	/// maxActive.
	/// </summary>
	private int _maxActive;

	public int minSpacing = 20000;

	public float waveInterval = 120;

	public float spawnTime = 1.5f;
	public float despawnTime = 60.0f;

	private float waveTimer;
	private float spawnTimer;
	private float despawnTimer;

	/// <summary>
	/// Faction keys mapped to true once the "Incoming" message has been shown in the current wave;
	/// cleared when the cap is reached.
	/// </summary>
	private Hashtable alerted = new Hashtable();
	[HideInInspector] public bool offensive;

	private Vector3 pos;
	public bool shareMaterials = true;
	private Material[] myMaterials;

	public Transform target;
	public GameObject childContainer;
	public string containerName = string.Empty;
	private int total = 0;
	public Transform spawnPoint;

	private List<Transform> prefabs;
	private bool dontAskQuestions;

	public float randomDespawnTime;
	private float randomDespawnTimer;
	public int randomDespawnCount;

	public int requireLevel;
	private bool waitingForJump;

	public static List<SplatUnitSpawner> allSpawners = new List<SplatUnitSpawner>();

	/// <summary>
	/// Each channel above 0.5 adds its set, so a pixel of (1,1,0) adds both red and green. Black
	/// needs grayscale below 0.01, which means every channel is near zero, so the black set never
	/// mixes with the others.
	/// </summary>
	public virtual void SetPrefabs() {
		var coords = ImageCoords((int)Zigfrak.game.positionManager.galaxySector.x, (int)Zigfrak.game.positionManager.galaxySector.z);
		var color = splatMap.GetPixel((int)coords.x, (int)coords.y);

		// Cleared first so prefabs from the previous system don't carry over.
		prefabs.Clear();

		if (color.r > 0.5f) {
			foreach (var xform in redSet) prefabs.Add(xform);
		}
		if (color.g > 0.5f) {
			foreach (var xform in greenSet) prefabs.Add(xform);
		}
		if (color.b > 0.5f) {
			foreach (var xform in blueSet) prefabs.Add(xform);
		}
		if (color.grayscale < 0.01f) {
			foreach (var xform in blackSet) prefabs.Add(xform);
		}
	}

	public virtual void PreorderUnits() {
		// Set when a scenario is running and cleared only by UsedJumpDrive or ExitedArea, so no
		// preorders happen until then.
		if (waitingForJump) return;
		if (Mission.scenario != null) {
			waitingForJump = true;
			return;
		}

		if (UnitPrespawner.current) {
			var refillNow = false;
			// Only prefabs the prespawner doesn't hold yet are ordered; one failed Preorder is
			// enough to pull the refill forward.
			foreach (var prefab in prefabs) {
				if (UnitPrespawner.current.units == null || !UnitPrespawner.current.units.ContainsKey(prefab.name)) {
					var didPreorder = UnitPrespawner.current.Preorder(prefab.name);
					if (!didPreorder) refillNow = true;
				}
			}
			if (refillNow) {
				// Only moves nextRefillTime earlier, to at most 2.5 seconds from now.
				if (UnitPrespawner.current.nextRefillTime > Time.time + 2.5f) {
					UnitPrespawner.current.nextRefillTime = Time.time + 2.5f;
				}
			}
		}
	}

	public virtual void ScaleMaxActive() {
		if (!scaleMaxActiveWithLevel) {
			_maxActive = maxActive;
			return;
		}

		var obsMaxActive = 4;
		// Level 2 gives 3 and level 1 gives 1; the result is then capped at maxActive. With no
		// player it stays 4.
		if (Zigfrak.playerKC) obsMaxActive = (int)(Zigfrak.playerKC.GetMetric(Metric.Level)*1.5f);
		if (obsMaxActive <= maxActive) _maxActive = obsMaxActive;
		else _maxActive = maxActive;
	}

	public virtual void Start() {
		// Because of this clamp, _maxActive never exceeds 4.
		if (maxActive > 4) maxActive = 4;

		allSpawners.Add(this);
		// Only spawners other than the defensive ones (PositionManager.FactionForArea) announce waves.
		offensive = !name.StartsWith("__Defensive Unit Spawner");

		units = new List<CombatUnit>();

		// The first wave waits half an interval, e.g. 60 seconds for 120. If waveInterval is 0 or
		// less, waveTimer stays 0 and never holds spawning back.
		if (waveInterval > 0) waveTimer = Time.time + waveInterval*0.5f;
		ScaleMaxActive();

		prefabs = new List<Transform>();

		spawnTimer = Time.time+spawnTime;

		// These materials are later copied onto each spawned unit.
		if (shareMaterials && transform.renderer) myMaterials = transform.renderer.sharedMaterials;

		Zigfrak.Sub(ZigEvent.AcceptedMission, gameObject);
		Zigfrak.Sub(ZigEvent.ExitedArea, gameObject);
		Zigfrak.Sub(ZigEvent.UsedJumpDrive, gameObject);
		Zigfrak.Sub(ZigEvent.EnteredSystem, gameObject);
		Zigfrak.Sub(ZigEvent.SpawningUnits, gameObject);
		Zigfrak.Sub(ZigEvent.RecycledUnit, gameObject);
	}

	public virtual void OnEvent(RegistrarEvent @event) {
		if (@event.eventName==ZigEvent.RecycledUnit) {
			if (!@event.obj1) return;

			var obj = @event.obj1 as GameObject;
			// Units this spawner doesn't track aren't in the list, so removing them changes
			// nothing.
			units.Remove(obj.GetComponent<CombatUnit>());

			return;
		}

		if (@event.eventName==ZigEvent.AcceptedMission && Mission.scenario != null) {
			// dontAskQuestions makes Despawn recycle every tracked unit, wherever it is.
			dontAskQuestions = true;
			Despawn();
			dontAskQuestions = false;
			return;
		} else if (@event.eventName==ZigEvent.UsedJumpDrive || @event.eventName==ZigEvent.ExitedArea) {
			dontAskQuestions = true;
			Despawn();
			dontAskQuestions = false;
			// After a jump or exit, preorders and spawning may resume.
			waitingForJump = false;
		} else if (@event.eventName==ZigEvent.EnteredSystem || @event.eventName==ZigEvent.SpawningUnits) {
			SetPrefabs();
			PreorderUnits();
		}
	}

	public virtual void OnEnable() {
		StartCoroutine(SlowUpdate());
	}

	private IEnumerator SlowUpdate() {
		while (true) {
			yield return new WaitForSeconds(0.25f);

			_SlowUpdate();
		}
	}

	private void _SlowUpdate() {
		if (!Zigfrak.game) return;
		if (Zigfrak.game.positionManager.IsJumping()) return;

		// purge troublesome units
		if (Time.time > despawnTimer) {
			despawnTimer = Time.time + despawnTime;
			Despawn();
			return;
		}

		if (waitingForJump) return;

		if (Mission.scenario) {
			waitingForJump = true;
			// Holds spawning until the next jump and pushes the wave back 10 seconds.
			waveTimer = Time.time+10.0f;
			return;
		}

		if (Time.time < waveTimer) return;

		// do stuff
		if (!childContainer) childContainer = UniversalSpawnSettings.MakeChildContainer(transform.name+" unit container", null, false);
		else {
			var total = units.Count;

			// do we need more stuff?
			if (total >= _maxActive) {
				ScaleMaxActive();
				waveTimer = Time.time+waveInterval;
				alerted.Clear();
			}
			else {
				if (spawnPoint) pos = spawnPoint.position;
				else if (target) pos = target.position;
				else if (Camera.main) pos = Camera.main.transform.position;

				if (Time.time > spawnTimer) {
					spawnTimer = Time.time+spawnTime;
					if (total < _maxActive) Spawn();
				}
			}
		}
	}

	public virtual void Despawn() {
		// Iterates over a copy because entries are removed during the loop. Destroyed entries are
		// always dropped; live ones are dropped if a scenario is running, if dontAskQuestions is
		// set, or if ShouldDespawn agrees.
		foreach (var unit in units.GetRange(0, units.Count)) {
			if (!unit || Mission.scenario || dontAskQuestions || UniversalSpawnSettings.ShouldDespawn(unit.transform.position)) {
				units.Remove(unit);
				if (unit) unit.Recycle();
			}
		}
	}

	public virtual Vector2 ImageCoords(int x, int z) {
		var imgCoords = new Vector2();
		// Maps -galaxyRadius..+galaxyRadius onto 0..width; with galaxyRadius 32000 and width 256,
		// x = 0 gives 128.
		imgCoords.x = ((x+galaxyRadius)/(galaxyRadius*2))*splatMap.width;
		imgCoords.y = ((z+galaxyRadius)/(galaxyRadius*2))*splatMap.height;
		return imgCoords;
	}

	/// <summary>
	/// Uses the same channel tests as SetPrefabs but returns the defaultFaction of each matching
	/// prefab; repeated factions collapse into one key.
	/// </summary>
	public virtual Dictionary<Faction, bool> FactionsForPosition(int x, int z) {
		var coords = ImageCoords(x, z);
		var imgX = coords.x;
		var imgZ = coords.y;
		var color = splatMap.GetPixel((int)imgX, (int)imgZ);

		var factions = new Dictionary<Faction, bool>();

		if (color.r > 0.5f) {
			foreach (var xform in redSet) {
				var profile = xform.GetComponent<UnitProfile>();
				factions[profile.defaultFaction] = true;
			}
		}
		if (color.g > 0.5f) {
			foreach (var xform in greenSet) {
				var profile = xform.GetComponent<UnitProfile>();
				factions[profile.defaultFaction] = true;
			}
		}
		if (color.b > 0.5f) {
			foreach (var xform in blueSet) {
				var profile = xform.GetComponent<UnitProfile>();
				factions[profile.defaultFaction] = true;
			}
		}
		if (color.grayscale < 0.01f) {
			foreach (var xform in blackSet) {
				var profile = xform.GetComponent<UnitProfile>();
				factions[profile.defaultFaction] = true;
			}
		}

		return factions;
	}

	public virtual void Spawn() {
		var sys = PositionManager.currentSystem;
		if (!sys) return;

		var pos = UniversalSpawnSettings.RandomPosition();
		if (!UniversalSpawnSettings.CanSpawnHere(pos, minSpacing)) return;

		// Thrown before the prefab list is read, and this spawner subscribes to it, so its
		// SetPrefabs and PreorderUnits run first.
		Zigfrak.Throw(ZigEvent.SpawningUnits, gameObject, null);

		if (prefabs.Count==0) return;

		// go, go gadget spawner
		var rnd = Random.Range(0, prefabs.Count);
		var prefab = prefabs[rnd];

		// A prefab the prespawner hasn't prepared is ordered, and this attempt ends; a later tick
		// retries.
		if (UnitPrespawner.current.units==null || !UnitPrespawner.current.units.ContainsKey(prefab.name)) {
			UnitPrespawner.current.Preorder(prefab.name);

			if (UnitPrespawner.current.nextRefillTime > Time.time + 2.5f) {
				UnitPrespawner.current.nextRefillTime = Time.time + 2.5f;
			}
			return;
		}

		var level = 0;
		var nameplate = sys.GetComponent<Nameplate>();
		if (nameplate != null) level = nameplate.level;
		if (level==0) {
			if (Zigfrak.playerKC) level = Zigfrak.playerKC.GetMetric(Metric.Level);
			else level = 1;
		}
		// The int Range excludes its upper bound, so level 10 becomes 8 to 12; anything at 0 or
		// below becomes 1.
		level = Random.Range(level+-2, level+3);
		if (level <= 0) level = 1;

		// A rolled level below requireLevel drops this attempt.
		if (level < requireLevel) return;

		var obj = UnitSpawner.SpawnWithMutator(prefab.name, null, level, true);

		obj.SetLevel(level);

		units.Add(obj);

		var profile = prefab.GetComponent<UnitProfile>();
		obj.SetFaction((int)profile.defaultFaction);

		obj.ScaleUnitToThreatLevel();

		var xform = obj.transform;
		xform.position = pos;

		xform.parent = childContainer.transform;

		if (!Zigfrak.game.positionManager.WasRecentlyJumping()) UnitSpawner.SpawnJumpEffect(xform);

		var control = xform.GetComponent<TargetAcquire>();

		// A missing Hashtable key returns null, which doesn't equal true, so each faction is
		// announced once per wave. Only offensive spawners with a wave timer announce.
		if (!true.Equals(alerted[control.faction]) && offensive && waveTimer > 0) {
			StatusConsole.Write("Incoming "+control.faction+" units detected");
			alerted[control.faction] = true;
		}

		if (myMaterials != null && shareMaterials) {
			// An empty cached array is re-read from this object's renderer.
			if (myMaterials.Length==0) myMaterials = transform.renderer.sharedMaterials;
			xform.renderer.materials = myMaterials;
		}

		if (target) {
			control.target = target;
		}
		else {
			control.target = null;
		}

		// Counts successful spawns over the spawner's lifetime, separate from the local count in
		// _SlowUpdate.
		total++;
	}

}
