// Missions, the map and jumps, spawning and ship deeds: the survey mission the galaxy's
// selector offers, the jump to the far system, its patrol and the station, and the deed it pays; the
// buoy's watch, the distress signal, the mission exporter; the teleporter, relay gate and wormhole.
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class MissionTests
{
	// The galaxy's mission exporter writes to the home's Documents folder: a temporary one for tests.
	[System.Runtime.CompilerServices.ModuleInitializer]
	internal static void TemporaryHome() => System.Environment.SetEnvironmentVariable("HOME", Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "home-" + System.Guid.NewGuid().ToString("N"), "Documents")).Parent.FullName);

	static Session NewPilot()
	{
		var s = new Session();
		s.Do("wait 3", "click Play", "type Ace", "click Commit", "wait 4");
		return s;
	}

	// Opens the map, zooms in to the planets, picks the target and jumps once the drive has cooled.
	static string JumpTo(Session s, string target) =>
		s.Do("key M", "key PageUp", "key PageUp", "key PageUp", "key PageUp", "click " + target, "wait 2", "key J", "wait 4", "screen");

	static Mission Held(string name) => Zigfrak.playerInventory.missions.Cast<Mission>().FirstOrDefault(m => m && m.name == name);

	[Fact]
	public void MapZoomsAndJumpsToTheFarSystem()
	{
		var s = NewPilot();
		var galaxyView = s.Do("key M", "wait 0.5", "screen");
		Assert.Contains("[button] Alpha Reach\n", galaxyView);
		Assert.DoesNotContain("[button] Alpha Reach A", galaxyView);
		Assert.Contains("[button] Alpha Reach A", s.Do("key PageUp", "key PageUp", "key PageUp", "key PageUp", "wait 0.5", "screen"));
		Assert.Contains("Jump target set to Alpha Reach A", s.Do("click Alpha Reach A", "screen"));
		Assert.Contains("Sector Control: Xenoid [Hated]", s.Screen());

		var arrival = s.Do("wait 2", "key J", "wait 4", "screen");
		Assert.Contains("Discovered: Alpha Reach A (+1 XP)", arrival);
		Assert.Contains("Sector Control: Xenoid [Hated]", arrival);
		Assert.Equal("Alpha Reach", PositionManager.currentSystem.name);
		Assert.True(PositionManager.currentSystem.GetComponent<Sector>().discovered);
		Assert.Equal("Alpha Reach A", PlayerPrefs.GetString("player.0.location"));
	}

	[Fact]
	public void SurveyMissionIsOfferedDoneAndHandedInForAShip()
	{
		var s = NewPilot();
		var offer = s.Do("hold W", "wait 1", "release W", "wait 6", "screen");
		Assert.Contains("[window] Mission Offer", offer);
		Assert.Contains("Reward: Courier Deed", offer);
		Assert.Contains("Survey Data: 0/1", s.Do("click Accept", "wait 0.5", "screen"));
		Assert.DoesNotContain("Survey Data: 0/1", s.Do("key L", "screen"));
		Assert.Contains("Survey Data: 0/1", s.Do("key L", "screen"));

		var done = JumpTo(s, Scenes.SurveyArea);
		Assert.Contains("Survey Data: 1/1", done);
		Assert.Contains("[window] " + Scenes.SurveyMission, done);
		int credits = Zigfrak.playerKC.GetCurrency(CurrencyType.Trade);

		var handedIn = s.Do("click Hand In", "wait 2", "screen");
		Assert.Equal(credits + 300, Zigfrak.playerKC.GetCurrency(CurrencyType.Trade));
		Assert.True(Zigfrak.playerKC.missionHistory.ContainsKey(Scenes.SurveyMission));
		Assert.Null(Held(Scenes.SurveyMission));
		var again = Item.Spawn(Scenes.SurveyMission);
		Assert.False(Zigfrak.playerInventory.AddItem(again));
		Assert.DoesNotContain(again, Zigfrak.playerInventory.slots);
		// The deed in the reward takes the player to the new ship, gear and all.
		Assert.Contains("Added Courier to shipyard", handedIn);
		Assert.Contains("Switching to Courier...", handedIn);
		Assert.Equal(Scenes.SecondShip, Zigfrak.playerUnit.originalName);
		Assert.Equal(Scenes.SecondShip, PlayerPrefs.GetString("player.0.shipyard.1"));
		Assert.NotNull(Zigfrak.playerInventory.jumpPort.item);
		// The engine, fitted by the first thrust, goes back into the new ship's first engine port.
		Assert.NotNull(((EnginePort)Zigfrak.playerInventory.enginePorts[0]).item);

		// The snap drive in the reward takes the new ship home, the displacer far astern.
		s.Do("key I", "click Use " + Scenes.SnapDrive, "key I", "wait 4");
		Assert.Equal(Scenes.StationName, PositionManager.current.lastTarget.name);
		var at = Zigfrak.player.position;
		s.Do("key I", "click Use " + Scenes.Displacer, "key I");
		Assert.InRange(Vector3.Distance(at, Zigfrak.player.position), 45000, 55000);
	}

	[Fact]
	public void SpawnersFillTheSurveyedPlanetAndClearOnAJumpAndTheStationComesAtItsPlate()
	{
		var s = NewPilot();
		Assert.Contains("Xenoid patrol inbound!", JumpTo(s, Scenes.SurveyArea));
		s.Do("wait 3");
		var patrol = GameObject.Find("Xenoid Patrol Escorts").GetComponentsInChildren<CombatUnit>();
		Assert.Equal(2, patrol.Length);
		Assert.All(patrol, u => Assert.Equal(Faction.Xenoid, u.ta.faction));
		var skirmish = GameObject.Find("Xenoid Skirmish");
		Assert.True(skirmish.active);
		var scrap = GameObject.Find("Salvage Field pickup container").GetComponentsInChildren<Pickup>();
		var wreckage = GameObject.Find("Debris Field prefab container").GetComponentsInChildren<Transform>().Where(t => t.name == "Wreckage").ToArray();
		Assert.Equal(3, scrap.Length);
		Assert.Equal(3, wreckage.Length);
		var splat = GameObject.Find("Xenoid Splat Spawner unit container").GetComponentsInChildren<CombatUnit>();
		Assert.Equal(2, splat.Length);

		JumpTo(s, Scenes.StationName);
		Assert.All(patrol.Concat(splat), u => Assert.False(u && u.gameObject.active));
		Assert.False(skirmish.active);
		Assert.All(scrap, p => Assert.False(p && p.gameObject.active));
		Assert.All(wreckage, w => Assert.False(w && w.gameObject.active));
		Assert.Contains(UnitPrespawner.current.units[Scenes.Hostile], u => !u.gameObject.active); // back in the pool
		var station = Zigfrak.playerTA.target;
		Assert.Equal(Scenes.StationName, station.name);
		Assert.NotNull(station.GetComponent<MissionEndpoint>());
	}

	[Fact]
	public void BuoyOffersAWatchThatTheClockCompletesAndTheExporterListsTheMissions()
	{
		TemporaryHome();
		var s = NewPilot();
		Assert.Contains("<object pk=\"Keep Watch\" model=\"missions.mission\">", File.ReadAllText(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + "/missions.xml"));
		var at = Camera.main.WorldToScreenPoint(GameObject.Find(Scenes.Buoy).transform.position);
		var offer = s.Do($"mouse {at.x} {at.y}", "key Mouse0", "wait 1.5", "screen");
		Assert.Contains("Watch Buoy: Answering...", offer);
		Assert.Contains("[window] Mission Offer\n[label] Keep Watch", offer);
		Assert.Contains("Relief Signal: 0/1", s.Do("click Accept", "wait 0.5", "screen"));
		int credits = Zigfrak.playerKC.GetCurrency(CurrencyType.Trade);
		s.Do("wait 21");
		Assert.Equal(credits + 100, Zigfrak.playerKC.GetCurrency(CurrencyType.Trade));
		Assert.True(Zigfrak.playerKC.missionHistory.ContainsKey(Scenes.WatchMission));
		Assert.NotNull(Zigfrak.playerInventory.GetItem(Scenes.Teleporter));
		// In the held system a distress signal lies where ships arrive.
		Assert.Contains("[window] Mission Offer\n[label] Salvage Run", s.Do("key M", "click " + Scenes.HeldSystem, "wait 2", "key J", "wait 4", "screen"));
	}

	[Fact]
	public void TeleporterRelayGateAndWormholeTakeTheShip()
	{
		var s = NewPilot();
		Zigfrak.playerInventory.AddItem(Item.Spawn(Scenes.Teleporter));
		Zigfrak.playerInventory.AddItem(Item.Spawn(Scenes.Generator));
		var gate = GameObject.Find(Scenes.Gate).transform;
		s.Do("key I", "click Use " + Scenes.Teleporter, "key I");
		Assert.InRange(Vector3.Distance(gate.position, Zigfrak.player.position), 0, 500);
		var at = Camera.main.WorldToScreenPoint(gate.position);
		Assert.Contains("Relay Gate: Activating...", s.Do($"mouse {at.x} {at.y}", "key Mouse0", "screen"));
		s.Do("wait 6");
		Assert.Equal(Scenes.SurveyArea, PositionManager.current.lastTarget.name);

		s.Do("key M", "key PageUp", "key PageUp", "key PageUp", "key PageUp", "click Deep Forward A", "key M", "key I", "click Use " + Scenes.Generator, "key I");
		Assert.Equal("Wormhole\n[Deep Forward A]", Object.FindObjectOfType(typeof(Wormhole)).name);
		s.Do("wait 10");
		Assert.Equal("Deep Forward A", PositionManager.current.lastTarget.name);
	}

	// Rules: a jump beyond the drive's range fails and one within it goes; the drive then cools down.
	[Fact]
	public void JumpRangeAndCooldown()
	{
		var s = NewPilot();
		s.Do("key M", "wait 2", "key M"); // the map equips the drive
		var drive = Zigfrak.playerInventory.jumpPort.item;
		drive.GetComponent<JumpDrive>().range = 20;
		var failed = s.Do("key M", "key PageUp", "key PageUp", "key PageUp", "key PageUp", "click Alpha Reach", "wait 2", "key J", "key M", "screen");
		Assert.Contains("Jump failed: Out of range", failed);
		Assert.Equal("Deep Forward A", PositionManager.current.lastTarget.name);
		JumpTo(s, Scenes.StationName);
		Assert.Equal(Scenes.StationName, PositionManager.current.lastTarget.name);
		drive.cooldown = 60;
		Assert.Contains("Jump failed: FTL drive cooling down", s.Do("key M", "click Deep Forward A", "key J", "key M", "screen"));
	}

	// Rules: the first visit of an area gives half a percent of the level's XP and later ones none,
	// counting the visits.
	[Fact]
	public void DiscoveryGivesExperienceOnce()
	{
		var s = NewPilot();
		var kc = Zigfrak.playerKC;
		kc.AddMetric(Metric.Level, 4);
		kc.XPForLevel();
		int xp = kc.GetMetric(Metric.Experience), share = (int)(kc.xpForLevel * 0.005f);
		Assert.True(share > 1);
		Assert.Contains("Discovered: Beta Station (+" + share + " XP)", JumpTo(s, Scenes.StationName));
		Assert.Equal(xp + share, kc.GetMetric(Metric.Experience));
		JumpTo(s, "Deep Forward A");
		Assert.Equal(xp + share, kc.GetMetric(Metric.Experience));
		Assert.Equal(2, kc.discoveredAreas["Nautilus/Deep Forward A"]);
	}

	// Rules: objectives count the items held and complete at the count; the timer fails a mission at
	// its limit; abort takes the mission away; the yard of an unregistered copy takes no fifth ship.
	[Fact]
	public void MissionCountingTimerAbortAndFullShipyard()
	{
		var s = NewPilot();
		s.Do("wait 7", "click Accept", "wait 0.5");
		var mission = Held(Scenes.SurveyMission);
		mission.requireItemCounts[0] = 2;
		var inventory = Zigfrak.playerInventory;
		inventory.AddItem(Item.Spawn(Scenes.SurveyData));
		Assert.Contains("Survey Data: 1/2", s.Do("wait 0.2", "screen"));
		Assert.Equal(MissionState.InProgress, mission.missionState);
		inventory.AddItem(Item.Spawn(Scenes.SurveyData));
		Assert.Equal(MissionState.Completed, mission.missionState);

		mission.missionState = MissionState.Accepted;
		mission.GetComponent<MissionTimer>().expires = Time.time;
		s.Do("wait 1.5");
		Assert.Equal(MissionState.Failed, mission.missionState);
		Assert.Contains("Aborted mission: " + Scenes.SurveyMission, s.Do("click " + Scenes.SurveyMission + " (Failed)", "click Abort", "wait 0.2", "screen"));
		Assert.Null(Held(Scenes.SurveyMission));

		for (int i = 1; i < 4; i++) PlayerPrefs.SetString("player.0.shipyard." + i, "Ship " + i);
		inventory.AddItem(Item.Spawn(Scenes.ShipDeed));
		Assert.Contains("Shipyard is full!", s.Do("wait 1", "screen"));
		Assert.Equal(Scenes.StarterShip, Zigfrak.playerUnit.originalName);
		Assert.False(PlayerPrefs.HasKey("player.0.shipyard.4"));
	}

	// Rules: after the survey a siege comes for a system one side holds and keeps the ship there
	// (the station and the held systems excepted); lost on the game's clock, the system goes to the
	// enemy, the siege is gone and the ship jumps where it will.
	[Fact]
	public void SiegeComesAfterTheSurveyAndIsLostOnTheClock()
	{
		var s = NewPilot();
		Zigfrak.playerKC.missionHistory[Scenes.SurveyMission] = true;
		var report = s.Do("wait 7", "click Decline", "wait 45", "screen", "click Close Mission");
		var siege = Mission.scenario;
		var sector = Object.FindObjectsOfType(typeof(Sector)).Cast<Sector>().Single(x => x.name == siege.flipSectorName);
		Assert.Contains("[window] " + siege.displayName, report);
		Assert.Contains(sector.name, siege.GetItem().description);
		Assert.Equal(Faction.Freerunner, siege.flipSectorToFaction);
		JumpTo(s, sector.name);
		Assert.Contains("Jump target blocked by scenario", s.Do("key M", "click Deep Forward", "key J", "screen"));

		siege.GetComponent<MissionTimer>().expires = Time.time;
		s.Do("wait 3", "key J", "wait 4");
		Assert.Equal(siege.flipSectorToFactionOnFail, sector.faction);
		Assert.Null(Held(siege.name));
		Assert.Equal("Deep Forward", PositionManager.current.lastTarget.name);
	}

	// The endgame's first part, offered at the station once the survey is done and handed in there,
	// turns the Enforcers hostile: an Enforcer siege's drone is targeted and shot down.
	[Fact]
	public void AfterTheEndgameMissionAnEnforcerSiegesDroneIsShotDown()
	{
		var s = NewPilot();
		Zigfrak.playerKC.missionHistory[Scenes.SurveyMission] = true;
		var spawner = (SiegeSpawner)Object.FindObjectOfType(typeof(SiegeSpawner));
		spawner.xenoidScenario = spawner.enforcerScenario; // every siege the Enforcers'
		JumpTo(s, Scenes.StationName);
		s.Do("key K", "wait 30", "click Missions", "click Significant Paydirt", "click Accept", "click Hand In", "key K");
		Assert.True(Zigfrak.playerKC.missionHistory.ContainsKey(TargetAcquire.endgameStartMissionName));
		for (int i = 0; i < 12 && !Mission.scenario; i++) s.Do("click Decline", "wait 5");

		JumpTo(s, Mission.scenario.flipSectorName);
		s.Do("wait 2", "key N", "hold Space");
		Assert.Equal(Faction.Enforcer, Zigfrak.playerTA.target.GetComponent<TargetAcquire>().faction);
		for (int i = 0; i < 10 && !Zigfrak.playerInventory.GetItem("Enforcer Siege Tag"); i++) s.Do("wait 1");
		Assert.True(Zigfrak.playerInventory.GetItem("Enforcer Siege Tag")); // its drone shot down
	}
}
