// Flight and combat: a hostile raider, armed and carrying cargo, that a spawner in the hub brings in
// ahead of the camera shortly after the player arrives, with its explosion and a wreck that can be
// searched.
using UnityEngine;

public static partial class Scenes
{
	public const string Raider = "Raider";

	static partial void RegisterFlight()
	{
		ShipPrefabs();
		Host.BeginPrefab();
		// The starter gun's bolt does damage, is a streak long enough not to pass through a hull
		// between two frames, and reaches past the stand-off range the AI keeps (6000).
		var charge = ItemPrefab("Pulse Charge");
		charge.timeToLive = 2.5f;
		if (!charge.prefab.GetComponent<TakeDamage>()) charge.prefab.gameObject.AddComponent<TakeDamage>();
		((BoxCollider)charge.prefab.collider).size = new Vector3(10, 10, 300);
		ItemPrefab("Pulse Cannon").prefab.GetComponent<Gunner>().force = 100;
		Host.EndPrefab();
		RaiderProfile();
	}

	// "UnitProfile/Raider": the starter hull under a hostile faction, lighter, with its gear and cargo
	// (the cargo drops as loot), an explosion and a wreck.
	public static UnitProfile RaiderProfile()
	{
		if (Resources.Load("UnitProfile/" + Raider, typeof(UnitProfile)) is UnitProfile built) return built;
		var scout = ShipPrefabs();
		InventoryContent();
		Host.BeginPrefab();
		var raider = (UnitProfile)Object.Instantiate(scout);
		raider.name = Raider;
		raider.defaultFaction = Faction.Xenoid;
		raider.baseHealth = 12000;
		raider.baseShield = 4000;
		// It waits for the player to open fire (and then fights back), so nothing else done at the
		// start area is disturbed; without engines it holds where it arrived.
		raider.autoAcquire = false;
		raider.thrusterItemSet = null;
		raider.explosionPrefab = Make("Raider Explosion").transform;
		var wreck = Make("Raider Wreck", typeof(BoxCollider), typeof(Rigidbody), typeof(Interactable));
		wreck.GetComponent<Interactable>().verb = "Search";
		raider.wreckPrefab = wreck.transform;
		Host.RegisterResource("UnitProfile/" + Raider, raider.gameObject);
		Host.EndPrefab();
		return raider;
	}

	// In the hub (called by BuildGalaxy): the main camera turned to look back along its rig (the
	// rig, like every ship, points its forward away from what it faces: CameraController turns it
	// with LookRotation(camera - target)) at a zoom step, and the raider spawner, its spawn point
	// ahead of the camera (past the 6000 the AI keeps away from its target).
	public static void AddFlightContent(GameObject mainCamera)
	{
		mainCamera.transform.localRotation = Quaternion.Euler(0, 180, 0);
		// One of the distances the zoom commands step through (8, 4, 2, 0).
		mainCamera.transform.parent.GetComponent<CameraController>().sizeFactor = 2;
		var point = new GameObject("Raider Spawn Point");
		point.transform.parent = mainCamera.transform;
		point.transform.localPosition = new Vector3(0, 0, 10000);
		var spawner = Make("Raider Spawner", typeof(UnitSpawner)).GetComponent<UnitSpawner>();
		spawner.unitNames = new[] { RaiderProfile().name };
		spawner.requireAreas = new[] { "Deep Forward A" };
		spawner.faction = Faction.Xenoid;
		spawner.defaultLevel = 1;
		spawner.maxActive = 1;
		spawner.waveInterval = 2;
		spawner.spawnTime = 1;
		spawner.spawnJumpEffect = false;
		spawner.spawnPoint = point.transform;
		spawner.waveMessage = "Raider inbound!";
	}
}
