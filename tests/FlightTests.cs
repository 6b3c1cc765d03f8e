// Flight and combat: the pause menu, command keys and the toolbar, flying, the view,
// targeting, combat, kills, loot and death. A raider arrives ahead of the player at the start area
// and fights back once fired on; pickets wait at Deep Forward B; the autopilot flies to Beta Station.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class FlightTests
{
	static Session InGalaxy(Action saved = null)
	{
		var s = new Session(start: saved == null);
		if (saved != null)
		{
			PlayerPrefs.Reload();
			saved();
			PlayerPrefs.Save();
			Program.Start();
		}
		s.Do("wait 3", "click Play", "type Ace", "click Commit", "wait 4");
		return s;
	}

	static CombatUnit Raider() => UnityEngine.Object.FindObjectsOfType(typeof(CombatUnit)).Cast<CombatUnit>()
		.FirstOrDefault(u => u.originalName == Scenes.Raider && u.gameObject.active);

	static string Subtitles() => string.Join("\n", SubtitleConsole.messages.Select(m => m.text));

	[Fact]
	public void EscapePausesAndSavesThenThePauseMenuRuns()
	{
		var s = InGalaxy();
		var menu = s.Do("key Escape", "screen");
		Assert.Equal(0, Time.timeScale);
		Assert.Contains("Game Paused", Subtitles());
		foreach (var entry in new[] { ">> Resume Game <<", "Game Options", "Commands Menu", "Main Menu", "Save and Quit" })
			Assert.Contains("[button] " + entry, menu);
		PlayerPrefs.Reload();
		Assert.Equal(1, PlayerPrefs.GetInt("player.0.metric.Experience"));

		Assert.Contains("[window] Game Options", s.Do("click Game Options", "screen"));
		Assert.DoesNotContain("[window] Game Options", s.Do("key Escape", "screen"));
		Assert.Contains("[label] Toggle Autopilot (T)", s.Do("click Commands Menu", "screen"));
		Assert.Contains("Game Resumed", s.Do("click Hide Commands", "click Resume Game", "screen"));
		Assert.Equal(1, Time.timeScale);

		s.Do("key Escape", "click Save and Quit", "wait 1");
		Assert.True(Host.QuitRequested);
	}

	[Fact]
	public void ThrustSteerCruiseAndBurnFuelUntilOutThenMouseSteering()
	{
		var s = InGalaxy();
		var ship = Zigfrak.player;
		// Speed along the nose, which is a ship's -forward.
		float Speed() { Vector3 v = ship.rigidbody.velocity, n = ship.forward; return -(v.x * n.x + v.y * n.y + v.z * n.z); }
		s.Do("wait 6");
		float drifting = Speed();
		s.Do("hold W", "wait 2");
		Assert.True(Speed() > drifting + 100);
		var fuel = ship.GetComponentInChildren<EnginePort>().fuelInstance;
		Assert.InRange(fuel.stackIndex, 750, 850);

		var heading = ship.forward;
		s.Do("release W", "hold Q", "wait 0.5", "release Q");
		Assert.True(Vector3.Angle(heading, ship.forward) > 30);

		s.Do("key C", "wait 1");
		Assert.True(Cruise.cruising);
		Assert.InRange(fuel.stackIndex, 600, 750);
		s.Do("hold W", "wait 8");
		Assert.False(Cruise.cruising);
		Assert.Contains("Ion Thruster is out of fuel", s.Do("screen"));

		s.Do("release W", "key Tab");
		Assert.True(ToggleMouseMode.lockCursor);
		Assert.Contains(Zigfrak.playerInventory.effects, e => e.name == "Mouse Steering Mode");
	}

	// A new pilot jumps to another area of the start system (the map at its closest zoom).
	static Session JumpedTo(string area)
	{
		var s = InGalaxy();
		s.Do("key M", "key PageUp", "key PageUp", "key PageUp", "key PageUp", "wait 0.5", "click " + area, "wait 2", "key J", "wait 8");
		return s;
	}

	// The autopilot flies to a docking target: T alone has none and hands control back. At Beta
	// Station (its plate targets the station on arrival) the dock key engages it, and it flies the
	// ship at the station; T takes control back and T gives it again.
	[Fact]
	public void TheDockKeyEngagesTheAutopilotWhichFliesAtTheStationAndTTogglesIt()
	{
		var s = JumpedTo(Scenes.StationName);
		var ship = Zigfrak.player;
		var station = Zigfrak.playerTA.target;
		var autopilot = Zigfrak.playerAutopilot;
		float Closing() { Vector3 v = ship.rigidbody.velocity, to = (station.position - ship.position).normalized; return v.x * to.x + v.y * to.y + v.z * to.z; }
		s.Do("key T");
		Assert.Contains("Autopilot Engaged", Subtitles());
		Assert.False(autopilot.engaged);

		s.Do("key K", "wait 1");
		float closing = Closing();
		s.Do("wait 1.5");
		Assert.Equal(AutopilotBehavior.Docking, autopilot.behavior);
		Assert.True(Closing() > closing + 20);
		s.Do("key T", "wait 1");
		Assert.Contains("Autopilot Disengaged", Subtitles());
		Assert.True(ship.GetComponent<Guidance>().useInput);
		s.Do("key T", "wait 1");
		Assert.False(ship.GetComponent<Guidance>().useInput);
		Assert.True(ship.GetComponent<VectorThrust>().thrustersFiring);
	}

	// Targeting: at Deep Forward B three Xenoid pickets, picking their targets by themselves, go
	// for the nearest, a freighter. N steps through them and Ctrl+N steps back; fired on, the one
	// targeted turns on the player ("Aggro!").
	[Fact]
	public void CtrlNStepsBackAndAPicketFiredOnTurnsOnThePlayer()
	{
		var s = JumpedTo("Deep Forward B");
		var pickets = TargetBox.current.targets;
		Assert.Equal(3, pickets.Length);
		s.Do("key N", "key N");
		int at = Array.IndexOf(pickets, Zigfrak.playerTA.target.GetComponent<TakeDamage>());
		s.Do("hold LeftControl", "key N", "release LeftControl");
		Assert.Same(pickets[(at + 2) % 3].transform, Zigfrak.playerTA.target);

		var picket = Zigfrak.playerTA.target.GetComponent<TargetAcquire>();
		Assert.Equal("Freighter", picket.combatTarget.name);
		s.Do("hold Space");
		for (int i = 0; i < 20 && picket.combatTarget != Zigfrak.player; i++)
			s.Do("wait 0.5");
		Assert.Contains("[label] Aggro!", s.Do("screen"));
	}

	[Fact]
	public void CommandKeysSavedBindingsAndTheToolbarSendTheirCommandsAndTheToolbarIsSaved()
	{
		var s = InGalaxy(() =>
		{
			PlayerPrefs.SetInt("keybind.keys.ForwardVector", (int)KeyCode.W);
			PlayerPrefs.SetInt("keybind.toolbar.8", (int)KeyCode.F9);
			PlayerPrefs.SetInt("keybind.commandKeys.Hide GUI", (int)KeyCode.G);
			PlayerPrefs.SetInt("keybind.toolbar.0", (int)KeyCode.F1);
			PlayerPrefs.SetString("player.0.toolbar.0", "Invert Y");
		});
		Assert.Contains("[window] About Zigfrak", s.Do("key Slash", "screen"));
		s.Do("click OK", "key H");
		Assert.False(Zigfrak.hideGUI);
		s.Do("key G");
		Assert.True(Zigfrak.hideGUI);
		s.Do("key G");

		Assert.Equal("Cruise", CommandToolbar.current.names[8]);
		Assert.False(Cruise.cruising);
		s.Do("key F9");
		Assert.True(Cruise.cruising);
		s.Do("click F9 Cruise");
		Assert.False(Cruise.cruising);
		s.Do("key F1", "hold UpArrow", "wait 0.5");
		Assert.True(ControlTarget.invertY);
		Assert.True(Zigfrak.player.GetComponent<Guidance>().pInput < -0.9f);
		s.Do("key Escape");
		PlayerPrefs.Reload();
		Assert.Equal("Cruise", PlayerPrefs.GetString("player.0.toolbar.8.name"));
	}

	[Fact]
	public void ViewCommandsZoomFilmHideLookGoFullScreenAndTakeAScreenshot()
	{
		string home = Path.Combine(Path.GetTempPath(), "home-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(Path.Combine(home, "Pictures"));
		Directory.CreateDirectory(Path.Combine(home, "Documents"));
		Environment.SetEnvironmentVariable("HOME", home);
		var s = InGalaxy();
		var camera = Zigfrak.game.cameraController;
		s.Do("key PageUp");
		Assert.Equal(0, camera.sizeFactor);
		s.Do("key PageDown", "key PageDown");
		Assert.Equal(4, camera.sizeFactor);

		s.Do("key O");
		Assert.Equal(CameraMode.Cinema, camera.cameraMode);
		Assert.False(Zigfrak.player.gameObject.active);
		s.Do("key O");
		Assert.Equal(CameraMode.Player, camera.cameraMode);
		Assert.True(Zigfrak.player.gameObject.active);

		Assert.Contains("[label] L1", s.Do("wait 1", "screen"));
		Assert.DoesNotContain("[label] L1", s.Do("key H", "screen"));
		s.Do("key H", "key N", "key B");
		Assert.True(camera.snapToTargetOfTarget);

		bool fullScreen = Screen.fullScreen;
		s.Do("key Home");
		Assert.NotEqual(fullScreen, Screen.fullScreen);
		var shot = s.Do("key Print", "screen");
		Assert.Matches(@"Pictures/Zigfrak_\d{8}-\d{6}\.png$", Host.Screenshots.Last());
		Assert.True(File.Exists(Host.Screenshots.Last()));
		Assert.Contains("Saved screenshot: " + Host.Screenshots.Last(), shot);
	}

	[Fact]
	public void ClickingTheRaiderTargetsItThenEscapeClearsItAndNextTargetListsIt()
	{
		var s = InGalaxy();
		var raider = Raider().transform;
		Assert.Contains(raider.GetComponent<TakeDamage>(), TargetBox.current.targets);
		var at = Camera.main.WorldToScreenPoint(raider.position);
		var plate = s.Do($"mouse {at.x} {at.y}", "key Mouse0", "screen");
		Assert.Equal(raider, Zigfrak.playerTA.combatTarget);
		Assert.Contains("[label] Raider", plate);
		Assert.Matches(@"\[label\] d: \d\.\dK", plate);
		s.Do("key Escape");
		Assert.Null(Zigfrak.playerTA.target);
		Assert.Contains("[button] Raider", s.Do("key N", "screen"));
		Assert.Equal(raider, Zigfrak.playerTA.target);
	}

	[Fact]
	public void DestroyingTheRaiderGivesXPAndLootAndItsWreckIsSearchedFromCloseBy()
	{
		var s = InGalaxy();
		var raider = Raider();
		s.Do("key N", "hold Space");
		for (int i = 0; i < 30 && raider.gameObject.active; i++)
			s.Do("wait 1");
		var kill = s.Do("release Space", "screen");
		Assert.Contains("Raider Destroyed (+4 XP)", kill);
		Assert.Equal(5, Zigfrak.playerKC.GetMetric(Metric.Experience));
		Assert.Equal(1, Zigfrak.playerKC.GetMetric(Metric.Kills));
		for (int i = 0; i < 10 && TargetAcquire.pickups.Any(p => p && p.gameObject.active); i++)
			s.Do("wait 1");
		Assert.Contains(StatusConsole.messages, m => m.text == "Added Fuel:" && m.item.name == "Ion Cell");

		var wreck = TargetAcquire.interacts.First(w => w && w.gameObject.active && w.name == "Wrecked Raider").transform;
		wreck.GetComponent<Interactable>().dispenserLimit = 0; // unlimited: searched again after its cooldown
		var at = Camera.main.WorldToScreenPoint(wreck.position);
		Assert.Contains("Wrecked Raider is too far away! (>3.5K)", s.Do($"mouse {at.x} {at.y}", "key Mouse0", "screen"));
		// Closing in on the wreck (it lies ahead) until well inside its reach.
		s.Do("hold W");
		for (int i = 0; i < 40 && Vector3.Distance(Zigfrak.player.position, wreck.position) > 2500; i++)
			s.Do("wait 0.25");
		s.Do("release W");
		at = Camera.main.WorldToScreenPoint(wreck.position);
		Assert.Contains("Wrecked Raider: Searching...", s.Do($"mouse {at.x} {at.y}", "key Mouse0", "wait 1.5", "screen"));
		Assert.Contains(Zigfrak.playerInventory.slots, i => i && i.name == "Scrap Metal");
		s.Do("wait 6", $"mouse {at.x} {at.y}", "key Mouse0", "wait 1.5");
		Assert.Equal(20, Zigfrak.playerInventory.GetChargesCount("Scrap Metal"));
	}

	// Every item floats in a container: a field-kit item jettisoned, and the pack a kill drops while
	// the player's hull is under half; the raider is gone. The pack, pulled in, restores the hull.
	[Fact]
	public void JettisonedItemsAndPacksFloatInTheirContainersAndAHealthPackRestoresTheHull()
	{
		var s = InGalaxy();
		var errors = Session.Errors();
		Assert.Contains("Jettisoned item:", s.Do("key I", "click Jettison Remote Charge", "key I", "screen"));
		Assert.False(Zigfrak.playerInventory.GetItem("Remote Charge"));
		var raider = Raider();
		Zigfrak.playerTD.health = Zigfrak.playerTD.maxHealth * 0.2f;
		s.Do("key N", "hold Space");
		for (int i = 0; i < 30 && raider.gameObject.active; i++)
			s.Do("wait 1");
		Assert.False(raider.gameObject.active);
		Assert.Contains(TargetAcquire.pickups, p => p && p.gameObject.active && p.name == "Health Pack");
		float hull = Zigfrak.playerTD.health;
		s.Do("wait 6");
		Assert.True(Zigfrak.playerTD.health > hull);
		Assert.Empty(errors);
	}

	[Fact]
	public void ShotsHitTheTargetsShieldThenItsHullWithCombatTextAndItFightsBack()
	{
		var s = InGalaxy();
		var raider = Raider().td;
		float shield = raider.shield, health = raider.health;
		s.Do("key N", "hold Space");
		for (int i = 0; i < 10 && raider.shield == shield; i++)
			s.Do("wait 0.5");
		Assert.Equal(health, raider.health);
		Assert.Matches(@"\[label\] -\d\.\dK", s.Do("screen"));
		for (int i = 0; i < 20 && raider.health == health; i++)
			s.Do("wait 0.5");
		Assert.True(raider.health < health);
		Assert.Equal(0, raider.shield);
		var charge = Zigfrak.player.GetComponentInChildren<Gunner>().ammoItemInstance;
		Assert.InRange(charge.stackIndex, 490, 498);

		s.Do("release Space", "wait 3");
		Assert.Contains(StatusConsole.messages, m => m.text == "Taking damage from Raider!");
		Assert.True(Zigfrak.playerTD.health < Zigfrak.playerTD.maxHealth);
	}

	[Fact]
	public void ThePlayersDeathFlashesALastChanceThenCostsDurabilityCreditsAndRespawns()
	{
		var s = InGalaxy();
		int credits = Zigfrak.playerKC.GetCurrency(CurrencyType.Trade);
		var hdr = Camera.main.GetComponent<oatHDR>();
		var raider = Raider().td;
		s.Do("key N", "hold Space");
		for (int i = 0; i < 10 && raider.shield == raider.maxShield; i++)
			s.Do("wait 0.5");
		s.Do("release Space");
		for (int i = 0; i < 300 && !Subtitles().Contains("LAST CHANCE!"); i++)
			s.Do("wait 0.2");
		Assert.True(hdr.exposure > 3);
		for (int i = 0; i < 60 && Zigfrak.player.gameObject.active; i++)
			s.Do("wait 1");
		Assert.False(Zigfrak.player.gameObject.active);
		s.Do("wait 1");
		Assert.Matches("Destroyed by Raider's (Plasma|Impact) Bolt!", Subtitles());
		Assert.Contains("Your equipped items suffer a 10% durability loss.", Subtitles());
		Assert.Contains("Death Penalty: 25 Trade Credits", Subtitles());
		Assert.Equal(credits - 25, Zigfrak.playerKC.GetCurrency(CurrencyType.Trade));
		var gun = ((WeaponPort)Zigfrak.playerInventory.weaponPorts[0]).item;
		Assert.True(gun.durability <= gun.maxDurability * 0.9f);

		s.Do("wait 10");
		Assert.True(Zigfrak.player.gameObject.active);
		Assert.Equal(Zigfrak.playerTD.maxHealth, Zigfrak.playerTD.health);
	}

	// Siege mode: on a large ship X hands the guns to their own aim (each gun picks a target and
	// fires by itself) and back; on the small starter ship it is refused. Ammo regenerates.
	[Fact]
	public void SiegeModeLetsALargeShipsGunsFireByThemselvesAndItsRepeaterMakesCharges()
	{
		Assert.Contains("Requires large ship or station", InGalaxy().Do("key G", "screen"));
		var s = InGalaxy(() =>
		{
			PlayerPrefs.SetString("player.0.name", "Ace");
			PlayerPrefs.SetString("player.0.shipyard.0", Scenes.Gunship);
			PlayerPrefs.SetInt("player.0.faction", (int)Faction.Freerunner);
			PlayerPrefs.SetString("player.0.location", CharacterMenu.defaultJumpTarget);
			PlayerPrefs.SetInt("player.0.galaxy", (int)GalaxyName.Nautilus);
			foreach (var (key, item, count) in new[] { ("weaponport.0", Scenes.Repeater, 1), ("weaponport.0.ammo", "Pulse Charge", 500) })
			{
				PlayerPrefs.SetString($"player.0.{key}.name", item);
				PlayerPrefs.SetInt($"player.0.{key}.index", count);
				PlayerPrefs.SetFloat($"player.0.{key}.durability", 10000);
				PlayerPrefs.SetString($"player.0.{key}.id", key);
				PlayerPrefs.SetString($"player.0.{key}.ctime", "1000");
			}
		});
		s.Do("wait 4");
		var raider = Raider().td;
		float shield = raider.shield;
		Assert.Contains("Siege weapons mode engaged", s.Do("key G", "screen"));
		var gun = Zigfrak.player.GetComponentInChildren<Gunner>();
		Assert.Equal(GunnerState.Siege, gun.gunnerState);
		for (int i = 0; i < 10 && raider.shield == shield; i++)
			s.Do("wait 0.5");
		Assert.True(raider.shield < shield);
		Assert.Contains("Manual weapons mode restored", s.Do("key G", "screen"));
		Assert.Equal(GunnerState.Player, gun.gunnerState);

		// Its repeater, fired dry, makes a charge within 5 s and fires on.
		gun.ammoItemInstance.stackIndex = 1;
		s.Do("key N", "hold Space");
		for (int i = 0; i < 16 && gun.ammoItemInstance; i++)
			s.Do("wait 0.25");
		Assert.Contains("Repeater is out of ammo!", s.Do("screen"));
		for (int i = 0; i < 24 && !gun.ammoItemInstance; i++)
			s.Do("wait 0.25");
		Assert.Contains(StatusConsole.messages, m => m.text == "+1 charges of" && m.item.name == "Pulse Charge");
		Assert.Equal(1, gun.ammoItemInstance.stackIndex);
	}

	// Rules: a shield takes a hit times its mitigation, twice over for its resistance type; with
	// no shield fitted the hit is taken whole.
	[Fact]
	public void ShieldMitigationDependsOnTheDamageType()
	{
		InGalaxy();
		var td = Zigfrak.playerTD;
		var shield = Zigfrak.playerInventory.GetItem("Deflector Shield").GetComponent<Shield>();
		shield.mitigation = 0.5f;
		shield.resistanceType = DamageType.Thermal;
		td.hasShield = shield;
		td.shield = 1000;
		td.LoseShield(100, DamageType.Kinetic);
		Assert.Equal(950, td.shield);
		td.LoseShield(100, DamageType.Thermal);
		Assert.Equal(925, td.shield);
		td.hasShield = null;
		td.LoseShield(100, DamageType.Thermal);
		Assert.Equal(825, td.shield);
	}

	// Rules: each of the player's shots spends one charge; the last one ejects the spent stack and,
	// with no other charges aboard, the gun says it is out of ammo and stops.
	[Fact]
	public void EachShotSpendsAChargeAndTheLastOneLeavesTheGunOutOfAmmo()
	{
		var s = InGalaxy();
		s.Do("key N", "hold Space", "wait 0.5");
		var gun = Zigfrak.player.GetComponentInChildren<Gunner>();
		gun.ammoItemInstance.stackIndex = 2;
		s.Do("wait 1.6");
		Assert.Equal(1, gun.ammoItemInstance.stackIndex);
		s.Do("wait 1.6");
		Assert.Null(gun.ammoItemInstance);
		Assert.Contains("Pulse Cannon is out of ammo!", s.Do("screen"));
	}

	// The stealth field, equipped in the cloak port and used from there once it has found its ship,
	// hides the ship and its guns; used again it shows them, and the guns fire on.
	[Fact]
	public void GunsFireOnAfterTheStealthField()
	{
		var s = InGalaxy();
		s.Do("wait 8", "click Decline", "key I", "click Equip Pulse Cannon", "click Equip in Weapon Port 1", "click Equip Swarm Launcher", "click Equip in Weapon Port 2", "click Equip Stealth Field", "click Equip in Cloak Port", "key I", "wait 1");
		s.Do("key I", "click Use Stealth Field", "key I", "wait 1");
		Assert.False(Zigfrak.playerTA.targetable);
		s.Do("key I", "click Use Stealth Field", "key I", "wait 1", "key N", "hold Space", "wait 3");
		Assert.True(Zigfrak.playerTA.targetable);
		Assert.True(Raider().td.shield < Raider().td.maxShield);
	}
}
