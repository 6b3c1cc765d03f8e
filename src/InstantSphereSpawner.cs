/*
 * On Awake, places count copies of prefab obtained from Recycler.Activate at random offsets around
 * this object, each parented to it.
 */
using UnityEngine;

[System.Serializable]
public class InstantSphereSpawner : MonoBehaviour
{
    public Transform prefab;
    public int range = 12500;
    public int count = 10;

    public void Awake()
    {
        Vector3 offset;
        Transform spawnInstance;
        for (var o = 0; o < count; o++)
        {
            // The int overload of Random.Range excludes its maximum, so with the default range
            // each offset coordinate is a whole number from -12500 to 12499.
            offset = new Vector3(Random.Range(0 - range, range), Random.Range(0 - range, range), Random.Range(0 - range, range));
            spawnInstance = Recycler.Activate(prefab, transform.position + offset, transform.rotation);
            spawnInstance.parent = transform;    // Important so they get cleaned up when our spawner chunk does!
        }
    }
}
