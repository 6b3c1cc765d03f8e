/*
 * Spawns random prefab instances into a child container while mission, area and scenario
 * conditions allow, and removes them again on mission events, jumps or timers. Start arms three
 * timers, and the first wave waits one waveInterval. SlowUpdate then runs _SlowUpdate every
 * quarter second. Its first pass that clears the gates only builds the container; later passes
 * check eligibility, run periodic Despawn and call Spawn at most once per spawnTime until
 * maxActive children exist. OnEvent and the despawn timer both go through Despawn, which clears
 * dontAskQuestions when it finishes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public class AreaPrefabSpawner : MonoBehaviour {
	public Transform [] prefabs;
	int prefabIndex;
	public int maxActive = 12;
	public int minSpacing = 20000;
	public float waveInterval = 120;
	public float spawnTime = 5.0f;
	public float despawnTime = 60;
	public float randomSize = 1.0f;
	public float eliminationInterval = 0;
	float eliminationTimer;
	bool spawned;
	private float waveTimer;
	private float spawnTimer;
	private float despawnTimer;
	private Vector3 pos;
	public int childCount;
	public string containerName = string.Empty;
	public GameObject childContainer;
	public Mission isForMission;
	public bool despawnOnMissionComplete = true;
	public Mission [] prereqs;
	public bool dontAskQuestions;
	public string [] requireAreas;
	public bool playerOnly;
	public bool forceSpawn;
	public bool quantizePosition;
	public bool isSpawnpoint;
	public bool containerIsSpawnpoint;
	public Mission [] involvesMissions;
	public bool persistAcrossMissions;
	public Mission spawnAfterMission;
	public Mission despawnAfterMission;
	public bool stealCameraFocus;
	float stealFocusTimer;
	public bool useSystemContainer;
	public virtual void Start() {
		// Setting either mission bound turns on persistAcrossMissions, so the mission-event
		// subscriptions below and the IsBetweenMissions check in _SlowUpdate apply to such
		// spawners even without isForMission.
		if (spawnAfterMission || despawnAfterMission) persistAcrossMissions = true;
		Zigfrak.Sub(ZigEvent.UsedJumpDrive, gameObject);
		if (isForMission || persistAcrossMissions) {
			Zigfrak.Sub(ZigEvent.AcceptedMission, gameObject);
			if (despawnOnMissionComplete) Zigfrak.Sub(ZigEvent.CompletedMissionObjectives, gameObject);
			Zigfrak.Sub(ZigEvent.AbortedMission, gameObject);
			Zigfrak.Sub(ZigEvent.FailedMission, gameObject);
			Zigfrak.Sub(ZigEvent.HandedInMission, gameObject);
		}
		// Areas are only inherited when none were set in the inspector, and isForMission is
		// checked first, so its areas win over spawnAfterMission's.
		if (isForMission) if (requireAreas == null || requireAreas.Length == 0) requireAreas = isForMission.requireAreas;
		if (spawnAfterMission) if (requireAreas == null || requireAreas.Length == 0) requireAreas = spawnAfterMission.requireAreas;

		// With waveInterval 120 and despawnTime 60 at Time.time 10, the first spawn waits until
		// 130 and the first periodic despawn until 190.
		waveTimer = Time.time + waveInterval;
		spawnTimer = waveTimer;
		despawnTimer = waveTimer + despawnTime;
	}
	public virtual void OnEvent(RegistrarEvent _event) {
		if (_event.eventName == ZigEvent.UsedJumpDrive) {
			// A jump empties the container without conditions, because Despawn treats
			// dontAskQuestions as an override for every child.
			dontAskQuestions = true;
			Despawn();
			return;
		}

		// Every other event first clears the override, so only the mission checks below decide
		// what Despawn removes.
		dontAskQuestions = false;
		if (!isForMission) return;
		if (!_event.obj1) return;
		GameObject obj = _event.obj1;
		// Events are matched to this spawner by comparing the event object's name with the mission
		// asset's name.
		if (obj.name != isForMission.name) return;
		if (_event.eventName == ZigEvent.AbortedMission) {
			Despawn();
			return;
		}

		// Persisting spawners keep their instances after the mission is handed in or failed, but
		// an abort still despawns them.
		if (!persistAcrossMissions)
			if (_event.eventName == ZigEvent.HandedInMission || _event.eventName == ZigEvent.FailedMission) {
				Despawn();
				return;
			}

		if (despawnOnMissionComplete)
		if (_event.eventName == ZigEvent.CompletedMissionObjectives) {
			Despawn();
		}
	}
	public virtual void OnEnable() {
		StartCoroutine(SlowUpdate());
	}
	IEnumerator SlowUpdate() {
		while(true) {
			yield return new WaitForSeconds(0.25f);
			_SlowUpdate();
		}
	}
	void _SlowUpdate() {
		// Each early return below leaves every timer unchanged, so the spawner retries on the next
		// quarter-second pass.
		if (!Zigfrak.game) return;
		if (playerOnly && transform.parent != Zigfrak.player) return;
		if (Time.time < waveTimer) return;
		if (Time.time < eliminationTimer) return;
		if (useSystemContainer && !PositionManager.current.lastTarget) return;
		if (prereqs != null && prereqs.Length > 0) {
			if (Zigfrak.playerKC == null) return;
			foreach (Mission m in prereqs) {
				if (!Zigfrak.playerKC.missionHistory.ContainsKey(m.name)) return;
			}
		}

		// Creating the container takes a whole pass and nothing is spawned until the next one.
		if (!childContainer) {
			if (containerName == string.Empty) containerName = name + " prefab container";
			childContainer = UniversalSpawnSettings.MakeChildContainer(containerName, requireAreas, true);
			if (childContainer) {
				OrphanedUnitDespawner orphanedUnitDespawner = (OrphanedUnitDespawner)childContainer.GetComponent<OrphanedUnitDespawner>();
				if (orphanedUnitDespawner) {
					// The container's despawner receives the same persistence settings, so it
					// follows this spawner's rules for mission bounds.
					orphanedUnitDespawner.persistAcrossMissions = persistAcrossMissions;
					orphanedUnitDespawner.despawnAfterMission = despawnAfterMission;
				}
				// The container is placed at the current target's local position scaled by
				// PositionManager.galaxyScale, which is where containerIsSpawnpoint spawns would
				// appear.
				if (useSystemContainer) childContainer.transform.position = PositionManager.current.lastTarget.transform.localPosition * PositionManager.galaxyScale;
			}
		} else {

			bool goodToSpawn = true;
			// This is an else-if chain, so only the first applicable check counts; with required
			// areas met and persistAcrossMissions on, the player-on-mission check at the end is
			// never reached.
			if (isForMission && !isForMission.InRequiredArea()) goodToSpawn = false;
			else
				if (requireAreas != null && requireAreas.Length > 0 && !UniversalSpawnSettings.InRequiredArea(requireAreas)) goodToSpawn = false;
			else
				if (persistAcrossMissions) goodToSpawn = IsBetweenMissions();
			else
				if (isForMission && !forceSpawn && !Inventory.IsPlayerOnMission(isForMission)) goodToSpawn = false;

			if (!goodToSpawn) {
				// A failed check pushes the next wave a full waveInterval out and the next spawn a
				// further spawnTime after that.
				waveTimer = Time.time + waveInterval;
				spawnTimer = waveTimer + spawnTime;
				return;
			}

			// While a scenario mission runs, plain background spawners clear their instances and
			// back off, unless forced or tied to spawnAfterMission.
			if (!isForMission && !forceSpawn && Mission.scenario && !spawnAfterMission) {
				Despawn();
				waveTimer = Time.time + waveInterval;
				spawnTimer = waveTimer + spawnTime;
				return;
			}

			childCount = childContainer.transform.childCount;
			// Once a wave has filled up and eliminationInterval is nonzero, each pass pushes
			// eliminationTimer forward, and spawning waits until every child is gone plus one more
			// interval.
			if (spawned && eliminationInterval != 0) {
				eliminationTimer = Time.time + eliminationInterval;
				if (childCount == 0) spawned = false;
				return; // Don't run any more spawning logic this pass if eliminationInterval is active
			}
			// Without a main camera the pass ends here, before despawning or spawning.
			if (Camera.main) pos = Camera.main.transform.position; else return;
			if (Time.time > despawnTimer) {
				despawnTimer = Time.time + despawnTime;
				Despawn();
			}
			if (Time.time > spawnTimer) {
				// One spawn per interval: with spawnTime 5 and maxActive 12, filling the container
				// takes at least about 60 seconds, and longer if Spawn rejects positions.
				spawnTimer = Time.time + spawnTime;
				// Check here to prevent unnecessary calls to Inventory.IsPlayerOnMission, which can be expensive.
				if (!forceSpawn && isForMission && !Inventory.IsPlayerOnMission(isForMission)) {
					spawnTimer = Time.time + 5.0f;
					waveTimer = Time.time + waveInterval;
					return;
				}
				if (childCount >= maxActive) {
					// Reaching the cap marks the wave as spawned, which starts elimination mode,
					// and delays the next wave by waveInterval.
					spawned = true;
					waveTimer = Time.time + waveInterval;
					return;
				}
				Spawn();
			}
		}
	}
	public virtual void DontAsk() {
		dontAskQuestions = true;
	}
	public virtual void Despawn() {
		if (!childContainer) return;

		bool canDespawn = false;
		// A mission spawner may only keep its instances while the player is on that mission or it
		// persists across missions; otherwise every child matches the removal test below.
		if (persistAcrossMissions || isForMission && Inventory.IsPlayerOnMission(isForMission)) canDespawn = true;

		// Children are copied first so that removing them does not change the transform collection
		// while it is being enumerated.
		List<Transform> list = new List<Transform>();

		foreach (Transform prefabInstance in childContainer.transform) {
			list.Add(prefabInstance);
		}

		foreach (Transform prefabInstance in list) {
			// A child is removed on the override, on the mission or scenario rules, or when
			// UniversalSpawnSettings.ShouldDespawn rejects its position.
			if (dontAskQuestions || (isForMission && !canDespawn) || (!isForMission && Mission.scenario && !forceSpawn) || UniversalSpawnSettings.ShouldDespawn(prefabInstance.position)) {
				bool active = prefabInstance.gameObject.active;
				// An inactive instance is activated only for the destroy call and then deactivated
				// again.
				if (!active) prefabInstance.gameObject.active = true;
				CombatUnit combatUnit = prefabInstance.GetComponent<CombatUnit>();
				// Instances without a CombatUnit use DestroyMethod.Set and those with one use
				// DestroyMethod.Despawn.
				Zigfrak.DestroyWithMethod(prefabInstance.gameObject, combatUnit == null ? DestroyMethod.Set : DestroyMethod.Despawn);
				if (!active) prefabInstance.gameObject.active = false;
			}
		}

		list.Clear();
		list = null;
		dontAskQuestions = false;
	}
	public virtual void Spawn() {
		// The prefabs array must hold at least one entry, or the lookup below fails.
		prefabIndex = Random.Range(0, prefabs.Length);
		Vector3 pos = Vector3.zero;
		// Position priority is the spawner's own position, then the container's, then a random one
		// that must pass spacing checks.
		if (isSpawnpoint) pos = transform.position;
		else if (containerIsSpawnpoint) pos = childContainer.transform.position;
		else {
			pos = UniversalSpawnSettings.RandomPosition();
			if (quantizePosition) pos = UniversalSpawnSettings.QuantizePosition(pos, minSpacing);
			// A rejected position skips this spawn; spawnTimer has already advanced, so the next
			// try comes one spawnTime later.
			if (!UniversalSpawnSettings.CanSpawnHere(pos, minSpacing)) return;
		}
		Transform prefab = prefabs[prefabIndex];
		Transform prefabInstance = Recycler.Activate(prefab, pos, prefab.rotation);
		if (randomSize != 0) {
			// Scale is reset to the prefab's before multiplying so that it does not compound if
			// the activated instance kept an earlier scale; with randomSize 1 and prefab scale 2
			// the result lies between 2 and 4.
			prefabInstance.localScale = prefabs[prefabIndex].localScale;
			prefabInstance.localScale = prefabInstance.localScale * (1.0f + Random.value * randomSize);
		}
		prefabInstance.position = pos;
		prefabInstance.parent = childContainer.transform;
		if (quantizePosition) prefabInstance.rotation = UniversalSpawnSettings.OrbitalRotation(pos);
		TargetAcquire targetAcquire = prefabInstance.GetComponent<TargetAcquire>();
		if (targetAcquire && targetAcquire.targetable) TargetAcquire.AddTarget(targetAcquire);
		if (stealCameraFocus && CutScene.current && Time.time > stealFocusTimer) {
			CameraController camera = Zigfrak.game.cameraController;
			if (!camera.target || camera.target.name != prefabInstance.name) {
				camera.target = prefabInstance.transform;
				// The camera stays on the new instance for 15 to 30 seconds, and stealFocusTimer
				// blocks further steals until that time.
				camera.attractTimer = Time.time + 15 + Random.value * 15;
				stealFocusTimer = camera.attractTimer;
			}
		}
	}
	bool IsBetweenMissions() {
		// The spawner counts as between missions when its own mission is the running scenario and
		// already appears in the player's mission history; otherwise UnitSpawner decides from the
		// two mission bounds.
		if (Zigfrak.playerKC && isForMission && Zigfrak.playerKC.missionHistory.ContainsKey(isForMission.name) && Mission.scenario && isForMission.name == Mission.scenario.name) return true;
		return UnitSpawner.IsBetweenMissions(spawnAfterMission, despawnAfterMission);
	}
}
