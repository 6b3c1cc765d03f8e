/*
 * Keeps a pool of pickups in the world. A quarter-second coroutine checks timers and the area,
 * combat and mission conditions, then spawns at most one pickup per spawnTime into a child
 * container. Once maxActive pickups are present, it waits waveInterval before the next wave.
 * Despawn deactivates pickups on a timer, on a jump-drive event, or when the owning mission ends.
 * The container is created on the first eligible tick, and every spawn and despawn decision counts
 * or walks its children.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityScript.Lang;
using UnityEngine;

[Serializable]
public class AreaPickupSpawner : MonoBehaviour
{
    public Item[] items;
    private int itemIndex;
    public int maxActive;
    public int minSpacing;
    public float waveInterval;
    public float spawnTime;
    public float despawnTime;
    public float eliminationInterval;
    private float eliminationTimer;
    private bool spawned;
    private float waveTimer;
    private float spawnTimer;
    private float despawnTimer;
    private Vector3 pos;
    public int childCount;
    public GameObject childContainer;
    public string containerName;
    public Mission isLootForMission;
    public bool forceSpawn;
    private bool dontAskQuestions;
    public string[] requireAreas;
    public string[] disableInAreas;
    public bool isSpawnpoint;
    public bool containerIsSpawnpoint;
    public bool playerOnly;
    public bool inCombatOnly;
    private bool onMission;
    public bool expandContainers;

    /// <summary>
    /// Defaults: up to 12 pickups, one spawn attempt every 5 seconds, a new wave every 120 seconds
    /// and a despawn sweep every 60 seconds.
    /// </summary>
    public AreaPickupSpawner()
    {
        maxActive = 12;
        minSpacing = 20000;
        waveInterval = 120f;
        spawnTime = 5f;
        despawnTime = 60f;
        containerName = string.Empty;
    }
    public virtual void Awake()
    {
        // Nothing spawns before the first wave interval has passed; with the defaults the first
        // spawn attempt is at 120 s and the first despawn sweep at 180 s.
        waveTimer = Time.time + waveInterval;
        spawnTimer = waveTimer;
        despawnTimer = waveTimer + despawnTime;
        Zigfrak.Sub(ZigEvent.UsedJumpDrive, base.gameObject);
        if ((bool) isLootForMission)
        {
            Zigfrak.Sub(ZigEvent.AcceptedMission, base.gameObject);
            Zigfrak.Sub(ZigEvent.CompletedMissionObjectives, base.gameObject);
            Zigfrak.Sub(ZigEvent.AbortedMission, base.gameObject);
            Zigfrak.Sub(ZigEvent.FailedMission, base.gameObject);
            Zigfrak.Sub(ZigEvent.HandedInMission, base.gameObject);
            // Mission loot starts from the player's current mission state and then follows it
            // through the mission events subscribed above.
            onMission = Inventory.IsPlayerOnMission(isLootForMission);
        }
        // Mission loot with no areas of its own uses the mission's required areas, which are
        // passed on when the container is made.
        if ((bool) isLootForMission && (requireAreas == null || requireAreas.Length == 0))
        {
            requireAreas = isLootForMission.requireAreas;
        }
    }

    /// <summary>
    /// Makes the next Despawn deactivate every child regardless of mission state or position;
    /// Despawn clears the flag when it finishes.
    /// </summary>
    public virtual void DontAsk()
    {
        dontAskQuestions = true;
    }

    public virtual void OnEvent(RegistrarEvent @event)
    {
        if (@event.eventName == ZigEvent.UsedJumpDrive)
        {
            // A jump clears the whole container unconditionally, so the flag is set for this one
            // call only.
            this.dontAskQuestions = true;
            this.Despawn();
            this.dontAskQuestions = false;
        }
        else
        {
            // Any other event discards a pending DontAsk request.
            this.dontAskQuestions = false;
            if (!(!(bool) isLootForMission))
            {
                if (!(!(bool) @event.obj1))
                {
                    GameObject eventObj = @event.obj1;
                    // Mission events are matched by comparing the event object's name with the
                    // mission's name.
                    if (!(eventObj.name != isLootForMission.name))
                    {
                        if (@event.eventName == ZigEvent.AcceptedMission)
                        {
                            onMission = true;
                        }
                        else if (@event.eventName == ZigEvent.AbortedMission || @event.eventName == ZigEvent.CompletedMissionObjectives || @event.eventName == ZigEvent.HandedInMission || @event.eventName == ZigEvent.FailedMission)
                        {
                            onMission = false;
                            Despawn();
                        }
                    }
                }
            }
        }
    }

    public virtual void OnEnable()
    {
        AreaPickupSpawner spawner = this;
        StartCoroutine(spawner.SlowUpdate());
    }

    private IEnumerator SlowUpdate()
    {
        while (true)
        {
            // Checks run four times a second rather than every frame, so each timer below can fire
            // up to a quarter second late.
            yield return new WaitForSeconds(0.25f);
            _SlowUpdate();
        }
    }

    private void _SlowUpdate()
    {
        if (!Zigfrak.game)
        {
            return;
        }
        // With playerOnly set, the spawner works only while it is parented directly to the player.
        if (this.playerOnly && this.transform.parent != Zigfrak.player)
        {
            return;
        }
        if (!(Time.time < waveTimer))
        {
            if (!this.inCombatOnly || (Zigfrak.playerTD && Zigfrak.playerTD.InCombat()))
            {
                if (!(Time.time < eliminationTimer))
                {
                    if (!(this.disableInAreas != null && this.disableInAreas.Length != 0 && UniversalSpawnSettings.InRequiredArea(this.disableInAreas)))
                    {
                        if (childContainer)
                        {
                            // Mission loot, unless forced, waits until the player is on the
                            // mission and inside its area, checking again every 10 seconds.
                            if (!(this.forceSpawn || (!(bool) this.isLootForMission || (Inventory.IsPlayerOnMission(this.isLootForMission) && this.isLootForMission.InRequiredArea()))))
                            {
                                waveTimer = Time.time + 10f;
                            }
                            else if (this.forceSpawn || ((bool) isLootForMission || (!(bool) Mission.scenario)))
                            {
                                childCount = childContainer.transform.childCount;
                                // After a full wave with eliminationInterval set, spawning stops
                                // and the container is rechecked only every eliminationInterval
                                // seconds. Once every pickup is gone, spawned resets and a later
                                // check refills the container.
                                if (this.spawned && this.eliminationInterval != 0f)
                                {
                                    eliminationTimer = Time.time + this.eliminationInterval;
                                    if (childCount == 0)
                                    {
                                        this.spawned = false;
                                    }
                                }
                                else if (Camera.main)
                                {
                                    pos = Camera.main.transform.position;
                                    // The despawn sweep runs every despawnTime seconds while waves
                                    // are active and removes pickups by Despawn's rules.
                                    if (Time.time > despawnTimer)
                                    {
                                        despawnTimer = Time.time + despawnTime;
                                        this.Despawn();
                                    }
                                    if (Time.time > spawnTimer)
                                    {
                                        spawnTimer = Time.time + spawnTime;
                                        if (!forceSpawn && (bool) isLootForMission && !Inventory.IsPlayerOnMission(isLootForMission))
                                        {
                                            waveTimer = Time.time + waveInterval;
                                            spawnTimer = waveTimer + spawnTime;
                                        }
                                        else if (childCount < maxActive)
                                        {
                                            Spawn();
                                        }
                                        else
                                        {
                                            // When the container is full, the wave is marked done
                                            // and topping up waits a full waveInterval.
                                            spawned = true;
                                            waveTimer = Time.time + waveInterval;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                Despawn();
                                waveTimer = Time.time + 10f;
                            }
                        }
                        else
                        {
                            // The container is made on this tick, and spawning can start from the
                            // next one.
                            if (containerName == string.Empty)
                            {
                                this.containerName = transform.name + " pickup container";
                            }
                            childContainer = UniversalSpawnSettings.MakeChildContainer(containerName, requireAreas, false);
                        }
                    }
                }
            }
            else
            {
                // Out of combat while inCombatOnly is set, the wave is postponed by a full
                // waveInterval.
                waveTimer = Time.time + waveInterval;
            }
        }
    }

    public virtual void Despawn()
    {
        // onMission is recomputed here, and forceSpawn counts as being on the mission, so forced
        // mission loot is not removed for that reason.
        onMission = false;
        if (forceSpawn || ((bool) isLootForMission && Inventory.IsPlayerOnMission(isLootForMission)))
        {
            onMission = true;
        }
        if (!childContainer)
        {
            return;
        }
        // Children are copied to a list first, so the walk covers a fixed set even if deactivation
        // changes the container's children.
        List<Transform> hash = new List<Transform>();
        IEnumerator enumerator = UnityRuntimeServices.GetEnumerator(childContainer.transform);
        while (enumerator.MoveNext())
        {
            object current = enumerator.Current;
            hash.Add((Transform)current);
            UnityRuntimeServices.Update(enumerator, current);
        }
        IEnumerator enumerator2 = UnityRuntimeServices.GetEnumerator(hash);
        while (enumerator2.MoveNext())
        {
            object current2 = enumerator2.Current;
            Transform ti = (Transform)current2;
            // Removal order: everything on a DontAsk or jump request, then all mission loot when
            // off the mission, then all ordinary pickups while a scenario runs. Otherwise only
            // pickups whose position ShouldDespawn accepts are removed.
            if (dontAskQuestions)
            {
                Recycler.Deactivate(ti.gameObject);
                UnityRuntimeServices.Update(enumerator2, ti);
                continue;
            }
            if ((bool) isLootForMission && !onMission)
            {
                Recycler.Deactivate(ti.gameObject);
                UnityRuntimeServices.Update(enumerator2, ti);
                continue;
            }
            if (!(forceSpawn || ((bool) isLootForMission || (!(bool) Mission.scenario))))
            {
                Recycler.Deactivate(ti.gameObject);
                UnityRuntimeServices.Update(enumerator2, ti);
                continue;
            }
            if (UniversalSpawnSettings.ShouldDespawn(ti.position))
            {
                Recycler.Deactivate(ti.gameObject);
                UnityRuntimeServices.Update(enumerator2, ti);
            }
        }
        hash.Clear();
        hash = null;
        dontAskQuestions = false;
    }

    public virtual void Spawn()
    {
        itemIndex = UnityEngine.Random.Range(0, items.Length);
        Vector3 v3;
        v3 = default(Vector3);
        if (containerIsSpawnpoint)
        {
            v3 = childContainer.transform.position;
        }
        else if (isSpawnpoint)
        {
            v3 = transform.position;
        }
        else
        {
            // A random position rejected by CanSpawnHere with minSpacing abandons this attempt;
            // the next try comes one spawnTime later.
            v3 = UniversalSpawnSettings.RandomPosition();
            if (!UniversalSpawnSettings.CanSpawnHere(v3, minSpacing))
            {
                return;
            }
        }
        Item item = null;
        // With expandContainers set, a container item is replaced by a random item from its loot
        // table, and an empty table skips the attempt.
        if (expandContainers && (items[itemIndex].type == ItemType.Container))
        {
            LootTableSet component = items[itemIndex].GetComponent<LootTableSet>();
            Item[] itArray = component.itemSet.Items();
            if (itArray.Length == 0)
            {
                return;
            }
            item = itArray[UnityEngine.Random.Range(0, itArray.Length)];
        }
        else
        {
            item = items[itemIndex];
        }
        UnityEngine.Transform pickup = Pickup.Spawn(item, v3);
        if ((bool) pickup)
        {
            // Parenting the pickup into the container makes it count toward childCount and lets
            // Despawn reach it.
            pickup.parent = childContainer.transform;
        }
        else
        {
            Debug.LogError(name + " could not spawn pickup for " + item.name);
        }
    }

    public virtual void Main()
    {
    }
}
