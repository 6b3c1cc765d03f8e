/*
 * Loads the prefab named by Zigfrak.currentGalaxy from the _Galaxy Prefabs resources folder on
 * Awake, instantiates it and parents the copy under this object; PlanetaryBody is a serializable
 * record of a body's prefab indices, decoration flags, type, integer position and zoom level.
 */
using UnityEngine;
[System.Serializable]
public struct PlanetaryBody {
	public string name;
	public int prefabIndex;
	public int decorationPrefabIndex;
	public int decorationPrefabIndex2;
	public bool useDecoration;
	public bool useDecoration2;
	public PlanetaryBodyType type;
	public int x;
	public int y;
	public int z;
	public int zoomLevel;
	/// <summary>
	/// Chaining to this() zeroes every field first, so indices and coordinates start at 0 while
	/// zoomLevel is set to -1.
	/// </summary>
	public PlanetaryBody (string thisName) : this() {
		name = thisName;
		type = PlanetaryBodyType.Star;
		useDecoration = false;
		useDecoration2 = false;
		zoomLevel = -1;
	}
}

[System.Serializable]
public class GalaxyLoader : MonoBehaviour {
	string basePrefabPath = "_Galaxy Prefabs/";
	
    public void Awake () {
		string path = basePrefabPath + Zigfrak.currentGalaxy;
		
		Transform galaxyPrefab = (Transform)Resources.Load(path, typeof(Transform));
		Transform contextPrefab = (Transform)Instantiate(galaxyPrefab);
		contextPrefab.parent = transform;	
	}
}
