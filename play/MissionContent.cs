// Missions, jumps and spawning: a survey mission the galaxy's selector offers (its objective item
// given on discovering the surveyed planet; a time limit; credits, a snap drive, a displacer and a
// ship deed as rewards), the station spawned at its area, a hostile patrol at the surveyed planet,
// skirmishes and sieges, and who holds which system; in the start system a buoy offering a watch
// that the clock completes (paying a wormhole generator and a teleporter) and a relay gate that
// jumps on use, in the held one a distress signal offering the salvage run as the ship arrives. The
// galaxy prefab's objects (and its mission exporter) are added here, under its root.
using System.Linq;
using UnityEngine;

public static partial class Scenes
{
	public const string SurveyMission = "Survey Alpha Reach", SurveyArea = "Alpha Reach A", SurveyData = "Survey Data";
	public const string ShipDeed = "Courier Deed", SnapDrive = "Snap Drive", Displacer = "Displacer", Hostile = "Xenoid Drone", HeldSystem = "Gamma Hold";
	public const string WatchMission = "Keep Watch", Buoy = "Watch Buoy", Gate = "Relay Gate", Generator = "Wormhole Generator", Teleporter = "Teleporter";

	static partial void RegisterMissions()
	{
		var station = InventoryContent();
		var courier = ShipyardShips();
		var scout = ShipPrefabs();
		Host.BeginPrefab();

		var deed = Deed(courier);

		// A snap drive: used from the inventory, it jumps home to the station, drive or no drive.
		var snap = NewItem(SnapDrive, ItemType.Toy, typeof(SnapDriveEffect));
		snap.GetComponent<SnapDriveEffect>().behavior = SnapDriveBehavior.Fixed;
		snap.GetComponent<SnapDriveEffect>().fixedTargetName = StationName;
		snap.cooldown = 60;

		// A displacer: used from the inventory, its effect warps the ship far astern.
		var displacer = NewItem(Displacer, ItemType.Toy);
		displacer.subItem = NewItem("Displacement", ItemType.Effect, typeof(DisplacementEffect));
		displacer.subItem.persistent = false;

		var survey = NewItem(SurveyMission, ItemType.Mission, typeof(Mission));
		survey.techType = TechType.None;
		survey.description = "Fly to " + SurveyArea + " and bring back its survey data.";
		var mission = survey.GetComponent<Mission>();
		mission.displayName = SurveyMission;
		mission.flavorText = "Nobody has charted the far reach. Go and look.";
		mission.requiresTechType = TechType.None;
		mission.timeLimit = 600;
		mission.remoteHandin = true;
		mission.rewardCurrencyType = CurrencyType.Trade;
		mission.rewardCurrencyAmount = 300;
		mission.rewardItems = new[] { snap, displacer, deed };
		var data = NewItem(SurveyData, ItemType.Document);
		data.involvesMission = mission;
		mission.requireItems = new[] { data };
		mission.requireItemCounts = new[] { 1 };

		// The endgame's first part, offered at the station once the survey is done and handed in
		// there: from then on the Enforcers are hostile (TargetAcquire's endgame faction table).
		var paydirt = NewItem(TargetAcquire.endgameStartMissionName, ItemType.Mission, typeof(Mission));
		paydirt.techType = TechType.None;
		paydirt.itemLimit = 1;
		paydirt.description = "Report back to " + StationName + " for the paydirt run.";
		var endgame = paydirt.GetComponent<Mission>();
		endgame.flavorText = "The survey found something worth fighting over. The Enforcers want it too.";
		endgame.requiresTechType = TechType.None;
		endgame.prereqs = new[] { mission };
		var stock = station.inventoryItemSets[0];
		stock.items = stock.items.Append(paydirt).ToArray();
		var endpoint = station.GetComponent<MissionEndpoint>();
		endpoint.missions = endpoint.missions.Append(endgame).ToArray();

		// A hostile hull for the patrol: the starter profile under another name and faction.
		var drone = (UnitProfile)Object.Instantiate(scout);
		drone.name = Hostile;
		drone.defaultFaction = Faction.Xenoid;
		drone.weaponItemSet = drone.thrusterItemSet = null;
		drone.inventoryItemSets = new ItemSet[0];
		Host.RegisterResource("UnitProfile/" + Hostile, drone.gameObject);

		// The galaxy: the station's plate spawns it, two far systems are held by the Xenoids and one by
		// the Freerunners, and the galaxy-wide spawners, selector and survey beacon sit under the root.
		var galaxy = (GameObject)Resources.Load("_Galaxy Prefabs/" + GalaxyName.Nautilus, typeof(GameObject));
		Transform Find(string name) => galaxy.GetComponentsInChildren<Transform>().First(t => t.name == name);
		Find(StationName).GetComponent<Nameplate>().spawnStation = station.transform;
		Find("Alpha Reach").GetComponent<Sector>().faction = Find("Omega Rift").GetComponent<Sector>().faction = Faction.Xenoid;
		Find("Sigma Haven").GetComponent<Sector>().faction = Faction.Freerunner;
		Child(galaxy, "Station Spawner", typeof(StationaryUnitSpawner));
		var selector = Child(galaxy, "Mission Selector", typeof(MissionSelector)).GetComponent<MissionSelector>();
		selector.interval = 5;
		selector.minLevel = 1;
		var beacon = Child(galaxy, "Survey Beacon", typeof(EventItemSpawner)).GetComponent<EventItemSpawner>();
		beacon.eventName = ZigEvent.DiscoveredArea;
		beacon.requireTargetName = SurveyArea;
		beacon.mission = mission;
		beacon.spawnItem = data;
		var patrol = Child(galaxy, "Xenoid Patrol", typeof(UnitSpawner)).GetComponent<UnitSpawner>();
		patrol.unitNames = new[] { Hostile };
		patrol.requireAreas = new[] { SurveyArea };
		patrol.faction = Faction.Xenoid;
		patrol.maxActive = 2;
		patrol.waveInterval = 1;
		patrol.spawnTime = 0.5f;
		patrol.spawnWithItems = false;
		patrol.waveMessage = "Xenoid patrol inbound!";

		// Around the surveyed planet: scrap to pick up and wreckage drifting.
		var field = Child(galaxy, "Salvage Field", typeof(AreaPickupSpawner)).GetComponent<AreaPickupSpawner>();
		field.items = new[] { (Item)Resources.Load("items/Scrap Metal", typeof(Item)) };
		var debris = Child(galaxy, "Debris Field", typeof(AreaPrefabSpawner)).GetComponent<AreaPrefabSpawner>();
		debris.prefabs = new[] { Make("Wreckage", typeof(BoxCollider)).transform };
		field.requireAreas = debris.requireAreas = new[] { SurveyArea };
		field.maxActive = debris.maxActive = 3;
		field.minSpacing = debris.minSpacing = 1000;
		field.waveInterval = debris.waveInterval = 1;
		field.spawnTime = debris.spawnTime = 0.5f;

		// Hostiles by the splat map: grey (none) but red, the drones, on its east edge, where the
		// far system lies.
		var splat = Child(galaxy, "Xenoid Splat Spawner", typeof(SplatUnitSpawner)).GetComponent<SplatUnitSpawner>();
		splat.splatMap = new Texture2D(8, 8) { name = "Splat Map" };
		for (int x = 0; x < 8; x++) for (int z = 0; z < 8; z++) splat.splatMap.SetPixel(x, z, x == 7 ? Color.red : new Color(0.3f, 0.3f, 0.3f));
		splat.galaxyRadius = 500;
		splat.redSet = new[] { drone.transform };
		splat.maxActive = 2;
		splat.waveInterval = 1;
		splat.spawnTime = 0.5f;

		// Skirmishes: on arrival in a held system its faction's fleet spawner comes, and goes on a jump.
		var fleet = Make("Xenoid Skirmish", typeof(UnitSpawner)).GetComponent<UnitSpawner>();
		fleet.unitNames = new[] { Hostile };
		fleet.faction = Faction.Xenoid;
		fleet.spawnWithItems = false;
		var skirmish = Child(galaxy, "Skirmish Spawner", typeof(SkirmishSpawner)).GetComponent<SkirmishSpawner>();
		skirmish.spawnerPrefabs = new Transform[9];
		skirmish.spawnerPrefabs[(int)Faction.Xenoid] = fleet.transform;

		// Sieges: once the survey is done, the Freerunners now and then defend a held system or
		// try to take back one the others hold (two held by each side leave one of either kind
		// wherever the ship is); a siege's fleet comes to its system.
		var hold = Make(HeldSystem, typeof(Sector), typeof(Nameplate));
		hold.layer = GalaxyLayer;
		hold.transform.parent = galaxy.transform;
		hold.transform.localPosition = new Vector3(300, 0, -100);
		hold.GetComponent<Nameplate>().type = NameplateType.Star;
		hold.GetComponent<Nameplate>().sector = hold.GetComponent<Sector>();
		hold.GetComponent<Sector>().faction = Faction.Freerunner;
		var siege = Child(galaxy, "Siege Spawner", typeof(SiegeSpawner)).GetComponent<SiegeSpawner>();
		siege.interval = 60;
		siege.requireMissionInHistory = mission;
		var held = galaxy.GetComponentsInChildren<Sector>().Where(x => x.faction != Faction.None).Select(x => x.name).ToArray();
		siege.enforcerScenario = Scenario("Enforcer Siege", Faction.Enforcer, drone, held);
		siege.xenoidScenario = Scenario("Xenoid Siege", Faction.Xenoid, drone, held);

		// The watch: its clock completes it (no relief signal ever comes) and hands it in.
		var generator = NewItem(Generator, ItemType.Toy, typeof(WormholeGenerator));
		generator.cooldown = 60;
		var teleporter = NewItem(Teleporter, ItemType.Toy);
		teleporter.subItem = NewItem("Teleport", ItemType.Effect, typeof(Teleport));
		teleporter.subItem.persistent = false;
		teleporter.subItem.GetComponent<Teleport>().endpointName = Gate;
		var watchItem = NewItem(WatchMission, ItemType.Mission, typeof(Mission), typeof(MissionTimer));
		watchItem.techType = TechType.None;
		watchItem.description = "Keep watch by the buoy until relief comes.";
		var watch = watchItem.GetComponent<Mission>();
		watch.displayName = WatchMission;
		watch.requiresTechType = TechType.None;
		watch.timeLimit = 20;
		watch.isRepeatable = true;
		watch.autocomplete = true;
		watch.completionHint = "Relief is here. Watch over.";
		watch.requireItems = new[] { NewItem("Relief Signal", ItemType.Document) };
		watch.requireItemCounts = new[] { 1 };
		watch.rewardCurrencyType = CurrencyType.Trade;
		watch.rewardCurrencyAmount = 100;
		watch.rewardItems = new[] { generator, teleporter };
		watchItem.GetComponent<MissionTimer>().expireWithState = MissionState.Completed;
		selector.greenSet = new[] { mission, watch }; // the selector skips the last one it offered
		var salvage = (Item)Resources.Load("items/Salvage Run", typeof(Item));

		// The mission exporter, a tool the galaxy holds: on load it lists the missions in the home's
		// Documents folder.
		Child(galaxy, "Mission Exporter", typeof(MissionExporter));
		Host.EndPrefab();

		// The start system: the buoy offers the watch, the gate jumps to the surveyed planet when
		// used; both lie ahead of an arriving ship, to either side. The held system: the distress
		// signal lies where a ship arrives.
		Host.RegisterScene(5, "Deep Forward", () =>
		{
			BuildSystem();
			var buoy = InSystem(Buoy, new Vector3(-5000, 0, -8000), typeof(Interactable)).GetComponent<Interactable>();
			buoy.verb = "Answer";
			buoy.onUseString = "Answering...";
			buoy.dispenserItems = new[] { watchItem };
			buoy.queuePendingMissions = true;
			buoy.objectDestroyTime = 0;
			var gate = InSystem(Gate, new Vector3(6000, 0, -8000), typeof(BoxCollider), typeof(Interactable), typeof(JumpOnEvent));
			gate.GetComponent<BoxCollider>().isTrigger = true;
			gate.GetComponent<BoxCollider>().size = new Vector3(200, 200, 200);
			gate.GetComponent<Interactable>().verb = "Activate";
			gate.GetComponent<Interactable>().onUseString = "Activating...";
			gate.GetComponent<Interactable>().objectDestroyTime = 0;
			var jump = gate.GetComponent<JumpOnEvent>();
			jump.eventName = ZigEvent.UsedPrefab;
			jump.galaxyName = GalaxyName.Nautilus;
			jump.targetName = SurveyArea;
		});
		Host.RegisterScene(20, HeldSystem, () =>
		{
			BuildSystem();
			var signal = InSystem("Distress Signal", new Vector3(5, 5, -25000), typeof(BoxCollider), typeof(CollisionItemSpawner));
			signal.GetComponent<BoxCollider>().isTrigger = true;
			signal.GetComponent<BoxCollider>().size = new Vector3(4000, 4000, 4000);
			var offer = signal.GetComponent<CollisionItemSpawner>();
			offer.requirePlayer = true;
			offer.queuePendingMissions = true;
			offer.spawnItems = new[] { salvage };
		});
	}

	// A wormhole: a trigger that jumps a ship entering it to its destination.
	static Transform WormholePrefab()
	{
		var hole = Make("Wormhole", typeof(BoxCollider), typeof(Wormhole));
		hole.GetComponent<BoxCollider>().isTrigger = true;
		hole.GetComponent<BoxCollider>().size = new Vector3(2000, 2000, 2000);
		return hole.transform;
	}

	// The root of the star system being built (BuildSystem sets it).
	static GameObject systemRoot;

	static GameObject InSystem(string name, Vector3 at, params System.Type[] components)
	{
		var go = Child(systemRoot, name, components);
		go.transform.position = at;
		return go;
	}

	// A siege: a scenario against the clock, won with five of its tags, which the drones of its
	// fleet carry; while the ship is at a held system, it may jump only to another or home.
	static Mission Scenario(string name, Faction enemy, UnitProfile drone, string[] held)
	{
		var item = NewItem(name, ItemType.Mission, typeof(Mission), typeof(UnitSpawner));
		item.techType = TechType.None;
		var scenario = item.GetComponent<Mission>();
		scenario.isScenario = true;
		scenario.requiresTechType = TechType.None;
		scenario.timeLimit = 300;
		scenario.autocomplete = scenario.isRepeatable = true;
		scenario.requireAreas = held;
		scenario.permitJumpTargets = held.Append(StationName).ToArray();
		scenario.requireItems = new[] { NewItem(name + " Tag", ItemType.Document) };
		scenario.requireItems[0].involvesMission = scenario;
		scenario.requireItems[0].itemLimit = 5; // four at most by default
		scenario.requireItemCounts = new[] { 5 };
		var fleet = item.GetComponent<UnitSpawner>();
		fleet.unitNames = new[] { Hostile };
		fleet.faction = enemy;
		fleet.isSpawnerForMission = scenario;
		fleet.spawnWithItems = fleet.spawnJumpEffect = false;
		fleet.maxActive = 1;
		fleet.waveInterval = 1;
		fleet.spawnTime = 0.5f;
		// One at a time, ahead of the ship: the mission rides with it, facing as it does.
		fleet.spawnPoint = Child(item.gameObject, name + " Spawn Point").transform;
		fleet.spawnPoint.localPosition = new Vector3(0, 0, 4000);
		var tags = drone.gameObject.AddComponent<MissionLoot>();
		tags.mission = scenario;
		tags.items = scenario.requireItems;
		return scenario;
	}

	static GameObject Child(GameObject parent, string name, params System.Type[] components)
	{
		var go = Make(name, components);
		go.transform.parent = parent.transform;
		return go;
	}
}
