// The galaxy: entering it loads the slot; pausing, jumping and quitting save it; Export and
// Import carry the saves through a property list in the user's Documents folder.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class GalaxyTests
{
	static string Key(string key) => "player.0." + key;

	static void SaveItem(string key, string name, int index)
	{
		PlayerPrefs.SetString(Key(key + ".name"), name);
		PlayerPrefs.SetInt(Key(key + ".index"), index);
		PlayerPrefs.SetFloat(Key(key + ".durability"), 5000);
		PlayerPrefs.SetString(Key(key + ".id"), "id." + key);
		PlayerPrefs.SetString(Key(key + ".ctime"), "1000");
	}

	// A saved pilot: gear in the ports, cargo, dark matter in the bank, level, credits, a finished
	// mission, a toolbar slot and a discovered area; Play goes through the one-ship shipyard.
	static Session SavedPilot(string prefsFile = null)
	{
		var s = new Session(start: false);
		if (prefsFile != null) Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", prefsFile);
		PlayerPrefs.Reload();
		if (prefsFile == null)
		{
			PlayerPrefs.SetString(Key("name"), "Ace");
			PlayerPrefs.SetString(Key("shipyard.0"), Scenes.StarterShip);
			PlayerPrefs.SetString(Key("location"), CharacterMenu.defaultJumpTarget);
			PlayerPrefs.SetInt(Key("galaxy"), (int)GalaxyName.Nautilus);
			PlayerPrefs.SetInt(Key("metric.Level"), 3);
			PlayerPrefs.SetInt(Key("currency.Trade"), 5000);
			PlayerPrefs.SetString(Key("missions.0.name"), "First Flight");
			PlayerPrefs.SetString(Key("toolbar.21"), "Map");
			PlayerPrefs.SetString(Key("areas.0"), "Nautilus/Alpha Reach A");
			PlayerPrefs.SetInt(Key("areas.0.count"), 2);
			SaveItem("weaponport.0", "Pulse Cannon", 1);
			SaveItem("weaponport.0.ammo", "Pulse Charge", 300);
			SaveItem("engineport.0", "Ion Thruster", 1);
			SaveItem("engineport.0.fuel", "Ion Cell", 700);
			SaveItem("inventory.0", "Deflector Shield", 1);
			SaveItem("bank.0", "Dark Matter", 250);
			PlayerPrefs.Save();
		}
		Program.Start();
		s.Do("wait 3", "click Play", "wait 4");
		return s;
	}

	static Session NewPilot()
	{
		var s = new Session();
		s.Do("wait 3", "click Play", "type Ace", "click Commit", "wait 4");
		return s;
	}

	static int Fuel() => ((EnginePort)Zigfrak.playerInventory.enginePorts[0]).fuelInstance.stackIndex;

	static string Written(Session s) => File.ReadAllText(s.PrefsFile);

	// The slot's ship takes control with its ports, cargo, bank, metrics, credits, missions,
	// toolbar and areas as saved, and the consoles and HUD draw.
	[Fact]
	public void EnteringTheGalaxyLoadsTheSlotIntoTheShip()
	{
		var s = SavedPilot();
		var unit = Zigfrak.playerUnit;
		var inventory = Zigfrak.playerInventory;
		Assert.Equal(("Ace", Scenes.StarterShip), (unit.name, unit.originalName));
		Assert.Same(unit.transform, Zigfrak.game.cameraController.target);
		Assert.True(unit.control);
		Assert.Equal("Pulse Cannon", ((WeaponPort)inventory.weaponPorts[0]).item.name);
		Assert.Equal(300, ((WeaponPort)inventory.weaponPorts[0]).instance.GetComponent<Gunner>().ammoItemInstance.stackIndex);
		Assert.Equal(700, Fuel());
		Assert.True(inventory.GetItem("Deflector Shield"));
		Assert.Equal(250, Zigfrak.game.playerBank.GetItem("Dark Matter").stackIndex);
		var kc = Zigfrak.playerKC;
		Assert.Equal((3, 5000), (kc.GetMetric(Metric.Level), kc.GetCurrency(CurrencyType.Trade)));
		Assert.True(kc.missionHistory.ContainsKey("First Flight"));
		Assert.Equal("Map", CommandToolbar.current.items[21].name);
		Assert.Equal(2, kc.discoveredAreas["Nautilus/Alpha Reach A"]);
		Assert.Equal(CharacterMenu.defaultJumpTarget, PositionManager.current.lastTarget.name);
		var screen = s.Screen();
		Assert.Contains("Discovered: Deep Forward A", screen);
		Assert.Contains("Sector Control: None", screen);
		Assert.Contains("L3", screen);
	}

	// A jump, a pause and quitting each save the slot and write the prefs file; starting again
	// on that file brings back the pilot where the ship was, with what it carried.
	[Fact]
	public void JumpingPausingAndQuittingSaveTheSlotForARestart()
	{
		var s = NewPilot();
		s.Do("key M", "wait 2", "click Alpha Reach", "key J", "wait 6", "click Decline");
		Assert.Contains("player.0.location\tAlpha Reach", Written(s));

		s.Do("hold W", "wait 1", "release W", "key Escape");
		Assert.Contains("[button] >> Resume Game <<", s.Screen());
		Assert.Contains("player.0.engineport.0.fuel.index\t" + Fuel(), Written(s));

		s.Do("key Escape", "hold W", "wait 1", "release W");
		int fuel = Fuel();
		s.Do("quit");
		Assert.True(Host.QuitRequested);
		Assert.Contains("player.0.engineport.0.fuel.index\t" + fuel, Written(s));

		SavedPilot(s.PrefsFile);
		Assert.Equal(("Ace", Scenes.StarterShip), (Zigfrak.playerUnit.name, Zigfrak.playerUnit.originalName));
		Assert.Equal("Alpha Reach", PositionManager.current.lastTarget.name);
		Assert.Equal(fuel, Fuel());
		Assert.Equal("Jump Drive", Zigfrak.playerInventory.jumpPort.item.name);
	}

	// Import without a file says so and leaves the game running; Export writes the pilot to
	// Documents/Zigfrak.plist; Import puts those saves back and goes through the shipyard again.
	[Fact]
	public void ExportWritesThePlistAndImportBringsItBack()
	{
		string plist = Documents();
		var s = NewPilot();
		s.Do("key Insert", "wait 1");
		Assert.Contains("File does not exist: " + plist, s.Screen());

		s.Do("key End");
		Assert.Contains("Successful export to: " + plist, s.Screen());
		Assert.True(File.Exists(plist));

		s.Do("hold W", "wait 1", "release W", "key Escape", "key Escape");
		Assert.True(Fuel() < 1000);
		var ship = Zigfrak.playerUnit;
		s.Do("key Insert", "wait 6");
		Assert.False(ship);
		Assert.Equal("Ace", Zigfrak.playerUnit.name);
		Assert.Equal(1000, Zigfrak.playerInventory.GetItem("Ion Cell").stackIndex);
		Assert.False(PlayerPrefs.HasKey("player.0.engineport.0.fuel.name"));
	}

	// A fresh Documents folder under a temporary home; the exported file's path.
	static string Documents()
	{
		var home = Path.Combine(Path.GetTempPath(), "home-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(Path.Combine(home, "Documents"));
		Environment.SetEnvironmentVariable("HOME", home);
		return Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + "/Zigfrak.plist";
	}

	// The keys: what a load reads, a save writes back unchanged, over two loads; a dark
	// matter stack keeps its size.
	[Fact]
	public void SaveKeysSurviveALoadAndASave()
	{
		var s = SavedPilot();
		string file = s.PrefsFile;
		string[] keys = { "weaponport.0.name", "weaponport.0.ammo.index", "engineport.0.fuel.index", "engineport.0.fuel.id", "inventory.0.name", "bank.0.name", "bank.0.index", "metric.Level", "currency.Trade", "missions.0.name", "toolbar.21" };
		var saved = File.ReadAllLines(s.PrefsFile).Where(l => keys.Any(k => l.Contains("\t" + Key(k) + "\t"))).ToArray();
		Assert.Equal(keys.Length, saved.Length);
		for (int load = 0; load < 2; load++)
		{
			s.Do("key Escape");
			Assert.All(saved, line => Assert.Contains(line, File.ReadAllText(file)));
			s = SavedPilot(file);
		}
		Assert.Equal(250, Zigfrak.game.playerBank.GetItem("Dark Matter").stackIndex);
	}

	// A weapon saved in a port comes back there, though other ammo (the swarm missiles) is aboard.
	[Fact]
	public void ASavedWeaponComesBackInItsPort()
	{
		var s = NewPilot();
		s.Do("key I", "click Equip Pulse Cannon", "click Equip in Weapon Port 2", "key I", "key Escape");
		SavedPilot(s.PrefsFile);
		Assert.Equal("Pulse Cannon", ((WeaponPort)Zigfrak.playerInventory.weaponPorts[1]).item.name);
	}
}
