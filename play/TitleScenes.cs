// The title: scene 0 (the splash, with the main camera) and "Master Menu" (the menu, the options and
// key bindings, the command console the bindings list), and the About window the galaxy holds.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static partial class Scenes
{
	static partial void RegisterTitle()
	{
		Host.RegisterScene(0, "Splash", () =>
		{
			var camera = Make("Main Camera", typeof(Camera), typeof(oatHDR), typeof(MotionBlur), typeof(FadeInOut), typeof(AudioListener));
			camera.GetComponent<FadeInOut>().fadeOutTexture = Blank("Fade");

			var splash = Make("Splash", typeof(Splash)).GetComponent<Splash>();
			splash.mySkin = Skin();
			splash.texture = new MovieTexture { name = "Splash Movie" };

			var bar = Make("Placebo Loading Bar", typeof(PlaceboLoadingBar)).GetComponent<PlaceboLoadingBar>();
			bar.mySkin = Skin();
			bar.loadingBar = Blank("Loading Bar");
			bar.loadingBar2 = Blank("Loading Bar 2");
		});

		Host.RegisterScene(2, "Master Menu", () =>
		{
			// The console's slots are the command items the "items" resources hold.
			var commands = Resources.LoadAll("items", typeof(Item)).Cast<Item>().Where(i => i.type == ItemType.Command).ToArray();
			// When no loaded item has the Command type, the console falls back to CommandItems,
			// which builds the thirty default commands; the slots keep the order of whichever
			// array is used.
			if (commands.Length == 0) commands = CommandItems();
			Make("Command Console", typeof(CommandConsole)).GetComponent<CommandConsole>().slots = commands;
			Make("Input Manager", typeof(InputManager));

			var options = Make("Options", typeof(Options)).GetComponent<Options>();
			options.mySkin = Skin();
			options.smallFont = new Font { name = "Small" };
			options.mediumFont = new Font { name = "Medium" };
			options.largeFont = new Font { name = "Large" };
			options.collapsedTexture = Blank("Collapsed");
			options.expandedTexture = Blank("Expanded");
			options.closeTexture = Blank("Close");
			options.arrowTexture = Blank("Arrow");

			var menu = Make("Master Menu", typeof(AudioSource), typeof(MasterMenu)).GetComponent<MasterMenu>();
			menu.mySkin = Skin();
			// A stored version other than these betas' asks for the one-time reset.
			menu.version = "1.01";
			menu.majorVersion = "1";
			menu.mouseOverBeep = Silent("Mouse Over");
			menu.mouseDownBeep = Silent("Mouse Down");
			menu.zoomTexture = Blank("Zoom");
		});
	}

	// The command items (names as the shipyard's toolbar and the code use them), registered as
	// "items/Commands/<Name>" prefabs, for when no other builder has registered command items.
	public static Item[] CommandItems()
	{
		// Each row gives the name, the behaviour component added beside the Item, the main key, an
		// alternate key (KeyCode.None for none) and whether the key is held. Holding is set only
		// for the three Fire rows. Several rows share one behaviour (Shoot four times,
		// ShowInventory and Zoom twice each), and the loop below tells them apart by name.
		var table = new (string name, System.Type behaviour, KeyCode key, KeyCode alt, bool hold)[]
		{
			("Cancel", typeof(Cancel), KeyCode.Escape, KeyCode.None, false),
			("About", typeof(ShowAbout), KeyCode.Slash, KeyCode.None, false),
			("Show Inventory", typeof(ShowInventory), KeyCode.I, KeyCode.None, false),
			("Templates", typeof(ShowInventory), KeyCode.U, KeyCode.None, false),
			("Mission List", typeof(ShowMissions), KeyCode.L, KeyCode.None, false),
			("Production Pipeline", typeof(ShowPipeline), KeyCode.P, KeyCode.None, false),
			("Map", typeof(Map), KeyCode.M, KeyCode.None, false),
			("Jump", typeof(Jump), KeyCode.J, KeyCode.None, false),
			("Cruise", typeof(Cruise), KeyCode.C, KeyCode.None, false),
			("Toggle Autopilot", typeof(ToggleAutopilot), KeyCode.T, KeyCode.None, false),
			("Docking Control", typeof(DockingControl), KeyCode.K, KeyCode.None, false),
			("Toggle Mouse Mode", typeof(ToggleMouseMode), KeyCode.Tab, KeyCode.None, false),
			("Fire Primary", typeof(Shoot), KeyCode.Space, KeyCode.None, true),
			("Fire Secondary", typeof(Shoot), KeyCode.F, KeyCode.None, true),
			("Fire Tertiary", typeof(Shoot), KeyCode.R, KeyCode.None, true),
			("Launch Drones", typeof(Shoot), KeyCode.V, KeyCode.None, false),
			("Next Target", typeof(NextTarget), KeyCode.N, KeyCode.None, false),
			("Look At Target", typeof(LookAtTarget), KeyCode.B, KeyCode.None, false),
			("Zoom In", typeof(Zoom), KeyCode.PageUp, KeyCode.KeypadPlus, false),
			("Zoom Out", typeof(Zoom), KeyCode.PageDown, KeyCode.KeypadMinus, false),
			("Hide GUI", typeof(HideGUI), KeyCode.H, KeyCode.None, false),
			("Cinema Mode", typeof(CinemaMode), KeyCode.O, KeyCode.None, false),
			("Siege Mode", typeof(WeaponsToggler), KeyCode.G, KeyCode.None, false),
			("Toggle Fullscreen", typeof(ToggleFullscreen), KeyCode.Home, KeyCode.None, false),
			("Screenshot", typeof(Screenshot), KeyCode.Print, KeyCode.None, false),
			("Invert Y", typeof(InvertY), KeyCode.None, KeyCode.None, false),
			("Save", typeof(Save), KeyCode.None, KeyCode.None, false),
			("Export", typeof(Export), KeyCode.End, KeyCode.None, false),
			("Import", typeof(Import), KeyCode.Insert, KeyCode.None, false),
			("Exit", typeof(Exit), KeyCode.None, KeyCode.None, false),
		};
		// The three Shoot rows here get a port class; Fire Primary is absent, so its Shoot keeps
		// the field's default port class.
		var ports = new Dictionary<string, WeaponPortClass>
		{
			["Fire Secondary"] = WeaponPortClass.Secondary, ["Fire Tertiary"] = WeaponPortClass.Tertiary, ["Launch Drones"] = WeaponPortClass.Drone,
		};
		var items = new List<Item>();
		// The whole loop sits between BeginPrefab and EndPrefab, the same bracket ShipyardShips
		// and RegisterMissions put around the objects they build.
		Host.BeginPrefab();
		foreach (var c in table)
		{
			var go = Make(c.name, typeof(Item), c.behaviour);
			var item = go.GetComponent<Item>();
			item.type = ItemType.Command;
			// The name also serves as the id and as the last part of the resource path, so two
			// rows with the same name would register the same path.
			item.id = c.name;
			item.key = c.key;
			item.altKey = c.alt;
			item.holdKey = c.hold;
			item.image = Blank(c.name);
			// The type test runs first, so rows without a Shoot never reach the dictionary lookup.
			// Fire Primary has a Shoot but no entry, so TryGetValue fails and nothing is assigned.
			if (go.GetComponent<Shoot>() is Shoot shoot && ports.TryGetValue(c.name, out var port)) shoot.portClass = port;
			// Only the row named Templates shows templates. Show Inventory, the other
			// ShowInventory row, shows the player's inventory.
			if (go.GetComponent<ShowInventory>() is ShowInventory show) show.showInventoryType = c.name == "Templates" ? ShowInventoryType.Templates : ShowInventoryType.Player;
			// Only "Zoom In" zooms in; every other Zoom row, here just Zoom Out, gets
			// ZoomDirection.Out.
			if (go.GetComponent<Zoom>() is Zoom zoom) zoom.direction = c.name == "Zoom In" ? ZoomDirection.In : ZoomDirection.Out;
			// The prefab is registered before it is added to the returned list, so the caller gets
			// the same Item that the resource path holds.
			Host.RegisterResource("items/Commands/" + c.name, go);
			items.Add(item);
		}
		Host.EndPrefab();
		return items.ToArray();
	}

	// The About window (opened by the About command), with its pages; the galaxy scene holds it.
	public static AboutScreen AboutScreen()
	{
		// Make creates the window in whatever scene is being built when this is called, so the
		// caller decides which scene holds it.
		var about = Make("About Screen", typeof(AboutScreen)).GetComponent<AboutScreen>();
		about.mySkin = Skin();
		// The pages are TextAssets built in code, kept in this order and named About, Controls and
		// Credits.
		about.textAssets = new[]
		{
			new TextAsset("Page one.\n\nA space shooter: fly, fight, trade and take on missions across the galaxy.") { name = "About" },
			new TextAsset("Page two.\n\nControls: every command and flight key can be changed under Game Options, Key Bindings.") { name = "Controls" },
			new TextAsset("Page three.\n\nCredits: the game's authors.") { name = "Credits" },
		};
		return about;
	}
}
