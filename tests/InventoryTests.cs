// The inventory screens: the inventory and its ports, trade docked at Beta Station, the
// mission offer and details, the template planner and the pipeline, the commands menu; undocking,
// recycling, a trader's knock and loot, the unregistered copy's limits.
using UnityEngine;
using Xunit;

public class InventoryTests
{
	static Inventory Player => Zigfrak.playerInventory;
	static int Credits => Zigfrak.playerKC.GetCurrency(CurrencyType.Trade);

	// A saved pilot whose last stop was Beta Station: Play arrives there, and the dock key docks.
	static Session Docked(int credits = 1000)
	{
		var s = new Session(start: false);
		PlayerPrefs.Reload();
		PlayerPrefs.SetString("player.0.name", "Ace");
		PlayerPrefs.SetString("player.0.shipyard.0", Scenes.StarterShip);
		PlayerPrefs.SetString("player.0.location", Scenes.StationName);
		PlayerPrefs.SetInt("player.0.galaxy", (int)GalaxyName.Nautilus);
		PlayerPrefs.SetInt("player.0.currency.Trade", credits);
		PlayerPrefs.Save();
		Program.Start();
		s.Do("wait 3", "click Play", "wait 4", "key K", "wait 8");
		Assert.Equal(DockingState.Docked, Zigfrak.playerDock.dockingState);
		return s;
	}

	// The inventory lists the cargo; a weapon goes into the chosen port and comes out, a
	// payload is used, an item jettisoned.
	[Fact]
	public void InventoryEquipsUsesAndJettisons()
	{
		var s = Docked();
		s.Do("click Vendor", "click Buy Repair Drone", "click Buy Laser Cannon", "key K", "wait 1");
		Assert.Equal(DockingState.None, Zigfrak.playerDock.dockingState);
		Assert.Contains("Docking clamps released.", s.Screen());
		s.Do("key I", "click Use Repair Drone");
		Assert.Contains("[button] Repair Drone\n[label] Standard Payload 2/3", s.Screen());
		s.Do("click Equip Laser Cannon", "click Equip in Weapon Port 2");
		var port = (WeaponPort)Player.weaponPorts[1];
		Assert.Equal("Laser Cannon", port.item.name);
		Assert.Contains("[label] Weapon Port 2: Laser Cannon (Superior Weapon)", s.Screen());
		s.Do("click Unequip Laser Cannon", "click Jettison Repair Drone");
		Assert.False(port.item);
		Assert.True(Player.GetItem("Laser Cannon"));
		Assert.False(Player.GetItem("Repair Drone"));
		Assert.Contains("Jettisoned item:", s.Screen());
		Player.Unequip(Item.Spawn("Ion Thruster")); // an engine in no port has no port to clear
	}

	// Docked at the vendor: buy, sell, buy back, repair; the bank takes and gives back.
	[Fact]
	public void VendorTradesRepairsAndBanks()
	{
		var s = Docked();
		s.Do("click Vendor", "click Buy Laser Cannon");
		var cannon = Player.GetItem("Laser Cannon");
		Assert.Equal(1000 - cannon.BuyCost(), Credits);
		s.Do("click Sell Laser Cannon");
		Assert.Equal(1000 - cannon.BuyCost() + cannon.SellPrice(), Credits);
		Assert.Same(cannon, PatternBuffer.current.inventory.GetItem("Laser Cannon"));
		s.Do("click Buy Back Laser Cannon");
		Assert.Equal(1000 - cannon.BuyCost(), Credits);
		Assert.Same(cannon, Player.GetItem("Laser Cannon"));
		cannon.durability = cannon.maxDurability / 2;
		s.Do("click Repair");
		Assert.Equal(cannon.maxDurability, cannon.durability);
		Assert.True(Credits < 1000 - cannon.BuyCost());
		s.Do("click Bank", "click Deposit Laser Cannon");
		Assert.Same(cannon, Zigfrak.game.playerBank.GetItem("Laser Cannon"));
		s.Do("click Withdraw Laser Cannon");
		Assert.Same(cannon, Player.GetItem("Laser Cannon"));
	}

	// The station's offer is accepted, then aborted from the log's details, and accepted
	// again; it is handed in once its scrap is aboard, for its reward.
	[Fact]
	public void MissionIsOfferedAcceptedAbortedAndHandedIn()
	{
		var s = Docked();
		s.Do("click Missions", "click Salvage Run");
		Assert.Contains("[window] Mission Offer\n[label] Salvage Run", s.Screen());
		Assert.Contains("[label] Reward: 500 Trade Credits", s.Screen());
		s.Do("click Accept", "click Salvage Run (Accepted)", "click Abort");
		Assert.Empty(Player.missions);
		s.Do("click Salvage Run", "click Accept", "click Salvage Run (Accepted)", "click Hand In");
		Assert.Contains("Mission \"Salvage Run\" is not yet complete.", s.Screen());
		s.Do("click Vendor", "click Buy Scrap Metal", "click Buy Scrap Metal");
		int credits = Credits;
		s.Do("click Hand In", "wait 0.5");
		Assert.Equal(credits + 500, Credits);
		Assert.Empty(Player.missions);
		Assert.False(Player.GetItem("Scrap Metal"));
	}

	// A bought template is learned; the planner shows the missing scrap, then builds the
	// cannon through the pipeline; the cannon is discombobulated back into scrap.
	[Fact]
	public void TemplateIsPlannedBuiltAndDiscombobulated()
	{
		var s = Docked();
		s.Do("click Vendor", "click Buy Laser Cannon Template", "wait 3", "key U", "click Plan Laser Cannon Template");
		Assert.True(Zigfrak.game.playerTemplates.GetItem("Laser Cannon Template"));
		Assert.Contains("[label] Missing: 2 stacks of Scrap Metal", s.Screen());
		s.Do("click Buy Scrap Metal", "click Buy Scrap Metal");
		Assert.Contains("[label] Uses: 20 Scrap Metal", s.Screen());
		s.Do("click Build", "wait 0.5");
		Assert.Contains("[button] Cancel Laser Cannon Template", s.Screen());
		s.Do("wait 3");
		Assert.True(Player.GetItem("Laser Cannon"));
		Assert.False(Player.GetItem("Scrap Metal"));
		s.Do("key I", "click Discombobulate Laser Cannon", "wait 6");
		Assert.False(Player.GetItem("Laser Cannon"));
		Assert.Equal(10, Player.GetChargesCount("Scrap Metal"));
	}

	// The pause menu's Commands Menu lists each command with its key.
	[Fact]
	public void CommandsMenuListsCommandsWithKeys()
	{
		var s = Docked();
		s.Do("click Decline", "key Escape", "click Commands Menu", "wait 0.2");
		Assert.Contains("[window] Commands", s.Screen());
		Assert.Contains("[label] Show Inventory (I)", s.Screen());
		Assert.Contains("[label] Templates (U)", s.Screen());
		s.Do("click Hide Commands");
		Assert.DoesNotContain("[window] Commands", s.Screen());
	}

	// Prices and credits: a purchase beyond the credits is refused; bought charges merge into one
	// stack; an item at its limit is refused.
	[Fact]
	public void CreditsStacksAndItemLimits()
	{
		var s = Docked(credits: 600);
		s.Do("click Vendor", "click Buy Laser Cannon");
		Assert.Contains("You can't afford", s.Screen());
		Assert.Equal(600, Credits);
		Assert.False(Player.GetItem("Laser Cannon"));
		s.Do("click Buy Scrap Metal", "click Buy Scrap Metal");
		Assert.Equal((1, 20), (Player.GetItemCount("Scrap Metal"), Player.GetChargesCount("Scrap Metal")));
		s.Do("click Buy Deflector Shield", "click Buy Deflector Shield", "click Buy Deflector Shield", "click Buy Deflector Shield");
		Assert.Equal(4, Player.GetItemCountEverywhere("Deflector Shield"));
		int credits = Credits;
		s.Do("click Buy Deflector Shield");
		Assert.Contains("You can't have more than 4", s.Screen());
		Assert.Equal((4, credits), (Player.GetItemCountEverywhere("Deflector Shield"), Credits));
	}

	// An item used up goes back to the recycler, and the next one bought is that same object.
	[Fact]
	public void UsedUpItemIsRecycledAndReused()
	{
		var s = Docked();
		s.Do("click Vendor", "click Buy Repair Drone");
		var drone = Player.GetItem("Repair Drone");
		s.Do("key K", "wait 1");
		for (int i = 0; i < 3; i++) s.Do("key I", "click Use Repair Drone", "key I", "wait 2");
		Assert.False(Player.GetItem("Repair Drone"));
		Assert.Same(ItemRecycler.current.transform, drone.transform.parent);
		s.Do("key K", "wait 8", "click Vendor", "click Buy Repair Drone");
		Assert.Same(drone, Player.GetItem("Repair Drone"));
		Assert.Equal(3, drone.stackIndex);
	}

	// The unregistered copy: the station lists no registration-only mission and one taken
	// aboard is refused with a reminder; the level stops at the free cap with a reminder, and XP
	// past it turns into credits.
	[Fact]
	public void UnregisteredCopyKeepsItsLimits()
	{
		var s = Docked();
		s.Do("click Missions");
		Assert.Contains("[button] Salvage Run", s.Screen());
		Assert.DoesNotContain("Deep Salvage", s.Screen());
		Player.AddItem(Item.Spawn("Deep Salvage"));
		Assert.Empty(Player.missions);
		Zigfrak.playerKC.AddMetric(Metric.Experience, 100000);
		var screen = s.Do("wait 0.2", "screen");
		Assert.Contains("To enjoy additional missions, please register", screen);
		Assert.Contains("Raise the level cap to 40", screen);
		Assert.Contains("Trade Credits (XP Conversion)", screen);
		Assert.Equal(10, Zigfrak.playerKC.GetMetric(Metric.Level));
		Assert.True(Credits > 1000);
	}

	// Once the salvage run is done a friendly trader calls at the station: it knocks, is let
	// aboard, loots a piece of cargo and casts off.
	[Fact]
	public void TraderKnocksBoardsAndLoots()
	{
		var s = Docked();
		s.Do("click Vendor", "click Buy Scrap Metal");
		Zigfrak.playerKC.missionHistory["Salvage Run"] = true;
		s.Do("key K", "wait 8");
		Assert.Contains("[label] Freerunner Trader requests permission to dock.", s.Screen());
		s.Do("click Approve", "wait 14");
		var trader = Zigfrak.playerDock.targetDock;
		Assert.Equal(Scenes.Trader, trader.name);
		Assert.Contains("Freerunner Trader stole", s.Screen());
		Assert.False(Player.GetItem("Scrap Metal"));
		Assert.True(trader.inventory.GetItem("Scrap Metal"));
		s.Do("wait 10");
		Assert.Equal(DockingState.None, Zigfrak.playerDock.dockingState);
	}
}
