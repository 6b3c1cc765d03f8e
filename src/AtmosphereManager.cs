/*
 * Spawns an atmosphere prefab when the system camera comes within 11.25 units of the position
 * manager's last target and destroys it once the camera moves past that limit. The target's
 * Nameplate supplies the scale via spawnPrefab, and its localPosition times 1000 gives both the
 * point measured against and the spawn position.
 */
using UnityEngine;

[System.Serializable]
public class AtmosphereManager : MonoBehaviour
{
    Nameplate plate;
    public Transform atmospherePrefab;
    Transform atmosphere;

    public virtual void  Update()
    {
        if (!Zigfrak.game || !Zigfrak.player) return;
        var positionManager = Zigfrak.game.positionManager;
        if (!positionManager) return;
        if (!positionManager.lastTarget) return;
        print("have last target " + positionManager.lastTarget.name);
        // The plate is cached and only looked up again when the target changes.
        if (!plate || plate.transform != positionManager.lastTarget) {
            plate = (Nameplate)positionManager.lastTarget.GetComponent(typeof(Nameplate));
            if (!plate) return;
        }
        print("have plate");
        if (!plate.spawnPrefab) return;
        print("have spawnPrefab " + plate.spawnPrefab.name);
        var maxDistance = 10f;
        var d = Vector3.Distance(Zigfrak.game.systemCamera.transform.position, plate.transform.localPosition * 1000);
        var limit = maxDistance + 1.25f;
        print("Have distance " + d + ", scale " + maxDistance + ", limit " + limit);
        // At exactly the limit neither branch runs; at most one atmosphere exists at a time.
        if (d < limit && !atmosphere) {
            atmosphere = (Transform)Instantiate(atmospherePrefab, plate.transform.localPosition * 1000, Quaternion.identity);
            atmosphere.localScale = plate.spawnPrefab.localScale;
        } else if (d > limit && atmosphere)
            Destroy(atmosphere.gameObject);
    }
}
