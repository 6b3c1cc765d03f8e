// The galaxy: "_Empty" (what the shipyard clears the old scene with), "_Galaxy" (the hub: the game
// object, its cameras, the consoles and the pools, then the galaxy), the star-system scenes the
// position manager loads by name, and the resources they load: the items, the ship profiles, the UI
// element set and the galaxy prefab.
using System;
using System.Linq;
using System.Reflection;
using ThinksquirrelSoftware.Utilities;
using UnityEngine;

public static partial class Scenes
{
	/// <summary>
	/// Builds the galaxy's scenes and registers, through Host, the resources they load.
	/// RegisterGalaxy first registers the resources (command items, ship profiles and their items,
	/// the UI element set, the galaxy prefab), then the "_Empty" scene, the "_Galaxy" hub and one
	/// scene per star. BuildGalaxy assembles the hub in creation order: registrar, camera rig and
	/// cameras, the game object and its inventories, consoles, pools, then the galaxy loader and
	/// the effect and flight content, which it hands the main camera. ShipPrefabs builds the
	/// starter hull and its items once; later calls get the registered profile back. NewItem, Set
	/// and Placeholders are the helpers the other content builders share.
	/// </summary>
	public const string StarterShip = "Scout";

	// The star systems: star name, galaxy position, and its areas (name, type, offset from the star).
	static readonly (string star, Vector3 at, (string name, NameplateType type, Vector3 offset)[] areas)[] Systems =
	{
		("Deep Forward", new Vector3(100, 0, 100), new[]
		{
			("Deep Forward A", NameplateType.Planet, new Vector3(2, 0, 1)),
			("Beta Station", NameplateType.Station, new Vector3(-1.5f, 0, 0.5f)),
			("Deep Forward B", NameplateType.Planet, new Vector3(2, 0, -1.5f)),
		}),
		("Alpha Reach", new Vector3(400, 0, 250), new[]
		{
			("Alpha Reach A", NameplateType.Planet, new Vector3(1, 0, -2)),
		}),
		("Omega Rift", new Vector3(-200, 0, 350), new[]
		{
			("Omega Rift A", NameplateType.Planet, new Vector3(-1, 0, 2)),
		}),
		("Sigma Haven", new Vector3(-150, 0, -150), new[]
		{
			("Sigma Haven A", NameplateType.Planet, new Vector3(2, 0, 1)),
		}),
	};

	/// <summary>
	/// Layer numbers for the cameras' culling masks: 1 &lt;&lt; 10 (1024) renders only galaxy-layer
	/// objects, 1 &lt;&lt; 9 (512) only system-layer ones.
	/// </summary>
	const int GalaxyLayer = 10, SystemLayer = 9;

	/// <summary>
	/// Resources are registered before any scene, so a scene builder can load items and profiles by
	/// name.
	/// </summary>
	static partial void RegisterGalaxy()
	{
		GalaxyResources();
		Host.RegisterScene(3, "_Empty", () => { });
		Host.RegisterScene(4, "_Galaxy", BuildGalaxy);
		// Scene numbers follow Systems' order from 5: Deep Forward 5, Alpha Reach 6, Omega Rift 7,
		// Sigma Haven 8; every star's scene is built by the same BuildSystem.
		for (int i = 0; i < Systems.Length; i++) Host.RegisterScene(5 + i, Systems[i].star, BuildSystem);
	}

	// A star system's scene: the "System" root the position manager shows and hides, and its sun.
	static void BuildSystem()
	{
		// Each load replaces systemRoot with the new root; the root is on SystemLayer so the
		// System Camera, whose mask holds only that layer, renders it.
		var system = systemRoot = new GameObject("System") { layer = SystemLayer };
		var sun = Make("Directional Light", typeof(Light));
		sun.layer = SystemLayer;
		// Parented under the root, the sun is shown and hidden with it.
		sun.transform.parent = system.transform;
		sun.transform.position = new Vector3(0, 0, 200000);
	}

	// The hub, in the order the code needs: the registrar and the position manager wake before the
	// galaxy's nameplates register their areas with it.
	static void BuildGalaxy()
	{
		Make("Registrar", typeof(Registrar));

		// The camera rig: the controller, the position manager and the mode toggler share it; the
		// main camera is its child.
		var rig = Make("Camera Controller", typeof(AudioSource), typeof(CameraController), typeof(PositionManager), typeof(CameraModeToggler));
		// The main camera carries the only AudioListener made here; the game object's listener
		// field points at it.
		var main = MakeCamera("Main Camera", typeof(oatHDR), typeof(MotionBlur), typeof(BlurEffect), typeof(BloomAndFlares), typeof(CameraShake), typeof(FadeInOut), typeof(AudioListener), typeof(AudioHighPassFilter));
		main.transform.parent = rig.transform;
		main.GetComponent<FadeInOut>().fadeOutTexture = Blank("Fade");
		// The blur starts off; only the component is added here.
		main.GetComponent<BlurEffect>().enabled = false;
		var system = MakeCamera("System Camera", typeof(CameraShake), typeof(AudioSource));
		system.layer = SystemLayer;
		// 1 << 9 = 512, so this camera draws system-layer objects only.
		system.camera.cullingMask = 1 << SystemLayer;
		var systemBg = MakeCamera("System Background Camera");
		var galaxy = MakeCamera("Galaxy Camera", typeof(CameraShake));
		galaxy.camera.cullingMask = 1 << GalaxyLayer;
		var fuzzy = MakeCamera("Fuzzy Camera");
		var systemMap = MakeCamera("System Map Camera");
		var galaxyMapPivot = new GameObject("Galaxy Map Pivot");
		var galaxyMap = MakeCamera("Galaxy Map Camera");
		galaxyMap.transform.parent = galaxyMapPivot.transform;
		galaxyMap.transform.localRotation = Quaternion.Euler(90, 0, 0); // looks down on the galaxy, so every plate is in front of it
		galaxyMap.camera.cullingMask = 1 << GalaxyLayer;
		var galaxyMapBg = MakeCamera("Galaxy Map Background Camera");
		var transition = MakeCamera("Transition Camera");
		var docking = MakeCamera("Docking Camera");

		// The position manager gets each camera's transform, the game object below gets the Camera
		// components of some of the same objects.
		var pm = rig.GetComponent<PositionManager>();
		pm.mainCamera = main.transform;
		pm.systemCamera = system.transform;
		pm.systemBgCamera = systemBg.transform;
		pm.galaxyCamera = galaxy.transform;
		pm.fuzzyCamera = fuzzy.transform;
		pm.systemMapCamera = systemMap.transform;
		pm.galaxyMapCamera = galaxyMap.transform;
		pm.galaxyMapBgCamera = galaxyMapBg.transform;
		pm.mySkin = Skin();
		pm.discoveryUnmask = Blank("Discovery Unmask");
		pm.reflectionCubemap = new Cubemap { name = "Reflection" };

		var game = Make("Game", typeof(Zigfrak)).GetComponent<Zigfrak>();
		game.mainCamera = main.camera;
		game.systemCamera = system.camera;
		game.transitionCamera = transition.camera;
		game.galaxyCamera = galaxy.camera;
		game.dockingCamera = docking.camera;
		game.cameraController = rig.GetComponent<CameraController>();
		game.positionManager = pm;
		game.listener = main.GetComponent<AudioListener>();
		game.red = Color.red; game.orange = new Color(1f, 0.5f, 0f); game.yellow = Color.yellow; game.green = Color.green;
		game.cyan = Color.cyan; game.blue = Color.blue; game.indigo = new Color(0.3f, 0f, 0.5f); game.magenta = Color.magenta;
		// Runs after the colours are set, so only art and audio fields still null or empty get
		// placeholders.
		Placeholders(game);
		// Each inventory is its own object parented under the game object.
		game.playerBank = NewInventory("Player Bank", game.transform);
		game.playerStarterItems = NewInventory("Player Starter Items", game.transform);
		game.playerTemplates = NewInventory("Player Templates", game.transform);
		game.genericEffect = ItemPrefab("Effect");
		game.lastChanceEffect = ItemPrefab("Last Chance");
		game.healthPack = ItemPrefab("Health Pack");
		game.shieldPack = ItemPrefab("Shield Pack");
		game.startingCurrencySet = Make("Starting Currency", typeof(ItemSet)).GetComponent<ItemSet>();
		game.startingCurrencySet.transform.parent = game.transform;
		game.startingCurrencySet.items = new[] { ItemPrefab("Trade Credits") };
		// The effect objects and the wormhole are made between BeginPrefab and EndPrefab, as the
		// other registered prefabs in this file are.
		Host.BeginPrefab();
		game.thrustEffect = Make("Thrust Effect").transform;
		game.jumpEffect = Make("Jump Effect").transform;
		game.jumpEffectTrail = Make("Jump Effect Trail").transform;
		game.jumpOutEffect = Make("Jump Out Effect").transform;
		game.jumpOutEffectTrail = Make("Jump Out Effect Trail").transform;
		game.wormholePrefab = WormholePrefab();
		Host.EndPrefab();

		// The screens and consoles.
		foreach (var type in new[] { typeof(StatusConsole), typeof(SubtitleConsole), typeof(CombatConsole), typeof(TextConsole), typeof(TargetBox), typeof(PauseMenu), typeof(ContinueGame), typeof(PlaceboLoadingBar) })
			Placeholders(Make(type.Name, type).GetComponent(type));
		AboutScreen();

		// The command console and the input manager come from the title; a second copy bows out.
		var commands = Resources.LoadAll("items", typeof(Item)).Cast<Item>().Where(i => i.type == ItemType.Command).ToArray();
		Make("Command Console", typeof(CommandConsole)).GetComponent<CommandConsole>().slots = commands;
		Make("Input Manager", typeof(InputManager));
		Make("Command Toolbar", typeof(CommandToolbar));

		// The pools and the production queue.
		Make("Unit Prespawner", typeof(UnitPrespawner));
		Make("Item Recycler", typeof(ItemRecycler));
		Make("Pattern Buffer", typeof(PatternBuffer));
		Make("Production Pipeline", typeof(ProductionPipeline));

		// Last, the galaxy itself: the loader puts the galaxy prefab under this object.
		Make("Galaxy", typeof(GalaxyLoader));
		// The effect and flight content come after the galaxy loader; AddFlightContent parents its
		// spawn points under the main camera passed here.
		AddEffectContent();
		AddFlightContent(main);
	}

	/// <summary>
	/// The Camera always comes first, then any extras: MakeCamera("Fuzzy Camera") gives an object
	/// with only a Camera.
	/// </summary>
	static GameObject MakeCamera(string name, params Type[] components) => Make(name, new[] { typeof(Camera) }.Concat(components).ToArray());

	static Inventory NewInventory(string name, Transform parent)
	{
		var go = Make(name, typeof(Inventory));
		go.transform.parent = parent;
		return go.GetComponent<Inventory>();
	}

	/// <summary>
	/// Resources.Load returns null for a name not registered yet, so callers that read a field from
	/// the result need ShipPrefabs (or whichever builder makes that item) to have run first.
	/// </summary>
	static Item ItemPrefab(string name) => (Item)Resources.Load("items/" + name, typeof(Item));

	// Blank art and silence in every texture, skin and clip field a scene object would hold.
	static void Placeholders(Component c)
	{
		// Only public instance fields are visited; fields of other types are left as they are.
		foreach (var f in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
		{
			// A field is kept when it holds a value other than an empty array: a Texture2D[] set
			// to an empty array becomes a one-element array of a blank named after the field,
			// while an assigned clip stays.
			if (f.GetValue(c) is object v && !(v is Array a && a.Length == 0)) continue;
			if (f.FieldType == typeof(GUISkin)) f.SetValue(c, Skin());
			else if (f.FieldType == typeof(Texture2D) || f.FieldType == typeof(Texture)) f.SetValue(c, Blank(f.Name));
			else if (f.FieldType == typeof(Texture2D[])) f.SetValue(c, new[] { Blank(f.Name) });
			else if (f.FieldType == typeof(AudioClip)) f.SetValue(c, Silent(f.Name));
			else if (f.FieldType == typeof(AudioClip[])) f.SetValue(c, new[] { Silent(f.Name) });
		}
	}

	// ---- resources ----

	static void GalaxyResources()
	{
		// ShipPrefabs returns early when the starter profile is already registered, so calling it
		// here as well as from other builders builds it once.
		CommandItems();
		ShipPrefabs();
		Host.BeginPrefab();
		Host.RegisterResource("UIElementSet/Default", UIElementSetPrefab());
		// The key is "_Galaxy Prefabs/" plus the enum name, the same name given to the prefab's
		// root.
		Host.RegisterResource("_Galaxy Prefabs/" + GalaxyName.Nautilus, GalaxyPrefab());
		Host.EndPrefab();
	}

	static GameObject UIElementSetPrefab()
	{
		var set = Make("Default", typeof(UIElementSet)).GetComponent<UIElementSet>();
		set.nameplateSkin = Skin();
		set.buttonSkin = Skin();
		set.commandSkin = Skin();
		set.crosshairs = Blank("Crosshairs");
		return set.gameObject;
	}

	// The galaxy: each star a system (its Sector and nameplate), its areas nameplates under it; every
	// nameplate points at its system's Sector.
	static GameObject GalaxyPrefab()
	{
		// Layers are per object, not inherited, so the root, each star and each area are all set
		// to GalaxyLayer for the galaxy cameras to see them.
		var root = new GameObject(GalaxyName.Nautilus.ToString()) { layer = GalaxyLayer };
		foreach (var s in Systems)
		{
			var star = Make(s.star, typeof(Sector), typeof(Nameplate));
			star.layer = GalaxyLayer;
			star.transform.parent = root.transform;
			star.transform.localPosition = s.at;
			var plate = star.GetComponent<Nameplate>();
			plate.type = NameplateType.Star;
			// Stars get zoom level 0 and their areas 4.
			plate.zoomLevel = 0;
			plate.sector = star.GetComponent<Sector>();
			foreach (var a in s.areas)
			{
				var area = Make(a.name, typeof(Nameplate));
				area.layer = GalaxyLayer;
				area.transform.parent = star.transform;
				// Offsets are local to the star: Deep Forward A sits at (100, 0, 100) + (2, 0, 1)
				// = (102, 0, 101) under the root, at unit scale.
				area.transform.localPosition = a.offset;
				var p = area.GetComponent<Nameplate>();
				p.type = a.type;
				p.zoomLevel = 4;
				// Each area plate links to its star's plate and shares the star's Sector.
				p.parentPlate = plate;
				p.sector = plate.sector;
			}
		}
		return root;
	}

	// The ship profiles ("UnitProfile/<name>") and the items their gear and the game load by name
	// ("items/<name>"), registered once per start; the shipyard builds its carousel from them too.
	public static UnitProfile ShipPrefabs()
	{
		// Once "UnitProfile/Scout" is registered the load finds it, so a later call returns it
		// without rebuilding anything.
		if (Resources.Load("UnitProfile/" + StarterShip, typeof(UnitProfile)) is UnitProfile built) return built;
		Host.BeginPrefab();
		// The crate is made before the first NewItem, which stores the current crate in each
		// item's pickupContainer; an item made before this would get a null container.
		crate = Make("Cargo Container", typeof(BoxCollider), typeof(Rigidbody), typeof(Pickup)).transform;
		crate.GetComponent<BoxCollider>().size = new Vector3(100, 100, 100);

		var ammo = NewItem("Pulse Charge", ItemType.Ammo);
		// Ammo stacks to 1000, with 500 as its stack index.
		ammo.ammoType = AmmoType.Pulse; ammo.stackSize = 1000; ammo.stackIndex = 500;
		var bolt = Make("Pulse Bolt", typeof(BoxCollider), typeof(Rigidbody));
		bolt.rigidbody.mass = 0.01f;
		ammo.prefab = bolt.transform;

		var gun = NewItem("Pulse Cannon", ItemType.Weapon);
		gun.ammoType = AmmoType.Pulse;
		var turret = Make("Pulse Cannon Turret", typeof(MeshRenderer), typeof(Gunner));
		turret.GetComponent<Gunner>().defaultAmmoItem = ammo;
		gun.prefab = turret.transform;

		var fuel = NewItem("Ion Cell", ItemType.Fuel);
		fuel.fuelType = FuelType.Ion; fuel.stackSize = 1000; fuel.stackIndex = 1000;
		var engine = NewItem("Ion Thruster", ItemType.Engine);
		engine.fuelType = FuelType.Ion;
		engine.subItem = fuel;
		engine.prefab = Make("Ion Thruster Exhaust", typeof(EngineProfile)).transform;

		var shield = NewItem("Deflector Shield", ItemType.Shield, typeof(Shield));
		var drive = NewItem("Jump Drive", ItemType.Hyperdrive, typeof(JumpDrive));
		// The drive's component points back at its own item.
		drive.GetComponent<JumpDrive>().item = drive;
		drive.GetComponent<JumpDrive>().range = 5000000;

		var credits = NewItem("Trade Credits", ItemType.Currency);
		credits.currencyType = CurrencyType.Trade; credits.stackSize = 1000000; credits.stackIndex = 1000;
		var darkMatter = NewItem("Dark Matter", ItemType.Currency);
		darkMatter.currencyType = CurrencyType.DarkMatter; darkMatter.stackSize = 100000; darkMatter.stackIndex = 1;

		NewItem("Effect", ItemType.Effect).persistent = false;
		var lastChance = NewItem("Last Chance", ItemType.Effect, typeof(LastChanceUI));
		lastChance.persistent = false;
		lastChance.GetComponent<LastChanceUI>().mySkin = Skin();
		// Two passes: Health Pack gives a Hull Repair effect on health, Shield Pack a Shield
		// Recharge effect on the shield, each 10 s with a 1 s cooldown.
		foreach (var (pack, restore, scope) in new[] { ("Health Pack", "Hull Repair", DamageScope.Health), ("Shield Pack", "Shield Recharge", DamageScope.Shield) })
		{
			var heal = NewItem(restore, ItemType.Effect, typeof(HealOverTime));
			heal.GetComponent<HealOverTime>().damageScope = scope;
			heal.timeToLive = 10; heal.cooldown = 1; heal.persistent = false;
			NewItem(pack, ItemType.Powerup, typeof(EffectPowerup)).GetComponent<EffectPowerup>().effect = heal;
		}

		var profile = Make(StarterShip, typeof(MeshFilter), typeof(MeshRenderer), typeof(BoxCollider), typeof(TextureSet), typeof(UnitProfile)).GetComponent<UnitProfile>();
		profile.GetComponent<MeshFilter>().sharedMesh = new Mesh { name = StarterShip };
		profile.renderer.sharedMaterials = new[] { new Material { name = "Hull" }, new Material { name = "Trim" }, new Material { name = "Shield" } };
		profile.GetComponent<BoxCollider>().size = new Vector3(40, 20, 60);
		profile.GetComponent<TextureSet>().textures = new[] { Blank("Hull 1"), Blank("Hull 2") };
		// The profile's textureSet is the TextureSet on its own object, holding two blank hull
		// textures.
		profile.textureSet = profile.GetComponent<TextureSet>();
		profile.localScale = profile.modelScale = Vector3.one;
		profile.type = UnitType.Small;
		profile.techType = TechType.Human;
		profile.defaultFaction = Faction.Freerunner;
		profile.hasShieldPort = true;
		profile.thumbnail = Blank(StarterShip);
		// Positions and port classes are parallel arrays: index 0 and 1 are the two primary ports
		// either side of the nose.
		profile.weaponPositions = new[] { new Vector3(-5, 0, 10), new Vector3(5, 0, 10) };
		profile.weaponPortClasses = new[] { WeaponPortClass.Primary, WeaponPortClass.Primary };
		profile.weaponItemSet = Set("Scout Weapons", gun);
		profile.thrusterPositions = new[] { new Vector3(0, 0, -20) };
		profile.thrusterItemSet = Set("Scout Engines", engine);
		// The cargo set holds the ammo, fuel, shield, drive and credits made above, as prefab
		// references.
		profile.inventoryItemSets = new[] { Set("Scout Cargo", ammo, fuel, shield, drive, credits) };
		// Registering under this key is what makes the early return above find the profile on
		// later calls.
		Host.RegisterResource("UnitProfile/" + StarterShip, profile.gameObject);

		Host.EndPrefab();
		return profile;
	}

	// What an item floats in when jettisoned or dropped as loot (ShipPrefabs makes it).
	static Transform crate;

	static Item NewItem(string name, ItemType type, params Type[] behaviours)
	{
		// Item is always the first component, followed by any behaviours in the given order.
		var item = Make(name, new[] { typeof(Item) }.Concat(behaviours).ToArray()).GetComponent<Item>();
		item.type = type;
		item.quality = ItemQuality.Standard;
		// Currency and Effect items get TechType.None, all others Human; callers such as the kit
		// and cartridge builders overwrite it afterwards.
		item.techType = type == ItemType.Currency || type == ItemType.Effect ? TechType.None : TechType.Human;
		item.image = Blank(name);
		// Raises stack size and index to at least 1 at creation; callers may still set them lower,
		// as Kit sets both to 0.
		item.stackSize = Math.Max(item.stackSize, 1);
		item.stackIndex = Math.Max(item.stackIndex, 1);
		item.pickupContainer = crate;
		// The "items/<name>" key is what ItemPrefab(name) loads.
		Host.RegisterResource("items/" + name, item.gameObject);
		return item;
	}

	/// <summary>
	/// A set holds the given items as references; the same item may appear in several sets.
	/// </summary>
	static ItemSet Set(string name, params Item[] items)
	{
		var set = Make(name, typeof(ItemSet)).GetComponent<ItemSet>();
		set.items = items;
		return set;
	}
}
