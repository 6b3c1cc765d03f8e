/*
 * Spawns waves of combat units around the player, parents them under a shared container object and
 * removes them again when they are far away, behind the camera or no longer allowed by mission
 * state. Awake sets timers and subscribes to jump, mission and recycle events, and OnEvent reacts
 * to those events by changing onMission or despawning. OnEnable starts a coroutine that calls
 * _SlowUpdate every spawnTime or waveInterval seconds, and each call may despawn stale units and
 * spawn at most one new unit. Unit names must already be pooled by UnitPrespawner.current;
 * otherwise they are preordered and spawning waits for a later tick. The units list and
 * childContainer are the shared state that spawn and despawn paths both update.
 */
using System.Collections.Generic;

[System.Serializable]
public class UnitSpawner : UnityEngine.MonoBehaviour {
    public UnitSpawner() {
        spawnWithItems = true;
        maxActive = 4;
        minSpacing = 2500;
        waveInterval = 120f;
        spawnTime = 5f;
        despawnTime = 60f;
        shareMaterials = true;
        containerName = string.Empty;
        spawnJumpEffect = true;
    }
    private static string systemName = "System";
    private static string escortsString = " Escorts";
    public virtual void AddUnit(CombatUnit unit) => units.Add(unit);
    public virtual void Awake() {
        // Caps maxActive at 4 whatever the inspector value, which also bounds how many units one
        // wave can add.
        if (maxActive > 4) maxActive = 4;
        // A spawner flagged inactiveDuringScenario is switched off outside the between-missions
        // state, and none of the setup below runs for it.
        if (inactiveDuringScenario && !IsBetweenMissions()) gameObject.active = false; else {
            if (!inactiveDuringScenario) if (spawnAfterMission != null || despawnAfterMission != null) persistAcrossMissions = true;
            if (UnitPrespawner.current != null) {
                bool needsRefill = false;
                // Preorders every configured unit name the prespawner pool lacks; needsRefill is
                // set only when a preorder call returns false.
                foreach (string unitName in unitNames) if (UnitPrespawner.current.units == null || !UnitPrespawner.current.units.ContainsKey(unitName)) if (!UnitPrespawner.current.Preorder(unitName)) needsRefill = true;
                // Only ever brings nextRefillTime forward to 2.5 seconds from now and never delays
                // a refill that is already due sooner.
                if (needsRefill && !(UnitPrespawner.current.nextRefillTime <= UnityEngine.Time.time + 2.5f)) UnitPrespawner.current.nextRefillTime = UnityEngine.Time.time + 2.5f;
            }
            units = new System.Collections.Generic.List<CombatUnit>();
            // The first wave is due one full waveInterval after Awake, and despawning waits
            // despawnTime longer; at time 10 with the defaults, both waveTimer and spawnTimer
            // become 130 and despawnTimer becomes 190.
            waveTimer = UnityEngine.Time.time + waveInterval;
            spawnTimer = waveTimer;
            despawnTimer = waveTimer + despawnTime;
            // An empty requireAreas is filled from the owning mission, or failing that from
            // spawnAfterMission, so mission spawners follow their mission's areas.
            if (isSpawnerForMission != null && (requireAreas == null || requireAreas.Length == 0)) requireAreas = isSpawnerForMission.requireAreas;
            else if (spawnAfterMission != null && (requireAreas == null || requireAreas.Length == 0)) requireAreas = spawnAfterMission.requireAreas;
            if (childContainer == null) MakeChildContainer();
            // These three subscriptions cover the events that OnEvent handles for every spawner.
            Zigfrak.Sub(ZigEvent.UsedJumpDrive, gameObject);
            Zigfrak.Sub(ZigEvent.AcceptedMission, gameObject);
            Zigfrak.Sub(ZigEvent.RecycledUnit, gameObject);
            // Mission end events matter only to mission-bound or persistent spawners.
            if (isSpawnerForMission != null || persistAcrossMissions) {
                Zigfrak.Sub(ZigEvent.CompletedMissionObjectives, gameObject);
                Zigfrak.Sub(ZigEvent.AbortedMission, gameObject);
                Zigfrak.Sub(ZigEvent.FailedMission, gameObject);
                Zigfrak.Sub(ZigEvent.HandedInMission, gameObject);
                // Sets the starting onMission so a spawner created mid-mission does not wait for
                // an AcceptedMission event that has already passed.
                if (persistAcrossMissions) onMission = IsBetweenMissions(); else if (isSpawnerForMission != null) onMission = Inventory.IsPlayerOnMission(isSpawnerForMission);
            }
        }
    }
    public virtual void OnEvent(RegistrarEvent @event) {
        if (@event.eventName == ZigEvent.UsedJumpDrive) {
            // A jump drive use clears the wave state and recycles every tracked unit, and
            // waitingForJump is cleared so a spawner paused by inactiveAfterScenario can resume.
            ResetTimers();
            waitingForJump = false;
            DespawnAll();
        } else {
            if (@event.obj1 == null) return;
            UnityEngine.GameObject obj = @event.obj1;
            if (obj == null) return;
            // A recycled unit is dropped from the list whatever its origin; Remove does nothing
            // for units this spawner never tracked.
            if (@event.eventName == ZigEvent.RecycledUnit) units.Remove(obj.GetComponent<CombatUnit>()); else {
                if (persistAcrossMissions) {
                    // Persistent spawners ignore which mission the event names and despawn as soon
                    // as the between-missions window closes.
                    if (!IsBetweenMissions()) {
                        onMission = false;
                        Despawn();
                        return;
                    }
                } else {
                    if (((UnityEngine.Object) isSpawnerForMission) == null) return;
                    // Non-persistent spawners react only to events whose object name matches their
                    // own mission.
                    if (obj.name != isSpawnerForMission.name) return;
                }
                // Completed objectives end the spawning only when the spawner's faction is Hated
                // by the player's faction; otherwise the units stay until hand-in, abort or
                // failure.
                if (@event.eventName == ZigEvent.CompletedMissionObjectives && TargetAcquire.ReputationForFaction(faction, Zigfrak.playerTA.faction) != Reputation.Hated) return;
                if (@event.eventName == ZigEvent.AcceptedMission) onMission = true; else if (!persistAcrossMissions) if (@event.eventName == ZigEvent.AbortedMission || @event.eventName == ZigEvent.FailedMission || @event.eventName == ZigEvent.CompletedMissionObjectives || @event.eventName == ZigEvent.HandedInMission) {
                    onMission = false;
                    Despawn();
                }
            }
        }
    }
    public virtual void OnApplicationQuit() => isQuitting = true;
    public virtual void OnDestroy() => isDestroying = true;
    public virtual void OnDisable() {
        if (isQuitting || isDestroying) return;
        if (gameObject == null) return;
        // Turns the spawner back on if it is disabled while it is the current cutscene's own
        // object.
        if (CutScene.current != null && CutScene.current.transform == transform) gameObject.active = true;
    }
    /// <summary>
    /// Pushes back only the next wave and re-arms the wave message, leaving the spawn, despawn and
    /// elimination timers as they are.
    /// </summary>
    public virtual void IncrementWaveTimer() {
        waveTimer = UnityEngine.Time.time + waveInterval;
        alerted = false;
    }
    public virtual void ResetTimers() {
        waveTimer = UnityEngine.Time.time + waveInterval;
        spawnTimer = waveTimer;
        despawnTimer = waveTimer + despawnTime;
        eliminationTimer = 0;
        spawned = false;
        nextAlertTime = 0;
        alerted = false;
    }
    public virtual void OnEnable() {
        ResetTimers();
        StartCoroutine(SlowUpdate());
    }
    /// <summary>
    /// Uses a long pause when the last counted children already fill maxActive and a short one
    /// otherwise; childCount is refreshed only inside _SlowUpdate, so the choice uses the previous
    /// tick's count.
    /// </summary>
    private System.Collections.IEnumerator SlowUpdate() {
        for (; ; ) {
            if (childCount >= maxActive) yield return new UnityEngine.WaitForSeconds(waveInterval); else yield return new UnityEngine.WaitForSeconds(spawnTime);
            _SlowUpdate();
        }
    }
    private void _SlowUpdate() {
        if (Zigfrak.game == null) return;
        // With playerOnly, the spawner acts only while it is parented directly under the player
        // transform.
        if (playerOnly && ((UnityEngine.Object) transform.parent) != Zigfrak.player) return;
        // Despawning runs on its own despawnTime cadence before the wave checks, so stale units
        // are cleared even while spawning is paused; important spawners skip it.
        if (!(UnityEngine.Time.time <= despawnTimer) && !isImportant) {
            despawnTimer = UnityEngine.Time.time + despawnTime;
            Despawn();
        }
        if (waitingForJump) return;
        if (!(UnityEngine.Time.time >= waveTimer)) return;
        if (persistAcrossMissions) {
            if (!IsBetweenMissions()) {
                IncrementWaveTimer();
                return;
            }
        } else {
            // A plain spawner pauses during any scenario and, with inactiveAfterScenario, stops
            // until the next jump drive use.
            if (isSpawnerForMission == null && !isImportant && Mission.scenario != null) {
                IncrementWaveTimer();
                if (inactiveAfterScenario) waitingForJump = true;
                return;
            }
            if (isSpawnerForMission != null && !onMission && !isImportant) {
                IncrementWaveTimer();
                return;
            }
        }
        if (!UniversalSpawnSettings.InRequiredArea(requireAreas)) return;
        if (!(UnityEngine.Time.time >= eliminationTimer)) return;
        if (childContainer == null) MakeChildContainer();
        if (childContainer == null) return;
        childCount = childContainer.transform.childCount;
        // With a nonzero eliminationInterval, a finished wave blocks new spawns until the
        // container is empty, and emptiness is rechecked every eliminationInterval seconds.
        if (spawned && eliminationInterval != 0) {
            eliminationTimer = UnityEngine.Time.time + eliminationInterval;
            if (childCount == 0) spawned = false;
        } else if (!(UnityEngine.Time.time <= spawnTimer)) {
            spawnTimer = UnityEngine.Time.time + spawnTime;
            if (persistAcrossMissions) {
                // Mission state is checked again here because it may have changed since the wave
                // gate above.
                if (!IsBetweenMissions()) {
                    waveTimer = UnityEngine.Time.time + waveInterval;
                    spawnTimer = UnityEngine.Time.time + spawnTime;
                    return;
                }
            } else if (isSpawnerForMission != null && !Inventory.IsPlayerOnMission(isSpawnerForMission) && !isImportant) {
                waveTimer = UnityEngine.Time.time + waveInterval;
                spawnTimer = UnityEngine.Time.time + spawnTime;
                return;
            }
            if (childCount < maxActive) Spawn(); else {
                spawned = true;
                IncrementWaveTimer();
            }
        }
    }
    public virtual void DontAsk() => dontAskQuestions = true;
    public virtual void DespawnAll() {
        // Iterates a copy of the list because the loop removes entries from units.
        foreach (CombatUnit unit in units.GetRange(0, units.Count)) {
            units.Remove(unit);
            if (unit != null) unit.Recycle();
        }
    }
    public virtual void Despawn() {
        // After DontAsk, the next Despawn clears every unit regardless of distance or mission, and
        // only that one call does so.
        if (dontAskQuestions) {
            DespawnAll();
            dontAskQuestions = false;
        } else {
            if (persistAcrossMissions) {
                if (!IsBetweenMissions()) {
                    DespawnAll();
                    return;
                }
            } else if (isSpawnerForMission == null && Mission.scenario != null && !isImportant || isSpawnerForMission != null && !onMission) {
                DespawnAll();
                return;
            }
            foreach (CombatUnit unit in units.GetRange(0, units.Count)) {
                if (unit == null || !unit.gameObject.active || UniversalSpawnSettings.ShouldDespawn(unit.transform.position)) {
                    units.Remove(unit);
                    if (unit != null) unit.Recycle();
                }
            }
        }
    }
    /// <summary>
    /// The unit must be non-null, because Recycle is called without a check.
    /// </summary>
    public virtual void Despawn(CombatUnit unit) {
        units.Remove(unit);
        unit.Recycle();
    }
    public static void SpawnJumpEffect(UnityEngine.Transform spawn) {
        // Skips the effect when the unit is behind the main camera, where screen-space z is
        // negative.
        if (UnityEngine.Camera.main != null) if (!(UnityEngine.Camera.main.WorldToScreenPoint(spawn.position).z >= 0)) return;
        UnityEngine.Transform effect = Recycler.Activate(Zigfrak.game.jumpEffect, spawn.position, spawn.rotation);
        Recycler.Deactivate(effect.gameObject, 3);
        effect.name = Zigfrak.game.jumpEffect.name;
        // An impulse of mass times 12500 against forward changes velocity by 12500 units per
        // second opposite the facing, whatever the unit's mass.
        spawn.rigidbody.AddForce(spawn.forward * spawn.rigidbody.mass * -12500, UnityEngine.ForceMode.Impulse);
    }
    public static void SpawnJumpOutEffect(UnityEngine.Transform spawn) {
        // When the unit is behind the camera this returns before Recycle, so the unit is left in
        // place.
        if (UnityEngine.Camera.main != null) if (!(UnityEngine.Camera.main.WorldToScreenPoint(spawn.position).z >= 0)) return;
        UnityEngine.Vector3 forward = spawn.forward;
        // The effect is placed 12500 units behind the unit along its forward axis.
        UnityEngine.Vector3 effectPosition = spawn.position + forward * -12500;
        UnityEngine.Transform effect = Recycler.Activate(Zigfrak.game.jumpOutEffect, effectPosition, spawn.rotation);
        Recycler.Deactivate(effect.gameObject, 3);
        effect.name = Zigfrak.game.jumpOutEffect.name;
        CombatUnit unit = spawn.GetComponent<CombatUnit>();
        // The unit is recycled one second later, while it is set as a trigger with no drag and
        // sent backward at 12500 units per second.
        unit.Recycle(1f);
        spawn.collider.isTrigger = true;
        spawn.rigidbody.drag = 0;
        spawn.rigidbody.AddForce(forward * -12500, UnityEngine.ForceMode.VelocityChange);
    }
    public virtual void Spawn() {
        // Integer Random.Range excludes its upper bound, so every index from 0 to Length-1 can be
        // picked.
        unitIndex = UnityEngine.Random.Range(0, unitNames.Length);
        string unitName = unitNames[unitIndex];
        // A name not yet pooled is preordered, the refill is pulled forward, and this tick spawns
        // nothing; a later tick may pick the same or another name.
        if (UnitPrespawner.current.units == null || !UnitPrespawner.current.units.ContainsKey(unitName)) {
            UnitPrespawner.current.Preorder(unitName);
            if (!(UnitPrespawner.current.nextRefillTime <= UnityEngine.Time.time + 2.5f)) UnitPrespawner.current.nextRefillTime = UnityEngine.Time.time + 2.5f;
        } else {
            UnityEngine.Vector3 position;
            position = default(UnityEngine.Vector3);
            if (containerIsSpawnpoint) position = childContainer.transform.position; else if (spawnPoint != null) position = spawnPoint.position; else {
                position = UniversalSpawnSettings.RandomPosition();
                // A random position that is crowded, out of range or blocked during a jump or
                // station dock cancels this spawn without retrying.
                if (!UniversalSpawnSettings.CanSpawnHere(position, minSpacing)) return;
            }
            int level = 1;
            int variance = default(int);
            KillCount killCount;
            // A defaultLevel of 0 means the unit scales to the player; with player level 10 the
            // integer variance of -2 to 1 gives level 8 to 11 before additionalLevel is added.
            if (defaultLevel == 0) {
                if (Zigfrak.player != null) {
                    killCount = Zigfrak.playerKC;
                    level = killCount.GetMetric(Metric.Level);
                    variance = UnityEngine.Random.Range(-2, 2);
                    level += variance;
                }
            } else level = defaultLevel;
            level += additionalLevel;
            // The clamp keeps low-level players from receiving level 0 or negative units.
            if (level < 1) level = 1;
            CombatUnit unit = SpawnWithMutator(unitName, mutator, level, spawnWithItems);
            UnityEngine.Transform unitTransform = unit.transform;
            unitTransform.position = position;
            unitTransform.parent = childContainer.transform;
            if (spawnJumpEffect) SpawnJumpEffect(unitTransform);
            AddUnit(unit);
            unit.SetFaction((int) faction);
            if (scaleToThreatLevel) unit.ScaleUnitToThreatLevel();
            if (shareMaterials && transform.renderer != null) {
                // Caches the spawner's own shared materials on first use and copies them to each
                // spawned unit's renderer.
                if (myMaterials == null || myMaterials.Length == 0) myMaterials = transform.renderer.sharedMaterials;
                if (myMaterials != null && myMaterials.Length != 0) unitTransform.renderer.materials = myMaterials;
            }
            total++;
            // The wave message is shown at most once per wave, because alerted is reset only by
            // IncrementWaveTimer or ResetTimers.
            if (!alerted && !string.IsNullOrEmpty(waveMessage) && waveMessage != string.Empty && !(UnityEngine.Time.time <= nextAlertTime)) {
                SubtitleConsole.Write(waveMessage, Zigfrak.game.yellow);
                alerted = true;
                nextAlertTime += waveInterval;
            }
            if (lookAtPlayer && Zigfrak.player != null) {
                // The unit is turned to face along the line from the player through the unit's own
                // position; a zero vector is skipped because LookRotation needs a nonzero
                // direction.
                UnityEngine.Vector3 direction = unit.transform.position - Zigfrak.player.position;
                if (direction != UnityEngine.Vector3.zero) {
                    direction.Normalize();
                    unit.transform.rotation = UnityEngine.Quaternion.LookRotation(direction);
                }
            }
            if (autoLook && Zigfrak.playerTA != null) {
                Zigfrak.playerTA.SetTarget(unit.transform);
                LookAtTarget.Look();
            } else if (stealCameraFocus && CutScene.current != null && !(UnityEngine.Time.time <= stealFocusTimer)) {
                CameraController cameraController = Zigfrak.game.cameraController;
                // Focus is taken only when the camera has no target or a target with another name,
                // and stealFocusTimer then blocks further steals for the 15 to 30 second attract
                // period.
                if (!(cameraController.target != null) || cameraController.target.name != unit.name) {
                    cameraController.target = unit.transform;
                    cameraController.attractTimer = UnityEngine.Time.time + 15f + UnityEngine.Random.value * 15f;
                    stealFocusTimer = cameraController.attractTimer;
                }
            }
        }
    }
    private void MakeChildContainer() {
        if (childContainer == null) {
            // An empty containerName defaults to the spawner's name followed by " Escorts", and it
            // is saved so later calls look up the same container.
            if (containerName == string.Empty) containerName = transform.name + escortsString;
            // The helper returns an existing object with that name, so spawners with matching
            // names share one container.
            childContainer = UniversalSpawnSettings.MakeChildContainer(containerName, requireAreas, true);
            if (childContainer != null) {
                OrphanedUnitDespawner despawner = childContainer.GetComponent<OrphanedUnitDespawner>();
                if (despawner != null) {
                    despawner.persistAcrossMissions = persistAcrossMissions;
                    despawner.despawnAfterMission = despawnAfterMission;
                }
                // Units already inside a reused container are adopted into the list so despawn
                // passes can reach them.
                foreach (UnityEngine.Transform child in childContainer.transform) {
                    CombatUnit unit = child.GetComponent<CombatUnit>();
                    if (unit != null) units.Add(unit);
                }
            }
        }
    }
    /// <summary>
    /// Counts as between missions while this spawner's own mission is both in the player's history
    /// and the current scenario; otherwise it falls back to the spawn-after and despawn-after
    /// missions.
    /// </summary>
    private bool IsBetweenMissions() => !(Zigfrak.playerKC != null && isSpawnerForMission != null && Zigfrak.playerKC.missionHistory.ContainsKey(isSpawnerForMission.name) && Mission.scenario != null && isSpawnerForMission.name == Mission.scenario.name) ? IsBetweenMissions(spawnAfterMission, despawnAfterMission) : true;
    public static bool IsBetweenMissions(Mission start, Mission end) {
        int result;
        // No kill count gives false, a completed end mission gives false, a completed start
        // mission gives true, a start mission not yet done gives false, and no missions at all
        // give true.
        if (Zigfrak.playerKC == null) result = 0; else if (end != null && Zigfrak.playerKC.missionHistory.ContainsKey(end.name)) result = 0; else if (start != null && Zigfrak.playerKC.missionHistory.ContainsKey(start.name)) result = 1; else if (start != null) result = 0; else result = 1;
        return result != 0;
    }
    public static CombatUnit SpawnWithMutator(string unitName, UnitMutator m, int level, bool withItems) {
        CombatUnit unit = null;
        UnitMutator appliedMutator = null;
        UnitProfile profile = CombatUnit.LookupProfile(unitName);
        // A profile mutator is used only when no mutator is passed and a random value falls below
        // mutationChance; a mutationChance of 0.25 applies one about a quarter of the time.
        if (m == null && profile.mutators != null && profile.mutators.Length != 0 && !(UnityEngine.Random.value >= profile.mutationChance)) {
            unit = CombatUnit.Spawn(unitName, level, withItems);
            appliedMutator = profile.mutators[UnityEngine.Random.Range(0, profile.mutators.Length)];
        }
        if (unit == null) {
            unit = CombatUnit.Spawn(unitName, level, withItems);
            appliedMutator = m;
        }
        if (withItems) {
            unit.lazyLootTables = profile.lazyLootTables;
            // Starts adding loot only once, skipping units that already have items or are still
            // adding them.
            if (!unit.addedItems && !unit.addingItems) Zigfrak.game.StartCoroutine(unit.AddItems());
        } else unit.lazyLootTables = null;
        if (appliedMutator != null) unit.Mutate(appliedMutator);
        return unit;
    }
    public string[] unitNames;
    /// <summary>
    /// Stores the last random index chosen by Spawn.
    /// </summary>
    private int unitIndex = 0;
    public bool spawnWithItems;
    public int maxActive = 4;
    /// <summary>
    /// Radius of the overlap test that CanSpawnHere uses for random positions.
    /// </summary>
    public int minSpacing = 2500;
    public float waveInterval = 120f;
    public float spawnTime = 5f;
    public float despawnTime = 60f;
    private float waveTimer = 0f;
    private float spawnTimer = 0f;
    private float despawnTimer = 0f;
    /// <summary>
    /// Zero turns off the wait for a wave to be eliminated before the next one starts.
    /// </summary>
    public float eliminationInterval = 0;
    private float eliminationTimer = 0;
    private bool spawned = false;
    /// <summary>
    /// Child count from the last tick that reached the container check, also read by SlowUpdate to
    /// pick its delay.
    /// </summary>
    private int childCount = 0;
    public bool shareMaterials = true;
    private UnityEngine.Material[] myMaterials;
    public UnityEngine.Transform target;
    public UnityEngine.GameObject childContainer;
    public string containerName = string.Empty;
    private int total = 0;
    public UnityEngine.Transform spawnPoint;
    public bool containerIsSpawnpoint;
    public Faction faction;
    public List<CombatUnit> units;
    public UnitMutator mutator;
    public Mission isSpawnerForMission;
    public bool onMission = false;
    public bool isImportant = false;
    public int defaultLevel = 0;
    public int additionalLevel = 0;
    public string[] requireAreas;
    /// <summary>
    /// Set by DontAsk and cleared by the next Despawn, which then removes every unit.
    /// </summary>
    private bool dontAskQuestions = false;
    public string waveMessage;
    private bool alerted = false;
    private float nextAlertTime = 0f;
    public bool spawnJumpEffect = true;
    public bool playerOnly = false;
    public bool persistAcrossMissions;
    public Mission spawnAfterMission;
    public Mission despawnAfterMission;
    public bool autoLook = false;
    public bool stealCameraFocus = false;
    public bool lookAtPlayer = false;
    public bool inactiveDuringScenario = false;
    private float stealFocusTimer = 0;
    private bool isQuitting = false;
    private bool isDestroying = false;
    public bool scaleToThreatLevel = false;
    public bool inactiveAfterScenario = false;
    private bool waitingForJump = false;
}
