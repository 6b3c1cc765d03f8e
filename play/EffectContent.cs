// Cut scenes and music: see CutSceneItems.
// The benchmarker: its overlay is in the hub, drawn in a debug build (DEBUG_BUILD=1).
// Galaxy generation: GalaxyMaker and SplatObjectNamer have no caller in the game (the editor ran
// them to build the galaxy prefabs); GenerateGalaxy runs them on small painted maps.
// The mini-games: each is a minigame mission (the game's component on a mission item), opened by
// using its cartridge (a toy whose sub item is the mission) from the inventory or the toolbar; a
// win gives the prize. The arcade in the hub hands a cartridge of each to a player who enters
// Deep Forward A.
using System;
using System.Linq;
using UnityEngine;

public static partial class Scenes
{
	public const string ArcadeArea = "Deep Forward A";
	public const string Prize = "Prize Ticket";
	public static readonly string[] MiniGames = { "Blackjack", "Roshambo", "Musical Memory", "StarFinder" };

	static partial void RegisterEffects()
	{
		// A debug build (Debug.isDebugBuild) when DEBUG_BUILD=1: the hub's benchmarker draws its table.
		if (Environment.GetEnvironmentVariable("DEBUG_BUILD") == "1") Host.DebugBuild = true;
		ShipPrefabs();
		// The inventory command shows the player's inventory (its type is None unless set).
		foreach (ShowInventory show in Resources.LoadAll("items", typeof(ShowInventory)).Cast<ShowInventory>().Where(s => s.showInventoryType == ShowInventoryType.None))
			show.showInventoryType = ShowInventoryType.Player;
		ShipPrefabs().ambientSound = Silent(EngineHum);
		Host.BeginPrefab();
		MiniGameItems();
		CutSceneItems();
		Host.EndPrefab();
	}

	// In the hub scene: the benchmarker's overlay and the arcade's gifts.
	public static void AddEffectContent()
	{
		Make("Benchmarker", typeof(Benchmarker)).GetComponent<Benchmarker>().mySkin = Skin();
		var credits = Make("Music Credits", typeof(MusicCredits)).GetComponent<MusicCredits>();
		credits.clips = new System.Collections.Generic.List<AudioClip> { GalaxyTheme, BriefingTheme };
		credits.artists = new[] { "The House Band", "The Briefing Quartet" };
		var music = Make("Galaxy Music", typeof(MusicBox)).GetComponent<MusicBox>();
		music.clips = new[] { GalaxyTheme };
		music.continuous = true;
		music.fadeEvent = ZigEvent.UsedJumpDrive;
		var arcade = new GameObject("Arcade");
		foreach (string name in MiniGames.Select(game => game + " Cartridge").Append(HoloRecording))
		{
			var gift = arcade.AddComponent<EventItemSpawner>();
			gift.eventName = ZigEvent.EnteredArea;
			gift.requireTargetName = ArcadeArea;
			gift.spawnItem = ItemPrefab(name);
		}
	}

	// Cut scenes and music: the hub's music box and credits; a holo recording (a toy) plays the
	// holo message, an item carrying a cut scene with its own, higher-priority music. The ship hums.
	public const string EngineHum = "Engine Hum", HoloRecording = "Holo Recording";
	static readonly AudioClip GalaxyTheme = new AudioClip("Nebula Drift", 120f), BriefingTheme = new AudioClip("Briefing Theme", 60f);

	static void CutSceneItems()
	{
		var message = NewItem("Holo Message", ItemType.Component, typeof(CutScene));
		message.persistent = false;
		var scene = message.GetComponent<CutScene>();
		scene.title = "Incoming Transmission";
		scene.text = "Pilot, the far reach has gone quiet. Find out why.";
		scene.music = BriefingTheme;
		Placeholders(scene);
		var recording = NewItem(HoloRecording, ItemType.Toy);
		recording.techType = TechType.None;
		recording.subItem = message;
	}

	static void MiniGameItems()
	{
		var prize = NewItem(Prize, ItemType.Component);
		prize.stackSize = 100;
		Color[] two = { Color.white, Color.red };

		var blackjack = MiniGame<Blackjack>("Blackjack");
		blackjack.dealerName = "Dealer";
		blackjack.maxRounds = 3;
		blackjack.images = Enumerable.Range(0, 52).Select(i => Blank("Card " + i)).ToArray();
		blackjack.background = Blank("Card Back");
		blackjack.playerColors = blackjack.dealerColors = two;
		blackjack.spawnItem = prize;

		var roshambo = MiniGame<Roshambo>("Roshambo");
		roshambo.computerName = "Dealer";
		roshambo.maxRounds = 3;
		roshambo.textures = roshambo.nouns.Select(n => Blank(n)).ToArray();
		roshambo.spawnItem = prize;

		var memory = MiniGame<MusicalMemory>("Musical Memory");
		memory.computerName = "Dealer";
		memory.maxRounds = 2;
		memory.gridTexture = Blank("Grid");
		memory.markerTexture = Blank("Marker");
		memory.sounds = Enumerable.Range(0, 9).Select(i => Silent("Tone " + i)).ToArray();
		memory.colors = Enumerable.Repeat(Color.white, 9).ToArray();
		memory.spawnItem = prize;

		var finder = MiniGame<StarFinder>("StarFinder");
		finder.computerName = "Dealer";
		finder.spawnItem = prize;
	}

	// The mission item carrying the game, and its cartridge.
	static T MiniGame<T>(string name) where T : Component
	{
		var item = NewItem(name, ItemType.Mission, typeof(Mission), typeof(T));
		item.techType = TechType.None;
		item.itemLimit = 1;
		var mission = item.GetComponent<Mission>();
		mission.isMinigame = true;
		mission.requiresTechType = TechType.None;
		var game = item.GetComponent<T>();
		Placeholders(game);
		var cartridge = NewItem(name + " Cartridge", ItemType.Toy);
		cartridge.techType = TechType.None;
		cartridge.itemLimit = 1;
		cartridge.subItem = item;
		return game;
	}

	// A 8x8 splat map with white cells where stars go (a cell of the 7x7 grid each), a faction map
	// that puts a station at the red star, and a naming map: red, green and blue thirds.
	public static readonly (int x, int y)[] StarCells = { (1, 1), (4, 4), (6, 2) };
	public const string StationBody = "Outpost";

	public static GalaxyMaker GenerateGalaxy()
	{
		Texture2D Map(string name) => new Texture2D(8, 8) { name = name };
		var splat = Map("Splat Map");
		var factions = Map("Faction Map");
		var naming = Map("Naming Map");
		foreach (var (x, y) in StarCells) splat.SetPixel(x, y, Color.white);
		factions.SetPixel(StarCells[0].x, StarCells[0].y, Color.red);
		for (int x = 0; x < 8; x++)
			for (int y = 0; y < 8; y++)
				naming.SetPixel(x, y, x < 3 ? Color.red : x < 5 ? Color.green : Color.blue);

		Host.BeginPrefab();
		var star = Make("Star", typeof(Nameplate), typeof(PotentialPlanets), typeof(PotentialNames));
		Names(star, "Ember", "Verdant", "Azure");
		var planet = Make("Planet", typeof(MeshRenderer));
		planet.GetComponent<MeshRenderer>().sharedMaterials = new[] { new Material { name = "Rock", color = Color.gray } };
		var planets = Make("Planets", typeof(PlanetSet), typeof(PotentialNames)).GetComponent<PlanetSet>();
		planets.planets = new[] { planet.transform };
		Names(planets.gameObject, "Cinder", "Moss", "Tide");
		var potential = star.GetComponent<PotentialPlanets>();
		potential.minPlanets = potential.maxPlanets = 2;
		potential.planetSets = new[] { planets };
		var stations = Make("Stations", typeof(PlanetSet)).GetComponent<PlanetSet>();
		stations.planets = new[] { Make(StationBody).transform };
		Host.EndPrefab();

		var maker = Make("Generated Galaxy", typeof(GalaxyMaker), typeof(SplatObjectNamer)).GetComponent<GalaxyMaker>();
		maker.splatMap = maker.densityMap = splat;
		maker.factionMap = factions;
		maker.redSet = new[] { star.transform };
		maker.radius = 4000;
		maker.spacing = 0.25f;
		maker.colors = new[] { Color.red };
		maker.stationSets = new[] { stations };
		maker.stationChance = 1;
		maker.Generate();
		var namer = maker.GetComponent<SplatObjectNamer>();
		namer.splatMap = naming;
		namer.radius = maker.radius;
		namer.Generate();
		return maker;
	}

	static void Names(GameObject go, string red, string green, string blue)
	{
		var names = go.GetComponent<PotentialNames>();
		names.redNames = new[] { red };
		names.greenNames = new[] { green };
		names.blueNames = new[] { blue };
		names.blackNames = new[] { "Umbra" };
		names.ordinalDescriptors = new[] { "Prime", "Secundus", "Tertius" };
	}
}
