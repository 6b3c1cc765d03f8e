/*
 * When the player's unit enters this trigger, carries the unit and this loader into a new scene.
 * It mutes audio, freezes and recentres the unit, and starts loading loadLevelName asynchronously.
 * Update waits for that load to finish, adds addLevelName, moves the camera rig onto the unit,
 * unfreezes it and destroys the loader.
 */
using UnityEngine;

[System.Serializable]
public partial class LevelLoader : MonoBehaviour
{
	public string loadLevelName = string.Empty;
	public string addLevelName = string.Empty;
	public AsyncOperation async;
	public GameObject unit;

	public virtual void Update()
	{
		// Does nothing until a player unit has been captured and the load has started.
		if(!unit) return;
		if(async == null) return;

		if(async.isDone)
		{
			Application.LoadLevelAdditive(addLevelName);

			this.enabled = false;

			Camera.main.transform.parent.position = unit.transform.position;
			Camera.main.transform.parent.rotation = unit.transform.rotation;

			unit.rigidbody.isKinematic = false;

			Destroy(gameObject);
		}
	}

	public virtual void OnTriggerEnter(Collider other)
	{
		// Once a unit is held, further trigger entries are ignored.
		if(unit) return;

		TargetAcquire ta = other.transform.GetComponent<TargetAcquire>() as TargetAcquire;
		if(!ta ||!ta.isPlayer) return;

		Material[] mats = other.transform.renderer.materials;
		unit = other.gameObject;

		DontDestroyOnLoad(gameObject);
		DontDestroyOnLoad(unit.gameObject);
		// Only the first three materials are kept across the load, so the renderer must have at
		// least three.
		DontDestroyOnLoad(unit.transform.renderer.materials[0] as Material);
		DontDestroyOnLoad(unit.transform.renderer.materials[1] as Material);
		DontDestroyOnLoad(unit.transform.renderer.materials[2] as Material);

		AudioListener.volume = 0;

		unit.rigidbody.isKinematic = true;

		unit.transform.position = Vector3.zero;
		unit.transform.LookAt(Vector3.forward * -10);

		async = Application.LoadLevelAsync(loadLevelName);
	}
}
