// The title screen: the menu, a new pilot, the reset, the licence and version dialogs, the options,
// the key bindings and the About window.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// Drives the title screen through a scripted session and checks its text, the game's statics and
/// the saved PlayerPrefs. Title clears the static Options state and all PlayerPrefs, optionally
/// writes a pilot holding 100 Trade, and only then starts the program and waits for the menu.
/// Statics such as Options.difficulty, Options.showXPWithStats, InputManager's key tables and
/// Zigfrak.windowedRes outlive a single game, so the tests reset them up front, put some back at
/// the end, or overwrite them before a restart.
/// </summary>
public class TitleTests
{
	// A started game at the menu. The options' open state and sections are static: start them closed.
	static Session Title(string pilot = null)
	{
		Options.drawGUI = false;
		// Reflection reaches the private static section map; replacing it with an empty dictionary
		// makes every options section start folded, and renaming that field breaks this line.
		typeof(Options).GetField("expandoSections", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new Dictionary<string, bool>());
		var s = new Session(start: false);
		PlayerPrefs.DeleteAll(); // the last game's values, still in memory
		// A saved pilot is what makes Reset Game appear on the menu.
		if (pilot != null) PlayerPrefs.SetString("player.0.name", pilot);
		if (pilot != null) PlayerPrefs.SetInt("player.0.currency.Trade", 100);
		PlayerPrefs.Save();
		Program.Start();
		s.Do("wait 2");
		return s;
	}

	[Fact]
	public void J1_MenuMovesChoosesAndExitQuits()
	{
		var s = Title();
		Assert.Contains("[button] >> Play <<", s.Screen());
		Assert.DoesNotContain("Reset Game", s.Screen());
		// DownArrow moves the highlight from Play to Game Options.
		s.Do("key DownArrow");
		Assert.Contains("[button] >> Game Options <<", s.Screen());
		s.Do("key Tab");
		Assert.Contains("[button] >> Visit", s.Screen());
		// Two UpArrows bring the highlight back to Play, and Return opens it like a click.
		s.Do("key UpArrow", "key UpArrow", "key Return");
		Assert.Contains("[window] Choose a call sign", s.Screen());
		s.Do("click Abort", "click Exit");
		// Exit asks the host to quit rather than ending the test.
		Assert.True(Host.QuitRequested);
		Assert.Contains("Reset Game", Title("Ace").Screen());
	}

	[Fact]
	public void J2_CallSignCommitWritesPilotAndLoadsShipyard()
	{
		var s = Title();
		// The space is dropped from the call sign, giving "AcePilot".
		s.Do("click Play", "type Ace Pilot", "click Commit", "wait 1");
		Assert.Equal("AcePilot", PlayerPrefs.GetString("player.0.name"));
		Assert.True(PlayerPrefs.HasKey("player.0.shipyard.0"));
	}

	[Fact]
	public void J3_ResetNeedsDestructAndKeepsVersion()
	{
		var s = Title("Ace");
		// With the wrong word the Commit control stays a label and can't be clicked; "destruct"
		// below turns it into a button.
		s.Do("click Reset Game", "type destroy");
		Assert.Contains("[label] Commit", s.Screen());
		s.Do("click Abort", "click Reset Game", "type destruct");
		Assert.Contains("[button] Commit", s.Screen());
		s.Do("click Commit", "wait 2");
		Assert.DoesNotContain("Reset Game", s.Screen());
		// The reset removes the pilot's keys but writes the version key back.
		Assert.False(PlayerPrefs.HasKey("player.0.name") || PlayerPrefs.HasKey("player.0.currency.Trade"));
		Assert.Equal("1.01", PlayerPrefs.GetString(MasterMenu.versionKey));
	}

	[Fact]
	public void J4_LicenceServerRefusesAndCopyStaysUnregistered()
	{
		var s = Title();
		s.Do("click Register", "type abcd-efgh-ijkl");
		// The dashed code is split into three upper-cased four-letter fields.
		Assert.Contains("Code1 = ABCD\n[label] -\n[field] Code2 = EFGH\n[label] -\n[field] Code3 = IJKL", s.Screen());
		s.Do("click Register", "wait 0.5");
		Assert.Contains("Unable to lookup license server", s.Screen());
		s.Do("click Cancel");
		Assert.Contains("[label] Unlicensed Demo", s.Screen());
		Assert.Contains("Why Register", s.Screen());
		// After the refused lookup, no hash is held or saved.
		Assert.Equal("", MasterMenu.hash);
		Assert.False(PlayerPrefs.HasKey(MasterMenu.hKey));
	}

	[Fact]
	public void J5_VersionCheckFailsAndOffersNothing()
	{
		var s = Title();
		s.Do("click Check Version", "wait 0.5");
		Assert.Contains("[window] Failed to contact server", s.Screen());
		Assert.DoesNotContain("Download!", s.Screen());
		s.Do("click Sadface");
		Assert.Contains("[button] Check Version", s.Screen());
	}

	[Fact]
	public void J6_OptionsApplySavesDefaultsAndCancelRestore()
	{
		var s = Title();
		s.Do("click Game Options");
		foreach (var section in new[] { "Gameplay", "Input", "Audio", "Graphics", "Advanced" }) Assert.Contains(section + " Options", s.Screen());
		Assert.Contains("Full-screen Mode Resolution", s.Screen());
		// Show XP bar starts on, so this click turns it off and Apply saves 0.
		s.Do("click Show XP bar");
		// Slider 0 is difficulty: 2 reads as Hard.
		GUIHost.SetSlider(0, 2);
		s.Do("wait 0.1");
		Assert.Contains("[label] Hard", s.Screen());
		s.Do("click Apply");
		Assert.Equal(0, PlayerPrefs.GetInt(Options.showXPWithStatsKey));
		Assert.Equal(2, PlayerPrefs.GetInt(Options.difficultyKey));
		s.Do("click Game Options", "click Audio Options");
		// The volume slider runs to 100, so 40 sets the listener volume to 0.4.
		GUIHost.SetSlider(2, 40);
		s.Do("click Apply");
		Assert.Equal(0.4f, AudioListener.volume, 3);
		s.Do("click Game Options", "click Advanced Options", "click Defaults");
		// Defaults only changes the open dialog; Cancel puts difficulty back to the applied 2.
		Assert.Contains("[label] 60 FPS (16.66 ms)", s.Screen());
		Assert.Equal(Options.defaultDifficulty, Options.difficulty);
		s.Do("click Cancel");
		Assert.Equal(2, Options.difficulty);
		Assert.Contains("[button] Exit", s.Screen());
		Options.showXPWithStats = true; // a static the next games start with
	}

	[Fact]
	public void J7_KeyBindingsCaptureWarnClearApplyDefaults()
	{
		var s = Title();
		// Binding S to forward warns because S already holds Reverse Thrust, and applying clears
		// that binding to None.
		s.Do("click Game Options", "click Key Bindings", "click Movement Key Bindings", "click W", "key S");
		Assert.Contains("[label] Warning: This will unbind Reverse Thrust (Primary)!", s.Screen());
		s.Do("click Apply", "click Command Key Bindings", "click I", "key G", "click Apply");
		// Clear stores 0, KeyCode.None, for the first toolbar key, and its label becomes empty;
		// the -1 default below tells a stored 0 apart from a missing key.
		s.Do("click Upper Toolbar Key Bindings", "click F1", "click Clear", "click Apply", "click Done");
		Assert.Equal(KeyCode.S, InputManager.keys[Axis.ForwardVector]);
		Assert.Equal(KeyCode.None, InputManager.negKeys[Axis.ForwardVector]);
		Assert.Equal(KeyCode.G, InputManager.commandKeys["Show Inventory"]);
		Assert.Equal((int)KeyCode.G, PlayerPrefs.GetInt("keybind.commandKeys.Show Inventory"));
		Assert.Equal(0, PlayerPrefs.GetInt("keybind.toolbar.0", -1));
		Assert.Equal("", InputManager.toolbarKeysAsStrings[0]);
		s.Do("click Game Options", "click Key Bindings", "click Defaults");
		Assert.Equal(KeyCode.W, InputManager.keys[Axis.ForwardVector]);
		Assert.Equal((int)KeyCode.I, PlayerPrefs.GetInt("keybind.commandKeys.Show Inventory"));
	}

	[Fact]
	public void J8_AboutPagesAndCloses()
	{
		var s = Title();
		// Slash opens the About window at page 1.
		s.Do("click Play", "type Ace", "click Commit", "wait 2", "click Enter Galaxy", "wait 3", "key Slash");
		Assert.Contains("[label] Page 1 of 3", s.Screen());
		// Prev wraps from 1 to 3; the two Nexts then go 3 to 1 to 2.
		s.Do("click Prev");
		Assert.Contains("[label] Page 3 of 3", s.Screen());
		s.Do("click Next", "click Next");
		Assert.Contains("[label] Page 2 of 3", s.Screen());
		s.Do("click OK");
		Assert.DoesNotContain("Page 2 of 3", s.Screen());
	}

	// Saved options, resolutions and key bindings come back after a restart.
	[Fact]
	public void SavedOptionsAndKeysRoundTrip()
	{
		var s = Title();
		s.Do("click Game Options", "click Windowed Mode Resolution", "click 1280 x 720", "click Gameplay Options");
		GUIHost.SetSlider(0, 0);
		s.Do("click Apply", "click Game Options", "click Key Bindings", "click Movement Key Bindings", "click Q", "key Y", "click Apply", "click Done", "click Exit");
		// The statics are overwritten before the restart, so the values asserted below can only
		// come from the saved PlayerPrefs.
		Options.difficulty = 1;
		Zigfrak.windowedRes = new Resolution();
		Program.Start();
		s.Do("wait 1");
		Assert.Equal(0, Options.difficulty);
		Assert.Equal(1280, Zigfrak.windowedRes.width);
		Assert.Equal(720, Zigfrak.windowedRes.height);
		Assert.Equal(KeyCode.Y, InputManager.keys[Axis.HorizontalAxis]);
	}
}
