// Content for the mini-games, the cut scene and music, the benchmarker, galaxy generation and the
// item effects. A new pilot's starter ship carries toys used from the inventory: the mini-game
// cartridges (each brings a minigame mission carrying the game; a win gives the prize), the holo
// recording (its transmission plays a cut scene) and the field kit (effects, powerups and items
// with their own behaviour). The hub holds the benchmarker's overlay (drawn in a debug build:
// DEBUG_BUILD=1), the galaxy's music box and the music credits. GalaxyMaker and SplatObjectNamer
// have no caller in the game (the editor ran them to build the galaxy prefabs): GenerateGalaxy
// runs them on small painted maps.
using System;
using System.Linq;
using UnityEngine;

public static partial class Scenes
{
	public const string Prize = "Prize Ticket";
	public static readonly string[] MiniGames = { "Blackjack", "Roshambo", "Musical Memory", "StarFinder" };

	static partial void RegisterEffects()
	{
		// A debug build (Debug.isDebugBuild) when DEBUG_BUILD=1: the hub's benchmarker draws its overlay.
		if (Environment.GetEnvironmentVariable("DEBUG_BUILD") == "1") Host.DebugBuild = true;
		var starter = ShipPrefabs();
		starter.ambientSound = Silent(EngineHum);
		Host.BeginPrefab();
		MiniGameItems();
		CutSceneItems();
		EffectItems();
		// A new pilot's starter ship carries the cartridges, the recording and the field kit
		// (added after the other hulls were copied from it).
		starter.inventoryItemSets = starter.inventoryItemSets.Append(Set("Arcade and Field Kit", MiniGames.Select(game => game + " Cartridge").Append(HoloRecording).Concat(FieldKit).Select(ItemPrefab).ToArray())).ToArray();
		Host.EndPrefab();
	}

	// In the hub scene: the benchmarker's overlay, the music box and the music credits.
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
	}

	// Cut scenes and music: the hub's music box and credits. Using the holo recording (a toy) offers
	// the transmission, a mission whose accepting brings the holo message: a cut scene with its own,
	// higher-priority music. The ship hums.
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
		var transmission = NewItem("Transmission", ItemType.Mission, typeof(Mission));
		transmission.techType = TechType.None;
		var mission = transmission.GetComponent<Mission>();
		mission.flavorText = "A recorded message waits in the holo recording.";
		mission.spawnItems = new[] { message };
		mission.isRepeatable = true;
		mission.requiresTechType = TechType.None;
		var recording = NewItem(HoloRecording, ItemType.Toy, typeof(EventItemSpawner));
		recording.techType = TechType.None;
		recording.stackSize = recording.stackIndex = 0;
		var offer = recording.GetComponent<EventItemSpawner>();
		offer.eventName = ZigEvent.UsedItem;
		offer.requireExactTarget = offer.queuePendingMission = true;
		offer.spawnItem = transmission;
	}

	// Item effects: the field kit, toys used from the inventory that apply an effect or a powerup or
	// bring an item with its own behaviour, a swarm launcher with its missiles and a stealth field for
	// the cloak port; and the plasma burn, a weapon's damage-over-time debuff.
	public static readonly string[] FieldKit = { "Repair Nanites", "Overcharge Cell", "Nanite Canister", "Flashlight", "Oracle Orb", "Distress Buoy", "Holo Projector", "Signal Flare", "EMP Charge", "Kill Switch", "Mirror Projector", "Medic Drone Kit", "Remote Charge", "Detonator", "Mining Laser", "Tractor Beam", "Spore Canister", "Cloak Emitter", "Swarm Launcher", "Swarm Missile", "Stealth Field" };

	static void EffectItems()
	{
		var burn = NewItem("Plasma Burn", ItemType.Effect, typeof(DamageOverTime), typeof(DamageHitInfo));
		burn.isDebuff = true;
		burn.timeToLive = 10;
		burn.cooldown = 1;
		burn.persistent = false;

		var repair = NewItem("Nanite Repair", ItemType.Effect, typeof(HealOverTime));
		repair.timeToLive = 10;
		repair.cooldown = 1;
		repair.persistent = false;
		Kit("Repair Nanites", repair);

		var overcharge = NewItem("Overcharge", ItemType.Powerup, typeof(WeaponPowerup));
		overcharge.GetComponent<WeaponPowerup>().multiplier = 2;
		overcharge.timeToLive = 10;
		Kit("Overcharge Cell", overcharge);

		var burst = NewItem("Nanite Burst", ItemType.Powerup, typeof(EffectPowerup));
		burst.GetComponent<EffectPowerup>().effect = repair;
		Kit("Nanite Canister", burst);

		var flashlight = Kit("Flashlight", null, typeof(Light), typeof(Flashlight));
		var beam = Make("Beam", typeof(LineRenderer));
		beam.transform.parent = flashlight.transform;
		flashlight.GetComponent<Flashlight>().child = beam.transform;
		Placeholders(flashlight.GetComponent<Flashlight>());
		flashlight.GetComponent<Light>().enabled = beam.GetComponent<LineRenderer>().enabled = false;

		var orb = NewItem("Magic Orb", ItemType.Component, typeof(MagicOrb)).GetComponent<MagicOrb>();
		orb.awakeString = "The orb clouds over...";
		orb.revealString = "A voice speaks:";
		orb.strings = new[] { "The far reach remembers." };
		Kit("Oracle Orb", orb.GetComponent<Item>());

		var buoy = NewItem("Message Buoy", ItemType.Component, typeof(MessageBuoy)).GetComponent<MessageBuoy>();
		buoy.interval = 5;
		buoy.message = "Mayday from <%PLAYERNAME%>'s buoy!";
		Kit("Distress Buoy", buoy.GetComponent<Item>());

		// The holo beacon launches holoships (the starter hull, copied) from its owner.
		var holoship = (UnitProfile)UnityEngine.Object.Instantiate(ShipPrefabs());
		holoship.name = "Holoship";
		holoship.autoAcquire = false;
		holoship.thrusterItemSet = null;
		Host.RegisterResource("UnitProfile/" + holoship.name, holoship.gameObject);
		var beacon = NewItem("Holo Beacon", ItemType.Component, typeof(HoloBeacon)).GetComponent<HoloBeacon>();
		beacon.beaconCount = 2;
		beacon.unitName = holoship.name;
		beacon.ttl = 20;
		Kit("Holo Projector", beacon.GetComponent<Item>());

		// The mirror beacon launches a doppelganger, a hull whose clone matrix makes it the player's
		// twin.
		var doppelganger = (UnitProfile)UnityEngine.Object.Instantiate(holoship);
		doppelganger.name = "Doppelganger";
		var matrix = NewItem("Clone Matrix", ItemType.Component, typeof(PlayerCloner));
		matrix.GetComponent<PlayerCloner>().prefix = "Evil";
		doppelganger.inventoryItemSets = new[] { Set("Doppelganger Cargo", matrix) };
		Host.RegisterResource("UnitProfile/" + doppelganger.name, doppelganger.gameObject);
		var mirror = NewItem("Mirror Beacon", ItemType.Component, typeof(HoloBeacon)).GetComponent<HoloBeacon>();
		mirror.beaconCount = 1;
		mirror.unitName = doppelganger.name;
		Kit("Mirror Projector", mirror.GetComponent<Item>());

		// The medic drone uses itself (its nanites) once the hull is below 90%.
		var drone = NewItem("Medic Drone", ItemType.Toy, typeof(AutoUseItem));
		drone.techType = TechType.None;
		drone.subItem = repair;
		drone.GetComponent<AutoUseItem>().useCase = AutoUseCase.Health;
		drone.GetComponent<AutoUseItem>().threshold = 0.9f;
		Kit("Medic Drone Kit", drone);

		// A remote charge waits, unarmed, for a detonator's signal in range; then it counts down and
		// blows up whatever is around it.
		var charge = NewItem("Remote Charge", ItemType.Component, typeof(Timebomb)).GetComponent<Timebomb>();
		charge.GetComponent<Item>().techType = TechType.None;
		charge.isArmed = false;
		charge.filterName = "Remote";
		charge.delay = 5;
		charge.amount = 2000;
		var signal = NewItem("Detonator Signal", ItemType.Component, typeof(RemoteDetonator)).GetComponent<RemoteDetonator>();
		signal.filterName = "Remote";
		Kit("Detonator", signal.GetComponent<Item>());

		// The signal flare launches a flare (a hull, unarmed) that burns for a while; each carries a
		// counted charge, and the last one to burn out leaves its casing (a counter reaching zero).
		var counted = NewItem("Flare Charge", ItemType.Component, typeof(Counter)).GetComponent<Counter>();
		counted.label = "Signal Flares";
		counted.spawnItemAtZero = NewItem("Flare Casing", ItemType.Component);
		var burning = (UnitProfile)UnityEngine.Object.Instantiate(holoship);
		burning.name = "Flare";
		burning.weaponItemSet = null;
		burning.inventoryItemSets = new[] { Set("Flare Cargo", counted.GetComponent<Item>()) };
		Host.RegisterResource("UnitProfile/" + burning.name, burning.gameObject);
		var launch = NewItem("Flare Launch", ItemType.Component, typeof(HoloBeacon)).GetComponent<HoloBeacon>();
		launch.beaconCount = 1;
		launch.unitName = burning.name;
		launch.ttl = 5;
		var flare = NewItem("Signal Flare", ItemType.Toy);
		flare.techType = TechType.None;
		flare.itemLimit = 1;
		flare.subItem = launch.GetComponent<Item>();

		// The EMP pulse disables every ship around it, its owner too.
		Kit("EMP Charge", NewItem("EMP Pulse", ItemType.Component, typeof(EMP)));

		// A kill switch plays dead (untargetable, disabled) for a while or until the ship collides.
		var playDead = NewItem("Playing Dead", ItemType.Effect, typeof(KillSwitchEffect));
		playDead.timeToLive = 5;
		playDead.persistent = false;
		Kit("Kill Switch", playDead);

		// The mining laser burns the combat target (or a targeted rock) with plasma, on its beam.
		var laser = Kit("Mining Laser", null, typeof(MiningLaserEffect)).GetComponent<MiningLaserEffect>();
		laser.item = laser.GetComponent<Item>();
		laser.item.cooldown = 5;
		laser.damageEffect = burn;
		laser.damageAmount = 1000;
		laser.beamPrefab = Make("Laser Beam", typeof(LineRenderer), typeof(Beam)).GetComponent<Beam>();

		// The tractor beam pulls the hostile combat target in ahead of the ship.
		var tractor = Kit("Tractor Beam", null, typeof(TractorEffect)).GetComponent<TractorEffect>();
		tractor.item = tractor.GetComponent<Item>();
		tractor.tractorTarget = TractorTarget.Hostile;
		tractor.beamPrefab = laser.beamPrefab;

		// The spore canister's mass infection gives every Xenoid unit the symbioid virus, which turns
		// it Symbioid.
		var virus = NewItem("Symbioid Virus", ItemType.Component, typeof(SymbioidVirus));
		virus.GetComponent<SymbioidVirus>().color = Color.green;
		var infection = NewItem("Mass Infection", ItemType.Component, typeof(MassInfection)).GetComponent<MassInfection>();
		infection.faction = Faction.Xenoid;
		infection.setTargetable = true;
		infection.spawnItem = virus;
		Kit("Spore Canister", infection.GetComponent<Item>());

		// A stealth field (a cloak, for the cloak port) hides the ship while used; a bump ends it.
		var stealth = NewItem("Stealth Field", ItemType.Cloak, typeof(StealthEffect));
		stealth.cooldown = 0;
		stealth.GetComponent<StealthEffect>().playerOnly = true;
		stealth.GetComponent<StealthEffect>().cloakingMaterial = new[] { new Material { name = "Cloak" } };

		// A cloaking field hides the ship (cloaked, untargetable, dark) for its time or until a contact.
		var cloak = NewItem("Cloaking Field", ItemType.Effect, typeof(CloakingFieldEffect));
		cloak.timeToLive = 5;
		cloak.persistent = false;
		cloak.GetComponent<CloakingFieldEffect>().cloakingMaterial = stealth.GetComponent<StealthEffect>().cloakingMaterial;
		Kit("Cloak Emitter", cloak);

		// The swarm launcher (the starter turret) fires a missile that splits, 0.1 s out (1000 away),
		// into four warheads sharing its damage among the hated targets.
		var warhead = Make("Swarm Warhead", typeof(BoxCollider), typeof(Rigidbody), typeof(TakeDamage), typeof(TargetAcquire));
		((BoxCollider)warhead.collider).size = new Vector3(10, 10, 300);
		var carrier = Make("Swarm Carrier", typeof(BoxCollider), typeof(Rigidbody), typeof(TakeDamage), typeof(TargetAcquire), typeof(MultiMissile));
		carrier.rigidbody.mass = 0.01f;
		carrier.GetComponent<MultiMissile>().missilePrefab = warhead.transform;
		carrier.GetComponent<MultiMissile>().delay = 0.1f;
		var missile = NewItem("Swarm Missile", ItemType.Ammo);
		missile.ammoType = AmmoType.Rocket;
		missile.stackSize = 100;
		missile.stackIndex = 20;
		missile.timeToLive = 2.5f;
		missile.prefab = carrier.transform;
		var launcher = NewItem("Swarm Launcher", ItemType.Weapon);
		launcher.ammoType = AmmoType.Rocket;
		launcher.prefab = ItemPrefab("Pulse Cannon").prefab;

		// A weapon's hit debuffs (applied with the hit's amount, dealer and target).
		var stasis = NewItem("Stasis Charge", ItemType.Effect, typeof(ChanceToDisable), typeof(DamageHitInfo));
		stasis.timeToLive = 5;
		var impact = NewItem("Impact Charge", ItemType.Effect, typeof(Knockback), typeof(DamageHitInfo));
		impact.GetComponent<Knockback>().force = 100;
		var cascade = NewItem("Plasma Cascade", ItemType.Effect, typeof(AreaOfEffectEffect), typeof(DamageHitInfo));
		cascade.GetComponent<AreaOfEffectEffect>().effect = burn;
		var splash = NewItem("Plasma Splash", ItemType.Effect, typeof(SplashDamage));
		splash.timeToLive = 2;
		foreach (var debuff in new[] { stasis, impact, cascade, splash })
		{
			debuff.isDebuff = true;
			debuff.persistent = false;
		}

		// Ammo for the starter gun, sold at the station, each with a hit debuff that a critical hit
		// may apply: plasma charges (thermal), whose burn may spread (the cascade), stasis shells
		// (electro), which may disable, and splash shells, which spread the hit's damage around.
		var plasma = Charge("Plasma Charge", AmmoType.Pulse, DamageType.Thermal, cascade);
		Sell(plasma, Charge("Stasis Shell", AmmoType.Pulse, DamageType.Electro, stasis), Charge("Splash Shell", AmmoType.Pulse, DamageType.Thermal, splash));

		// The raider fires plasma from its cannon and kinetic impact slugs, which may knock the
		// target back, from a mass driver: the hits that the station's deflector and plating resist.
		var driver = NewItem("Mass Driver", ItemType.Weapon);
		driver.ammoType = AmmoType.Ballistic;
		driver.prefab = ItemPrefab("Pulse Cannon").prefab;
		var raider = RaiderProfile();
		raider.weaponItemSet = Set("Raider Weapons", ItemPrefab("Pulse Cannon"), driver);
		raider.inventoryItemSets = new[] { Set("Raider Cargo", raider.inventoryItemSets[0].items.Where(i => i.name != "Pulse Charge").Append(plasma).Append(Charge("Impact Slug", AmmoType.Ballistic, DamageType.Kinetic, impact)).ToArray()) };
	}

	// Ammo with its own bolt, a copy of the pulse charge's (so a pulse charge's carry no debuff),
	// its damage type and hit debuff set by its mutator.
	static Item Charge(string name, AmmoType type, DamageType damage, Item debuff)
	{
		var charge = NewItem(name, ItemType.Ammo, typeof(ItemMutator));
		charge.ammoType = type;
		charge.stackSize = 1000;
		charge.stackIndex = 200;
		charge.timeToLive = ItemPrefab("Pulse Charge").timeToLive;
		charge.prefab = (Transform)UnityEngine.Object.Instantiate(ItemPrefab("Pulse Charge").prefab);
		charge.prefab.name = name.Split(' ')[0] + " Bolt";
		charge.mutator = charge.GetComponent<ItemMutator>();
		charge.mutator.damageType = damage;
		charge.mutator.debuff = debuff;
		// A mutation raises the level an item needs by one and more with its quality: these stay
		// at the first level.
		charge.requireLevel = 0;
		charge.mutator.incrementQuality = 0;
		return charge;
	}

	// A toy of the field kit (kept when used, so it can be used again), bringing the given item.
	static Item Kit(string name, Item brings, params Type[] behaviours)
	{
		var kit = NewItem(name, ItemType.Toy, behaviours);
		kit.techType = TechType.None;
		kit.itemLimit = 1;
		kit.stackSize = kit.stackIndex = 0;
		kit.subItem = brings;
		return kit;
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
