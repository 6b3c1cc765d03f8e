using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public class Counter : MonoBehaviour {
    /// <summary>
    /// Maps a label to the live transforms counted under it; a label is removed once its list
    /// empties.
    /// </summary>
    public static Dictionary<string, List<Transform>> counters;     //global counter tracking
    public string label = string.Empty;
    private Item item;
    public Item spawnItemAtZero;
    public bool allowNoOwner;
    private bool isDestroying;

    //calling AddCounter animator and certain events causes InvalidOperation exceptions, so use this instead
    //http://forum.unity3d.com/threads/71020
    public void Awake() {
        item = GetComponent<Item>();
        ResetStates();
    }

    public void ResetStates() {
        isDestroying = false;
    }

    public static void AddCounter(string key, Transform target) {
        if(counters == null) counters = new Dictionary<string, List<Transform>>();
        // Duplicate registrations of one target are ignored.
        if(!counters.ContainsKey(key)) counters[key] = new List<Transform>();
        if(!counters[key].Contains(target)) counters[key].Add(target);
    }

    public static void RemoveCounter(string key, Transform target) {
        if(counters == null) return;
        if(!counters.ContainsKey(key)) return;
        counters[key].Remove(target);
        if(counters[key].Count == 0) {
            // Removing the key is what OnDisable reads as "the group hit zero".
            counters[key] = null;
            counters.Remove(key);
        }
    }


    //using a coroutine because OnEnable is processed by the scheduler before everything
    //is enabled to begin processing, even if scripts have been instantiated and are
    //enabled on root objects in the Hierarchy. Counter parents must be inactive on
    //requests to zero out the counter if no others objects are scheduled for processing
    //soon
    private IEnumerator AddCounter() {
        // The registration runs on the next frame, and is skipped if destruction began in between.
        yield return null;
        if(isDestroying) yield break;
        AddCounter(label, transform);
    }


    public void OnEnable() {
        StartCoroutine(AddCounter());
        StartCoroutine(SlowUpdate());
    }

    public void OnDestroy() {
        isDestroying = true;
    }

    public void OnApplicationQuit() {
        isDestroying = true;
    }

    public void OnDisable() {
        // Destruction and quitting skip the zero check, so teardown never spawns items.
        if(isDestroying) return;
        //if last item, spawn a new item if set
        bool wasLast = false;
        // True whenever the label still had a list before removal; it counts as last only if the
        // removal deleted the key.
        if(counters != null && counters.ContainsKey(label)) wasLast = true;
        RemoveCounter(label, transform);
        if(wasLast && !counters.ContainsKey(label)) {
            SpawnItem();
        }
    }

    //arm your counters! otherwise they won't fizzle in spawned roots!
    private IEnumerator SlowUpdate() {
        // Owned counters check their owner every second and recycle themselves once it is gone or
        // inactive.
        if(allowNoOwner) yield break;

        while(true) {
            yield return new WaitForSeconds(1.0f);
            CheckForOwner();
        }
    }

    private void CheckForOwner() {
        if(item != null) if(item.owner == null || !item.owner.gameObject.active) {
            if(item.ownerInventory != null) item.ownerInventory.RemoveItem(item);
            item.Recycle();
        }
    }

    private void SpawnItem() {
        if(spawnItemAtZero == null || Zigfrak.playerInventory == null) return;

        //prevent spawn if mission is not current (active, animating, or another order is in progress)
        if(spawnItemAtZero.involvesMission != null) if(Mission.scenario == null || Mission.scenario.name != spawnItemAtZero.involvesMission.name) return;

        Item spawned = Item.Spawn(spawnItemAtZero.name);
        if(!Zigfrak.playerInventory.AddItem(spawned)) spawned.Recycle();
    }
}
