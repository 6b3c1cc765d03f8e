using UnityEngine;

// This script attached to an item will spawn another item (param: spawnItem) once
// a matching target has spent a certain amount of time (param: requireTimeElapsed)
// within a radius. Targets are matched either by name OR as targetable NPC's of
// a certain faction (param: requireTargetName or requireFaction)

public class ProximityTimer : MonoBehaviour
{
	public float timeElapsed;
	public float requireTimeElapsed;
	public Faction requireFaction;
	public string requireTargetName;
	public float radius;
	public Item spawnItem;
	public GUISkin mySkin;
	
	private bool spawnedItem;
	private Collider[] colliders;
	private float nextCheck;

	//-------------
	public ProximityTimer ()
	{
		requireTimeElapsed = 30.0f;
		requireTargetName = string.Empty;
	}
	//-------------	
	public virtual void ResetStates ()
	{
		timeElapsed = 0;
		nextCheck = 0;
		colliders = null;
		spawnedItem = false;
	}
	//-------------	
	public virtual void OnGUI ()
	{

		if (spawnedItem) return;
		GUI.skin = mySkin;
		Rect arearect = new Rect(Screen.width * 0.5f -135, 120, 270, 60);
		GUILayout.BeginArea(arearect);
		// The bar shows the accumulated time against the required time, e.g. 15 of 30 is half
		// full.
		InventoryUI.DrawBar ("Progress", timeElapsed, requireTimeElapsed, Color.gray, Color.gray, Zigfrak.game.green, 200);
		GUILayout.EndArea();
	
	}
	//----------------------------------	
	public virtual void Update ()
	{
		if (spawnedItem) return;
		
		if(Time.time > nextCheck)
		{
			// The physics query runs every 0.25 s, and the cached colliders are reused in the
			// frames between.
			colliders = Physics.OverlapSphere(transform.position, radius, Zigfrak.game.mainCamera.cullingMask);		
			nextCheck = Time.time + 0.25f;
		}	
		if(colliders == null) return;
		// Time is added at most once per frame however many matches are inside, and it is not
		// reduced while none are present.
		foreach (Collider c in colliders)
		{
			if (c == null || !c.gameObject.active) continue;
			// A set name takes priority; faction matching applies only when requireTargetName is
			// empty.
			if (requireTargetName != string.Empty)
			{
				if (c.name != requireTargetName) continue;
			}
			else
			{
				TargetAcquire ta = c.GetComponent<TargetAcquire>();
				if (!ta || !ta.targetable || ta.faction != requireFaction) continue;
			}

			// Otherwise, we've got a requirement that's in our sphere!
			timeElapsed += Time.deltaTime;
			break;
		}
		
		// Lastly, check to see if we've completed our spawn sequence:
		if (timeElapsed >= requireTimeElapsed)
		{
			// Setting the flag first stops any later frame from spawning a second time.
			spawnedItem = true;
			Item spawnedItemInstance = Item.Spawn(spawnItem.name);
			bool isAdded = Zigfrak.playerInventory.AddItem(spawnedItemInstance);
			if(!isAdded) spawnedItemInstance.Recycle();
		}
	}
}
