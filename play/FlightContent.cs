// Flight and combat: the starter gun made to hit and reach, and a hostile raider (armed, carrying
// cargo, without engines) that a spawner in the hub brings in ahead of the camera shortly after the
// player arrives; it fights back once fired on, and leaves loot and a wreck to search. At Deep Forward
// B a freighter and Xenoid pickets that pick their own targets; a large
// hull with a gun that regenerates its ammo.
using System.Linq;
using UnityEngine;

public static partial class Scenes
{
	public const string Raider = "Raider", Gunship = "Gunship", Repeater = "Repeater";

	static partial void RegisterFlight()
	{
		ShipPrefabs();
		Host.BeginPrefab();
		// The starter gun's bolt does damage, is a streak long enough not to pass through a hull
		// between two frames, and flies fast and long enough (force 100 on a 0.01 mass, for 2.5 s) to
		// reach past the stand-off range the AI keeps (6000); the turret turns all the way round, so
		// a ship that turns away to keep its distance still fights.
		var charge = ItemPrefab("Pulse Charge");
		charge.timeToLive = 2.5f;
		if (!charge.prefab.GetComponent<TakeDamage>()) charge.prefab.gameObject.AddComponent<TakeDamage>();
		((BoxCollider)charge.prefab.collider).size = new Vector3(10, 10, 300);
		ItemPrefab("Pulse Cannon").prefab.GetComponent<Gunner>().force = 100;
		ItemPrefab("Pulse Cannon").prefab.GetComponent<Gunner>().maxAngle = 180;
		// The repeater: the starter gun that makes a charge each time it loads and, while it fires,
		// every 5 s (up to its charges' item limit, 4 stacks).
		var repeater = NewItem(Repeater, ItemType.Weapon);
		repeater.ammoType = AmmoType.Pulse;
		repeater.prefab = ItemPrefab("Pulse Cannon").prefab;
		repeater.subItem = charge;
		repeater.ammoRegenRate = 5;
		repeater.ammoRegenAmount = 1;
		Host.EndPrefab();
		RaiderProfile();
		// The hulls at Deep Forward B, registered before any scene loads: the first spawn (the
		// shipyard's models) caches every profile there is.
		Hull("Freighter", Faction.Freerunner);
		Hull("Xenoid Picket", Faction.Xenoid);
		// A large hull with the starter gear but a repeater and a large thruster, for siege mode,
		// and plated (an armour port). The station sells its deed, the repeater, the thruster,
		// plating and a shield that resists thermal damage.
		var gunship = Hull(Gunship, Faction.Freerunner, ShipPrefabs());
		gunship.type = UnitType.Large;
		Host.BeginPrefab();
		gunship.weaponItemSet = Set("Gunship Weapons", ItemPrefab(Repeater));
		var thruster = NewItem("Heavy Ion Thruster", ItemType.Engine);
		thruster.isLarge = true;
		thruster.fuelType = FuelType.Ion;
		thruster.subItem = ItemPrefab("Ion Cell");
		thruster.prefab = ItemPrefab("Ion Thruster").prefab;
		gunship.thrusterItemSet = Set("Gunship Engines", thruster);
		gunship.armorPrefab = gunship.transform;
		var plating = NewItem("Composite Plating", ItemType.Armor, typeof(MeshFilter), typeof(MeshRenderer), typeof(Armor));
		plating.renderer.sharedMaterials = new[] { "Plating", "Plating Hull", "Plating Tint", "Plating Shield" }.Select(m => new Material { name = m }).ToArray();
		plating.GetComponent<Armor>().resistanceType = DamageType.Kinetic;
		var deflector = NewItem("Thermal Deflector", ItemType.Shield, typeof(Shield));
		deflector.GetComponent<Shield>().mitigation = 0.5f;
		deflector.GetComponent<Shield>().resistanceType = DamageType.Thermal;
		Sell(Deed(gunship), ItemPrefab(Repeater), thruster, plating, deflector);
		Host.EndPrefab();
	}

	// A ship's deed: taking it adds the ship to the shipyard and switches to it.
	static Item Deed(UnitProfile ship)
	{
		ship.captureShip = ship;
		var deed = NewItem(ship.name + " Deed", ItemType.Ship, typeof(AcquireShip));
		deed.GetComponent<AcquireShip>().unitProfile = ship;
		deed.GetComponent<AcquireShip>().spawnNew = true;
		return deed;
	}

	// "UnitProfile/Raider": the starter hull under a hostile faction, with its gun and cargo (a share
	// of the cargo drops as loot), an explosion and a wreck. EffectItems re-arms it once the typed
	// ammo exists: plasma charges for its gun, a mass driver with impact slugs.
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
		// Besides a share of its cargo, it always drops a fuel cell. Loot containers are slowed by
		// drag, so one pulled in by a ship settles on it rather than swinging past.
		ItemPrefab("Ion Cell").pickupContainer.rigidbody.drag = 1;
		var loot = Make("Raider Loot", typeof(LazyLootTable)).GetComponent<LazyLootTable>();
		loot.itemSets = new[] { Set("Raider Fuel", ItemPrefab("Ion Cell")) };
		loot.maxDrops = 1;
		loot.exactLootCount = true;
		raider.lazyLootTables = new[] { loot };
		raider.explosionPrefab = Make("Raider Explosion").transform;
		var wreck = Make("Raider Wreck", typeof(BoxCollider), typeof(Rigidbody), typeof(Interactable));
		// The wreck holds salvage, searched from close by.
		var search = wreck.GetComponent<Interactable>();
		search.verb = "Search";
		search.onUseString = "Searching...";
		search.allowRemote = false;
		search.maxDistance = 3500;
		search.dispenserItems = new[] { ItemPrefab("Scrap Metal") };
		raider.wreckPrefab = wreck.transform;
		Host.RegisterResource("UnitProfile/" + Raider, raider.gameObject);
		Host.EndPrefab();
		return raider;
	}

	// In the hub (called by BuildGalaxy): the main camera turned to look back along its rig (the
	// rig, like every ship, points its forward away from what it faces: CameraController turns it
	// with LookRotation(camera - target)) at a zoom step, and the raider spawner, its spawn point
	// ahead of the camera, about 4000 from where an arriving ship comes to rest and a little above
	// the line on which the start system's buoy and gate lie, so a click on it picks the raider.
	public static void AddFlightContent(GameObject mainCamera)
	{
		mainCamera.transform.localRotation = Quaternion.Euler(0, 180, 0);
		// One of the distances the zoom commands step through (8, 4, 2, 0).
		mainCamera.transform.parent.GetComponent<CameraController>().sizeFactor = 2;
		Spawner("Raider Spawner", RaiderProfile().name, "Deep Forward A", Faction.Xenoid, mainCamera, new Vector3(0, 800, 7000)).waveMessage = "Raider inbound!";

		// At Deep Forward B, ahead of the camera as the raider: an unarmed freighter,
		// and three Xenoid pickets beside it that pick their targets by themselves, the nearest
		// first: the freighter, until someone else gives them cause.
		var pickets = new (string unit, Faction faction, Vector3 at)[]
		{
			("Freighter", Faction.Freerunner, new Vector3(0, 0, 6000)),
			("Xenoid Picket", Faction.Xenoid, new Vector3(-600, 0, 7000)),
			("Xenoid Picket", Faction.Xenoid, new Vector3(600, 0, 7000)),
			("Xenoid Picket", Faction.Xenoid, new Vector3(0, 600, 7000)),
		};
		// Each its own spawner, so each its own container ("<spawner> Escorts").
		foreach (var p in pickets)
			Spawner(p.unit + " Spawn Point " + p.at.x, p.unit, "Deep Forward B", p.faction, mainCamera, p.at).spawnWithItems = false;
	}

	// "UnitProfile/<name>": the starter hull under a faction, with the gear of a given profile, or
	// else unarmed, without engines or cargo, taking the nearest target first.
	static UnitProfile Hull(string name, Faction faction, UnitProfile gear = null)
	{
		if (Resources.Load("UnitProfile/" + name, typeof(UnitProfile)) is UnitProfile built) return built;
		Host.BeginPrefab();
		var hull = (UnitProfile)Object.Instantiate(gear ?? ShipPrefabs());
		hull.name = name;
		hull.defaultFaction = faction;
		if (!gear)
		{
			hull.baseHealth = 40000;
			hull.targetPref = TargetPref.Distance;
			hull.weaponItemSet = hull.thrusterItemSet = null;
			hull.inventoryItemSets = new ItemSet[0];
		}
		Host.RegisterResource("UnitProfile/" + name, hull.gameObject);
		Host.EndPrefab();
		return hull;
	}

	// A spawner of one unit at a time in an area, its spawn point at `at` in the camera's frame.
	static UnitSpawner Spawner(string name, string unit, string area, Faction faction, GameObject mainCamera, Vector3 at)
	{
		var point = new GameObject(name.Replace("Spawner", "Spawn Point"));
		point.transform.parent = mainCamera.transform;
		point.transform.localPosition = at;
		var spawner = Make(name, typeof(UnitSpawner)).GetComponent<UnitSpawner>();
		spawner.unitNames = new[] { unit };
		spawner.requireAreas = new[] { area };
		spawner.faction = faction;
		spawner.defaultLevel = 1;
		spawner.maxActive = 1;
		spawner.waveInterval = 2;
		spawner.spawnTime = 1;
		spawner.spawnJumpEffect = false;
		spawner.spawnPoint = point.transform;
		return spawner;
	}
}
