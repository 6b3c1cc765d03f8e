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
		raider.baseHealth = 1500;
		raider.baseShield = 300;
		raider.targetPref = TargetPref.Smart;
		raider.explosionPrefab = Make("Raider Explosion").transform;
		var wreck = Make("Raider Wreck", typeof(BoxCollider), typeof(Rigidbody), typeof(Interactable));
		wreck.GetComponent<Interactable>().verb = "Search";
		raider.wreckPrefab = wreck.transform;
		Host.RegisterResource("UnitProfile/" + Raider, raider.gameObject);
		Host.EndPrefab();
		return raider;
	}

	// In the hub (called by BuildGalaxy): the raider spawner, its spawn point ahead of the main camera.
	public static void AddFlightContent(GameObject mainCamera)
	{
		var point = new GameObject("Raider Spawn Point");
		point.transform.parent = mainCamera.transform;
		point.transform.localPosition = new Vector3(0, 0, 600);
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
