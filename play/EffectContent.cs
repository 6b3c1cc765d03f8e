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
		ShipPrefabs();
		// The inventory command shows the player's inventory (its type is None unless set).
		foreach (ShowInventory show in Resources.LoadAll("items", typeof(ShowInventory)).Cast<ShowInventory>().Where(s => s.showInventoryType == ShowInventoryType.None))
			show.showInventoryType = ShowInventoryType.Player;
		Host.BeginPrefab();
		MiniGameItems();
		Host.EndPrefab();
	}

	// In the hub scene: the arcade's gifts.
	public static void AddEffectContent()
	{
		var arcade = new GameObject("Arcade");
		foreach (string game in MiniGames)
		{
			var gift = arcade.AddComponent<EventItemSpawner>();
			gift.eventName = ZigEvent.EnteredArea;
			gift.requireTargetName = ArcadeArea;
			gift.spawnItem = ItemPrefab(game + " Cartridge");
		}
	}

	static void MiniGameItems()
	{
		var prize = NewItem(Prize, ItemType.Component);
		prize.stackSize = 100;
		Color[] two = { Color.white, Color.red };

		var blackjack = MiniGame<Blackjack>("Blackjack", prize);
		blackjack.dealerName = "Dealer";
		blackjack.maxRounds = 3;
		blackjack.images = Enumerable.Range(0, 52).Select(i => Blank("Card " + i)).ToArray();
		blackjack.background = Blank("Card Back");
		blackjack.playerColors = blackjack.dealerColors = two;
		blackjack.spawnItem = prize;

		var roshambo = MiniGame<Roshambo>("Roshambo", prize);
		roshambo.computerName = "Dealer";
		roshambo.maxRounds = 3;
		roshambo.textures = roshambo.nouns.Select(n => Blank(n)).ToArray();
		roshambo.spawnItem = prize;

		var memory = MiniGame<MusicalMemory>("Musical Memory", prize);
		memory.computerName = "Dealer";
		memory.maxRounds = 2;
		memory.gridTexture = Blank("Grid");
		memory.markerTexture = Blank("Marker");
		memory.sounds = Enumerable.Range(0, 9).Select(i => Silent("Tone " + i)).ToArray();
		memory.colors = Enumerable.Repeat(Color.white, 9).ToArray();
		memory.spawnItem = prize;

		var finder = MiniGame<StarFinder>("StarFinder", prize);
		finder.computerName = "Dealer";
		finder.spawnItem = prize;
	}

	// The mission item carrying the game, and its cartridge.
	static T MiniGame<T>(string name, Item prize) where T : Component
	{
		var item = NewItem(name, ItemType.Mission, typeof(Mission), typeof(T));
		item.techType = TechType.None;
		item.itemLimit = 1;
		var mission = item.GetComponent<Mission>();
		mission.isMinigame = true;
		mission.remoteHandin = true;
		mission.requireItems = new[] { prize };
		mission.requireItemCounts = new[] { 1 };
		mission.requiresTechType = TechType.None;
		var game = item.GetComponent<T>();
		Placeholders(game);
		var cartridge = NewItem(name + " Cartridge", ItemType.Toy);
		cartridge.techType = TechType.None;
		cartridge.itemLimit = 1;
		cartridge.subItem = item;
		return game;
	}
}
