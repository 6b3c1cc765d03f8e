/*
 * On Start, if a PositionManager is current and a prefab is set, instantiates the prefab as a
 * child at local origin.
 */
using UnityEngine;

[System.Serializable]
public class DecorationLoader : MonoBehaviour {
    public Transform prefab;


    public DecorationLoader() {
    }

    public void Start() {
        if(!PositionManager.current) return;
        if(!prefab) return;
        Transform sp = (Transform)Instantiate(prefab);
        sp.parent = transform;
        sp.localPosition = Vector3.zero;
    }
}
