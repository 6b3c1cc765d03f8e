/*
 * Reacts to a layer-0 collider entering this trigger. It filters by player or by target name, then
 * gives the player items or queues their missions and plays a beep. It can also swap itself for a
 * replacement prefab, and it destroys the entering object unless the player was required.
 */
using UnityEngine;

[System.Serializable]
public class CollisionItemSpawner : MonoBehaviour {
    public Transform[] requireTargets;
    public bool requirePlayer;
    public Transform replaceWithPrefab;
    public Item[] spawnItems;
    public bool queuePendingMissions;

    public void OnTriggerEnter(Collider other) {
        if(other.gameObject.layer != 0) return;
        if(requirePlayer) {
            if(other.transform != Zigfrak.player) return;
        }
        else if(requireTargets != null && requireTargets.Length > 0) {
            bool found = false;

            //compare name because jumpdrive instantiates the exit portal with (Clone) appended
            foreach(Transform r in requireTargets) {
                if(r.name == other.name || r.name + "(Clone)" == other.name) { found = true; break; }
            }
            if(!found) return;
        }

        if(spawnItems != null && spawnItems.Length > 0) {
            for(int i = 0; i < spawnItems.Length; i++) {
                if(queuePendingMissions) InventoryUI.SetPendingMission(spawnItems[i].GetComponent<Mission>());

                else {
                    Item item = Item.Spawn(spawnItems[i].name);
                    if(!Zigfrak.playerInventory.AddItem(item)) {
                        item.Recycle();
                        Debug.LogWarning(this.name + " could not add item " + item.name, item);
                    }
                }
            }    
        }
        Zigfrak.game.cameraController.audio.PlayOneShot(Zigfrak.game.mouseDownBeep);
        

        if(replaceWithPrefab) {
            // The replacement takes this object's position, rotation and scale. This object is
            // deactivated, and the replacement is deactivated with a delay argument of 10. The
            // replacement is also registered to be recycled when the jump drive is used.
            Transform replacement = Recycler.Activate(replaceWithPrefab, transform.position, transform.rotation);
            replacement.localScale = transform.localScale;

            Recycler.Deactivate(this.gameObject);
            Recycler.Deactivate(replacement.gameObject, 10);

            DestroyOnEvent.Register(replacement.gameObject, ZigEvent.UsedJumpDrive, DestroyMethod.RecycleObject);
        }

        // Under requirePlayer the entering object is the player, so it is kept.
        if(!requirePlayer) Object.Destroy(other.gameObject);
    }
}
