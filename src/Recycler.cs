using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pool of spawned copies (projectiles, explosions, pickups, wrecks, ...). A copy is pooled under
/// its name without "(Clone)" and handed out again for a prefab of that name.
/// </summary>
public static class Recycler
{
	private static Dictionary<string, List<GameObject>> pool = new Dictionary<string, List<GameObject>>();

	public static string PoolName(string name)
	{
		return name.Replace("(Clone)", string.Empty);
	}

	/// <summary>
	/// Reuses an inactive pooled copy of the prefab, or makes a new one, places it, switches it on
	/// and resets it as if new.
	/// </summary>
	public static Transform Activate(Transform prefab, Vector3 position, Quaternion rotation)
	{
		string key = PoolName(prefab.name);
		Transform t = null;
		List<GameObject> list;
		if (pool.TryGetValue(key, out list))
		{
			while (!t && list.Count > 0)
			{
				GameObject g = list[list.Count - 1];
				list.RemoveAt(list.Count - 1);
				// Destroyed copies, and copies switched back on elsewhere, are not handed out.
				if (g && !g.active) t = g.transform;
			}
		}
		if (!t)
		{
			t = (Transform)Object.Instantiate(prefab, position, rotation);
		}
		else
		{
			t.parent = null;
			t.position = position;
			t.rotation = rotation;
			t.localScale = prefab.localScale;
			if (t.rigidbody)
			{
				t.rigidbody.velocity = Vector3.zero;
				t.rigidbody.angularVelocity = Vector3.zero;
			}
			t.gameObject.SetActiveRecursively(true);
		}
		t.name = key;
		t.gameObject.BroadcastMessage("ResetStates", SendMessageOptions.DontRequireReceiver);
		return t;
	}

	/// <summary>
	/// Switches the object off and pools it. Its velocity is left as it was (Strangelet reads it).
	/// </summary>
	public static void Deactivate(GameObject g)
	{
		if (!g) return;
		// OnDisable runs here (a pickup hands back its item and takes back its own name), so the
		// name is read after it.
		g.SetActiveRecursively(false);
		string key = PoolName(g.name);
		List<GameObject> list;
		if (!pool.TryGetValue(key, out list))
		{
			list = new List<GameObject>();
			pool[key] = list;
		}
		list.RemoveAll(o => !o);
		foreach (GameObject o in list) if (ReferenceEquals(o, g)) return;
		list.Add(g);
	}

	/// <summary>
	/// Pools the object after the given seconds, through its DeactivationTimer (added if missing,
	/// restarted if there).
	/// </summary>
	public static DeactivationTimer Deactivate(GameObject g, float time)
	{
		if (!g) return null;
		DeactivationTimer timer = g.GetComponent<DeactivationTimer>();
		if (!timer) timer = g.AddComponent<DeactivationTimer>();
		timer.destroyMethod = DestroyMethod.RecycleObject;
		timer.ResetStates();
		timer.SetTime(time);
		return timer;
	}
}
