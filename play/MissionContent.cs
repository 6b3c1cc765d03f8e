// Missions, jumps and spawning: a survey mission the galaxy's selector offers (its objective item
// given on arrival at the surveyed planet, a time limit, credits and a ship deed as rewards), the
// station spawned at its area, a hostile patrol at the surveyed planet, and who controls the far
// system. The galaxy prefab's objects are added here, under its root.
using System.Linq;
using UnityEngine;

public static partial class Scenes
{
	public const string SurveyMission = "Survey Alpha Reach", SurveyArea = "Alpha Reach A", SurveyData = "Survey Data";
	public const string ShipDeed = "Courier Deed", Hostile = "Xenoid Drone";

	static partial void RegisterMissions()
	{
		var station = InventoryContent();
		var courier = ShipyardShips();
		var scout = ShipPrefabs();
		Host.BeginPrefab();

		// The deed: taking it adds its ship to the shipyard and switches to it.
		courier.captureShip = courier;
		var deed = NewItem(ShipDeed, ItemType.Ship, typeof(AcquireShip));
		deed.GetComponent<AcquireShip>().unitProfile = courier;
		deed.GetComponent<AcquireShip>().spawnNew = true;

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
		mission.rewardItems = new[] { deed };
		var data = NewItem(SurveyData, ItemType.Document);
		data.involvesMission = mission;
		mission.requireItems = new[] { data };
		mission.requireItemCounts = new[] { 1 };

		// A hostile hull for the patrol: the starter profile under another name and faction.
		var drone = (UnitProfile)Object.Instantiate(scout);
		drone.name = Hostile;
		drone.defaultFaction = Faction.Xenoid;
		drone.weaponItemSet = drone.thrusterItemSet = null;
		drone.inventoryItemSets = new ItemSet[0];
		Host.RegisterResource("UnitProfile/" + Hostile, drone.gameObject);

		// The galaxy: the station's plate spawns it, the far system is held by the Xenoids, and
		// the galaxy-wide spawners, selector and survey beacon sit under the root.
		var galaxy = (GameObject)Resources.Load("_Galaxy Prefabs/" + GalaxyName.Nautilus, typeof(GameObject));
		Transform Find(string name) => galaxy.GetComponentsInChildren<Transform>().First(t => t.name == name);
		Find(StationName).GetComponent<Nameplate>().spawnStation = station.transform;
		Find("Alpha Reach").GetComponent<Sector>().faction = Faction.Xenoid;
		Child(galaxy, "Station Spawner", typeof(StationaryUnitSpawner));
		var selector = Child(galaxy, "Mission Selector", typeof(MissionSelector)).GetComponent<MissionSelector>();
		selector.interval = 5;
		selector.minLevel = 1;
		selector.greenSet = new[] { mission };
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

		Host.EndPrefab();
	}

	static GameObject Child(GameObject parent, string name, params System.Type[] components)
	{
		var go = Make(name, components);
		go.transform.parent = parent.transform;
		return go;
	}
}
