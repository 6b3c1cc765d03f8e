// The shipyard (scene 1): the pilot panel, the ships and their stats, rename, paint, Enter Galaxy and Exit.
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Drives the shipyard through a scripted session of click, type, key and wait commands, reading
/// back a text screen whose lines are tagged [window], [button], [slider] and so on. TwoShipPilot
/// writes a saved pilot into PlayerPrefs and saves it before Program.Start, so the game loads that
/// pilot, then plays from the title into the shipyard. The tests then check the screen text,
/// Zigfrak.playerUnit and the PlayerPrefs keys the shipyard writes, including after a trip back
/// through the main menu.
/// </summary>
public class ShipyardTests
{
	// A saved pilot with two ships (with one ship the shipyard goes straight on to the galaxy).
	static Session TwoShipPilot()
	{
		var session = new Session(start: false);
		PlayerPrefs.Reload();
		PlayerPrefs.SetString("player.0.name", "Ace");
		PlayerPrefs.SetString("player.0.shipyard.0", Scenes.StarterShip);
		PlayerPrefs.SetString("player.0.shipyard.1", Scenes.SecondShip);
		PlayerPrefs.SetInt("player.0.metric.Level", 3);
		PlayerPrefs.SetString("player.0.location", CharacterMenu.defaultJumpTarget);
		PlayerPrefs.Save();
		// Start only after Save, so the game reads the pilot written above.
		Program.Start();
		session.Do("wait 3", "click Play");
		return session;
	}

	/// <summary>
	/// Keeps only the slider lines, joined with spaces, so three sliders at 0.5, 1 and 1 compare as
	/// the single string "[slider] 0.5 [slider] 1 [slider] 1".
	/// </summary>
	static string Sliders(string screen) => string.Join(" ", screen.Split('\n').Where(l => l.StartsWith("[slider]")));

	/// <summary>
	/// Builds one type command of backspaces: Erase(7) clears the seven letters of "Courier".
	/// </summary>
	static string Erase(int count) => "type " + new string('\b', count);

	[Fact]
	public void ShipyardShowsShipsRenamesPaintsAndKeepsThem()
	{
		var s = TwoShipPilot();
		var yard = s.Screen();
		foreach (var line in new[] { "[window] Ace", "Level 3 Pilot", "[window] Shipyard", "[button] >> Courier <<", "[button] Scout", "Mass: 25,000", "Engine Ports: 2", "[window] Customize" })
			Assert.Contains(line, yard);

		// The typed space is dropped, so "Night Hawk" becomes "NightHawk" on the button.
		s.Do("click Rename", Erase(7), "type Night Hawk", "click Done", "click Next", "click Highlight");
		GUIHost.SetSlider(0, 0.5f);
		s.Do("wait 0.1");
		Assert.Contains("[button] >> NightHawk <<", s.Screen());
		var paint = Sliders(s.Screen());
		Assert.Equal("[slider] 0.5 [slider] 1 [slider] 1", paint);

		s.Do("click Enter Galaxy", "wait 4");
		Assert.Equal("NightHawk", Zigfrak.playerUnit.name);
		Assert.Equal(1, PlayerPrefs.GetInt("player.0.shipyard.1.textureIndex"));
		// Leaving to the main menu and playing again shows that the name and paint come back from
		// what was saved.
		s.Do("key Escape", "click Main Menu", "wait 4", "click Play");
		Assert.Contains("[button] >> NightHawk <<", s.Screen());
		Assert.Equal(paint, Sliders(s.Screen()));
		s.Do("click Scout");
		// The other ship still has all three sliders at 1, so the paint belongs to each ship.
		Assert.Equal("[slider] 1 [slider] 1 [slider] 1", Sliders(s.Screen()));

		s.Do("click << Exit", "wait 3");
		Assert.Contains("[button] >> Play <<", s.Screen());
	}

	// Entered from the shipyard (whose models load the hulls first), the galaxy finds every hull.
	[Fact]
	public void EnteringFromTheShipyardFindsEveryHull()
	{
		var s = TwoShipPilot();
		// The error list is taken before entering and checked after, so it must fill as errors
		// arrive.
		var errors = Session.Errors();
		s.Do("click Enter Galaxy", "wait 4");
		Assert.Empty(errors);
	}

	[Fact]
	public void RenameKeepsSixteenCharactersAndIgnoresAnEmptyName()
	{
		var s = TwoShipPilot();
		// Twenty letters added to "Courier" stop at sixteen characters: 7 + 9 gives
		// "CourierABCDEFGHI".
		s.Do("click Rename", "type ABCDEFGHIJKLMNOPQRST", "click Done");
		Assert.Contains("[button] >> CourierABCDEFGHI <<", s.Screen());
		// Erasing all sixteen leaves an empty name, and Done keeps the old one.
		s.Do("click Rename", Erase(16), "click Done");
		Assert.Contains("[button] >> CourierABCDEFGHI <<", s.Screen());
		s.Do("click Rename", "type X", "click Cancel");
		Assert.Contains("[button] >> CourierABCDEFGHI <<", s.Screen());
	}

	[Fact]
	public void NewPilotGetsTheStarterShipAndGoesStraightToTheGalaxy()
	{
		var s = new Session();
		// With only the starter ship there is no shipyard stop, so Commit leads on to the galaxy.
		s.Do("wait 3", "click Play", "type Ace", "click Commit", "wait 4");
		Assert.Equal(Scenes.StarterShip, PlayerPrefs.GetString("player.0.shipyard.0"));
		Assert.Equal(CharacterMenu.defaultJumpTarget, PlayerPrefs.GetString("player.0.location"));
		Assert.Equal(1, PlayerPrefs.GetInt("player.0.metric.Level"));
		Assert.Equal(Scenes.StarterShip, Zigfrak.playerUnit.originalName);
	}
}
