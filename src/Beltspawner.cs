/*
 * Spawns copies of a prefab around a ring, one attempt every 10 / count seconds, disabling itself
 * once count have spawned or the angle reaches 360. Each attempt steps the angle by 360 / count
 * and adds a random offset of up to drift / 2 per axis. Attempts that land within minSpacing of a
 * collider on this object's layer are skipped but still use up their angle step, so fewer than
 * count prefabs may appear. Spawned copies are parented here, share this layer, and may be
 * randomly rotated and scaled.
 */
using System;
using UnityEngine;

[System.Serializable]
public class BeltSpawner : MonoBehaviour
{
    public Transform prefab;
    public float radius = 12500;
    public float minSpacing = 500;
    int haveCount = 0;
    float angle = 0;
    public int count = 10;
    public bool randomRot = true;
    public bool randomSize = true;
    public float drift = 500;
    public float nextSpawn;
    public bool doCollide = true;

    public virtual void Update()
    {
        if (haveCount >= count || angle >= 360) enabled = false;

        if (!prefab)
            return;

        if (Time.time < nextSpawn)
            return;

        // e.g. count 10 gives one attempt per second.
        nextSpawn = Time.time + 10f / count;

        // Temporary helper used only to turn the angle into a forward direction; destroyed on
        // every path.
        var go = new GameObject();

        var d = drift / 2;
        // Each axis gets 0 to d, then a random sign, e.g. drift 500 gives up to ±250.
        var offset = new Vector3(UnityEngine.Random.value * d, UnityEngine.Random.value * d, UnityEngine.Random.value * d);
        if (UnityEngine.Random.value >= 0.5f)
            offset.x = offset.x * -1;

        if (UnityEngine.Random.value >= 0.5f)
            offset.y = offset.y * -1;

        if (UnityEngine.Random.value >= 0.5f)
            offset.z = offset.z * -1;

        go.transform.position = transform.position;
        go.transform.rotation = transform.rotation;
        go.transform.parent = transform;
        var localRotation = go.transform.localRotation;
        var localEuler = localRotation.eulerAngles;
        localEuler.y = angle;
        localRotation.eulerAngles = localEuler;
        go.transform.localRotation = localRotation;
        angle += 360f / count;
        // Placed at radius / 2 along the rotated forward, e.g. 12500 gives 6250 from the centre.
        var pos = go.transform.position + offset + go.transform.forward * (radius / 2f);

        if (doCollide) {
            var hasCollide = false;
            var channels = Physics.OverlapSphere(pos, minSpacing);
            for (int i = 0, l = channels.Length; i < l; ++i)
                if (channels[i].gameObject.layer == this.gameObject.layer)
                    hasCollide = true;

            if (hasCollide) {
                Destroy(go);
                return;
            }
        }

        var newTransform = (Transform)Instantiate(prefab, pos,
            go.transform.rotation);

        if (randomRot) {
            // Random x and z angles keep the ring's y heading.
            var x = UnityEngine.Random.value * 360;
            var rotation = newTransform.rotation;
            var euler = rotation.eulerAngles;
            euler.x = x;
            rotation.eulerAngles = euler;
            newTransform.rotation = rotation;

            var z = UnityEngine.Random.value * 360;
            rotation = newTransform.rotation;
            euler = rotation.eulerAngles;
            euler.z = z;
            rotation.eulerAngles = euler;
            newTransform.rotation = rotation;
        }

        if (randomSize) {
            // One factor for all three axes, between 1 and 6, so proportions are kept.
            float s = UnityEngine.Random.value * 5;
            var scale = newTransform.localScale;
            scale.x = newTransform.localScale.x * (1 + s);
            newTransform.localScale = scale;
            scale = newTransform.localScale;
            scale.y = newTransform.localScale.y * (1 + s);
            newTransform.localScale = scale;
            scale = newTransform.localScale;
            scale.z = newTransform.localScale.z * (1 + s);
            newTransform.localScale = scale;
        }

        newTransform.parent = transform;
        newTransform.gameObject.layer = this.gameObject.layer;
        haveCount++;
        Destroy(go);
    }
}
