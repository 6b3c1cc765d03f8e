/*
 * Counts an item down to an explosion three times a second. Awake records the armed state and
 * OnEnable restores it, so a reactivated bomb starts armed or disarmed as configured, with a fresh
 * full delay. While disarmed, the deadline keeps sliding forward. While armed, the item
 * description shows the remaining seconds and the player gets warnings. At zero the bomb removes
 * itself or its pickup, scatters random fragments, damages and pushes colliders within radius,
 * plays an effect and may give the player an item.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class Timebomb : MonoBehaviour {
    public string filterName = "";
    public float delay = 10.0f;
    public int amount = 5000;
    public int timeLeft = 10;
    public float radius = 5000.0f;
    public bool isArmed = true;
    private bool wasArmed = true;
    public Transform explosionPrefab;
    public Pickup pickup;
    public Transform[] fingerPrefabs;
    public int numFingers = 10;
    private float detonateTime;
    private Item item;
    private float nextWarning;

    public Item spawnItem;
    public bool addHate;
    public Transform replaceWreckPrefab;

    public virtual void Awake() {
        // wasArmed holds the inspector value so OnEnable can restore it each time the object is
        // reused.
        wasArmed = isArmed;
        item = GetComponent<Item>();
    }

    public virtual void OnEnable() {
        isArmed = wasArmed;
        detonateTime = Time.time + delay;
        StartCoroutine(SlowUpdate());
    }

    private IEnumerator SlowUpdate() {
        while (true) {
            yield return new WaitForSeconds(0.333f);
            _SlowUpdate();
        }
    }

    private void _SlowUpdate() {
        if (transform.parent && !pickup) {
            // The bomb looks up a Pickup on its parent once. If one is found, detonation destroys
            // that pickup rather than only the bomb.
            pickup = transform.parent.GetComponent<Pickup>();
        }
        if (!isArmed) {
            // bomb is disarmed
            detonateTime = Time.time + delay;
        } else {
            timeLeft = (int)Mathf.Round(detonateTime - Time.time);
            item.description = "Detonation in " + InventoryUI.TimeRemainingLabel(timeLeft);
            // Warnings fire on multiples of five seconds, including zero. Because ticks come every
            // third of a second, the same rounded second repeats, so nextWarning blocks repeats
            // for one second.
            if (Time.time > nextWarning && timeLeft % 5 == 0) {
                if (item.owner == Zigfrak.player) {
                    SubtitleConsole.Write("Carrying Bomb! " + item.name + " (" + item.description + ")", Zigfrak.game.orange);
                    nextWarning = Time.time + 1.0f;
                } else if (Zigfrak.player) {
                    var dist = Vector3.Distance(Zigfrak.player.position, transform.position);
                    // Other players' or dropped bombs warn only within this fixed distance. The
                    // second timer still advances either way.
                    if (dist <= 12500) {
                        SubtitleConsole.Write("Nearby Bomb! " + item.name + " (" + item.description + ")", Zigfrak.game.orange);
                    }
                    nextWarning = Time.time + 1.0f;
                }
            }
            if (timeLeft <= 0) {
                // detonate
                if (pickup) {
                    pickup.transform.parent = null;
                    Destroy(pickup.gameObject);
                } else {
                    transform.parent = null;
                    // Destroy is deferred to the end of the frame, so transform.position below is
                    // still readable.
                    Destroy(gameObject);
                }

                var pos = transform.position;

                if (fingerPrefabs != null && numFingers > 0 && fingerPrefabs.Length > 0) {
                    // The fragment count is random: with numFingers 10 and a roll of 0.43, num is
                    // 4.3 and i runs 0 to 4, giving five fragments. A roll of zero gives none.
                    var num = Random.value * numFingers;
                    for (var i = 0; i < num; ++i) {
                        var x = Random.value - 0.5f;
                        var y = Random.value - 0.5f;
                        var z = Random.value - 0.5f;
                        var pos2 = new Vector3(pos.x + x, pos.y + y, pos.z + z);
                        var newRot = Quaternion.LookRotation(pos2 - pos);
                        // Random.value can return exactly 1.0. The modulo wraps the resulting
                        // index, equal to the array length, back to zero.
                        var prefab = fingerPrefabs[(int)(Random.value * fingerPrefabs.Length % fingerPrefabs.Length)];
                        Transform finger;
                        var prefItem = prefab.GetComponent<Item>();
                        // Prefabs carrying an Item spawn as pickups that last 60 seconds. Other
                        // prefabs are recycled effects that last 5 to 10 seconds.
                        if (prefItem) {
                            finger = Pickup.Spawn(prefItem, pos2);
                            Recycler.Deactivate(finger.gameObject, 60);
                        } else {
                            finger = Recycler.Activate(prefab, pos2, newRot);
                            Recycler.Deactivate(finger.gameObject, 5 + Random.value * 5);
                        }
                        finger.parent = Gunner.projectiles;
                        foreach (StopEmitting stopEmitting in finger.GetComponentsInChildren<StopEmitting>()) {
                            stopEmitting.ResetStates();
                        }
                    }
                }

                var explosionForce = 2500;
                Collider[] colliders = Physics.OverlapSphere(transform.position, radius, Zigfrak.game.mainCamera.cullingMask);
                for (var i = 0; i < colliders.Length; ++i) {
                    if (!colliders[i]) {
                        continue;
                    }
                    TakeDamage takeDamage = colliders[i].GetComponent<TakeDamage>();
                    // Damage falls between half and all of amount: 5000 gives 2500 to 5000.
                    var damageAmount = amount * 0.5f;
                    damageAmount += amount * 0.5f * Random.value;
                    if (takeDamage) {
                        // Only targets whose faction hates the player's faction get the
                        // replacement wreck and the optional hate.
                        if (takeDamage.ta && takeDamage.ta.ReputationForFaction(Zigfrak.playerTA.faction) == Reputation.Hated) {
                            if (replaceWreckPrefab) {
                                takeDamage.wreckPrefab = replaceWreckPrefab;
                            }
                            if (addHate) {
                                TakeDamage.AddHateFromSource(takeDamage.ta, Zigfrak.playerTA, Zigfrak.playerTD, Zigfrak.player, 1);
                            }
                        }
                        takeDamage.TakeDamageLite((int)damageAmount, DamageScope.HealthAndShield, transform.name, Color.red);
                    }
                    if (!(colliders[i].rigidbody)) {
                        continue;
                    }
                    // The bomb never pushes its own collider. Other rigidbodies are pushed
                    // directly away from the blast point.
                    if (colliders[i].transform == transform) {
                        continue;
                    }
                    var dir = colliders[i].transform.position - pos;
                    dir.Normalize();
                    colliders[i].rigidbody.AddForce(dir * explosionForce);
                }
                if (explosionPrefab) {
                    var expl = Recycler.Activate(explosionPrefab, transform.position, Quaternion.identity);
                    if (Gunner.projectiles)
                        expl.parent = Gunner.projectiles;
                    Recycler.Deactivate(expl.gameObject, 5);
                }
                if (spawnItem) {
                    var newItem = Item.Spawn(spawnItem.name);
                    // If the inventory refuses the spawned item, it is recycled instead.
                    if (!Zigfrak.playerInventory.AddItem(newItem))
                        newItem.Recycle();
                }
            }
        }
    }
}
