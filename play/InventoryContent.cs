// What the inventory screens need beyond the starting ship's gear: a weapon to buy, a material, a
// template that builds the weapon from it, a mission that asks for the material (and one only a
// registered copy may take), the station that sells them, banks, offers the mission and takes it
// back, and the trader that calls once the mission is done. Names are the content's own.
using System.Linq;
using UnityEngine;

public static partial class Scenes
{
	public const string StationName = "Beta Station", Trader = "Freerunner Trader";

	// Registers the items ("items/<name>") and the station's profile ("UnitProfile/Beta Station");
	// call after the ship's gear (ShipPrefabs) is registered. Returns the station's profile, for a
	// station nameplate's spawnStation.
	public static UnitProfile InventoryContent()
	{
		if (Resources.Load("UnitProfile/" + StationName, typeof(UnitProfile)) is UnitProfile built) return built;
		ShipPrefabs();
		Item Gear(string name) => (Item)Resources.Load("items/" + name, typeof(Item));
		Host.BeginPrefab();

		var cannon = ContentItem("Laser Cannon", ItemType.Weapon);
		cannon.quality = ItemQuality.Superior;
		cannon.ammoType = AmmoType.Pulse;
		cannon.baseCost = 200;
		cannon.canDiscomb = true;
		var turret = Make("Laser Cannon Turret", typeof(MeshRenderer), typeof(Gunner));
		turret.GetComponent<Gunner>().defaultAmmoItem = Gear("Pulse Charge");
		cannon.prefab = turret.transform;

		var scrap = ContentItem("Scrap Metal", ItemType.Component);
		scrap.quality = ItemQuality.Trash;
		scrap.stackSize = 100; scrap.stackIndex = 10;
		scrap.baseCost = 100;

		var drone = ContentItem("Repair Drone", ItemType.Payload);
		drone.stackSize = 3; drone.stackIndex = 3;
		drone.subItem = Gear("Effect");

		var template = ContentItem("Laser Cannon Template", ItemType.Template, typeof(Template));
		template.subItem = cannon;
		template.cooldown = 2f;
		var recipe = template.GetComponent<Template>();
		recipe.requireItems = new[] { scrap };
		recipe.requireItemCounts = new[] { 20 };

		var salvage = ContentItem("Salvage Run", ItemType.Mission, typeof(Mission));
		salvage.techType = TechType.None;
		salvage.itemLimit = 1;
		salvage.description = "Bring 20 Scrap Metal to Beta Station.";
		var mission = salvage.GetComponent<Mission>();
		mission.flavorText = "The yard needs plating. Haul in scrap and we'll pay.";
		mission.requireItems = new[] { scrap };
		mission.requireItemCounts = new[] { 20 };
		mission.rewardCurrencyType = CurrencyType.Trade;
		mission.rewardCurrencyAmount = 500;
		mission.requiresTechType = TechType.None;

		// A mission only a registered copy may take.
		var deep = ContentItem("Deep Salvage", ItemType.Mission, typeof(Mission));
		deep.techType = TechType.None;
		deep.GetComponent<Mission>().requiresTechType = TechType.None;
		deep.GetComponent<Mission>().requiresRegistration = true;

		// What the station sells is priced in Trade Credits.
		foreach (var item in new[] { cannon, Gear("Pulse Charge"), Gear("Ion Cell"), Gear("Deflector Shield"), scrap, drone, template })
			item.currencyType = CurrencyType.Trade;

		var station = Make(StationName, typeof(MeshFilter), typeof(MeshRenderer), typeof(BoxCollider), typeof(TextureSet), typeof(MissionEndpoint), typeof(UnitProfile)).GetComponent<UnitProfile>();
		station.GetComponent<MeshFilter>().sharedMesh = new Mesh { name = StationName };
		station.renderer.sharedMaterials = new[] { new Material { name = "Hull" } };
		station.GetComponent<BoxCollider>().size = new Vector3(400, 200, 400);
		station.GetComponent<TextureSet>().textures = new[] { Blank(StationName) };
		station.GetComponent<MissionEndpoint>().missions = new[] { mission };
		station.textureSet = station.GetComponent<TextureSet>();
		station.localScale = station.modelScale = Vector3.one;
		station.type = UnitType.Station;
		station.techType = TechType.Human;
		station.defaultFaction = station.overrideFaction = Faction.Freerunner;
		station.isVendor = station.isBank = station.hasMissions = true;
		station.thumbnail = Blank(StationName);
		station.inventoryItemSets = new[] { Set("Beta Station Stock", cannon, Gear("Pulse Charge"), Gear("Ion Cell"), Gear("Deflector Shield"), scrap, drone, template, salvage, deep) };
		Host.RegisterResource("UnitProfile/" + StationName, station.gameObject);

		// The discombobulator, under the galaxy's root: its loot table turns a Superior item into
		// Scrap Metal.
		if (Resources.Load("_Galaxy Prefabs/" + GalaxyName.Nautilus, typeof(GameObject)) is GameObject galaxy)
		{
			var loot = Make("Salvage", typeof(ItemSet), typeof(LootTableSet));
			loot.GetComponent<ItemSet>().items = new[] { scrap };
			loot.GetComponent<LootTableSet>().itemSet = loot.GetComponent<ItemSet>();
			loot.GetComponent<LootTableSet>().rewardAll = true;
			var discomb = Make("Discombobulator", typeof(Discomb)).GetComponent<Discomb>();
			discomb.transform.parent = galaxy.transform;
			discomb.qualityLevels = new[] { ItemQuality.Superior };
			discomb.consumables = new[] { false };
			discomb.coreTypes = new[] { CoreType.None };
			discomb.lootSets = new[] { loot.GetComponent<LootTableSet>() };
		}

		// Once the salvage run is done, a friendly trader calls at the station: it knocks on the
		// player, and once let aboard loots a piece of cargo and casts off.
		if (Resources.Load("_Galaxy Prefabs/" + GalaxyName.Nautilus, typeof(GameObject)) is GameObject hub)
		{
			var knock = ContentItem("Friendly Knock", ItemType.Toy, typeof(FriendlyKnock));
			knock.GetComponent<FriendlyKnock>().aggressive = true;
			var autoloot = ContentItem("Autoloot", ItemType.Toy, typeof(NPCAutoloot));
			// Its working items stay aboard: no loot, no "Loot All".
			knock.isLootable = autoloot.isLootable = false;
			var trader = (UnitProfile)Object.Instantiate(ShipPrefabs());
			trader.name = Trader;
			trader.inventoryItemSets = new[] { Set("Trader Cargo", Gear("Ion Cell"), Gear("Ion Cell"), Gear("Ion Cell"), knock, autoloot) };
			Host.RegisterResource("UnitProfile/" + Trader, trader.gameObject);
			var visits = Make("Trader Visits", typeof(UnitSpawner)).GetComponent<UnitSpawner>();
			visits.transform.parent = hub.transform;
			// It comes in a little over a kilometre from where ships stand off the station, so its
			// engines bring it alongside well within a dock's 30 seconds.
			visits.transform.position = new Vector3(-31000, 0, 24000);
			visits.spawnPoint = visits.transform;
			visits.unitNames = new[] { Trader };
			visits.faction = Faction.Freerunner;
			visits.requireAreas = new[] { StationName };
			visits.spawnAfterMission = mission;
			visits.maxActive = 1;
			visits.waveInterval = 2;
			visits.spawnTime = 1;
			visits.spawnJumpEffect = false;
		}

		Host.EndPrefab();
		return station;
	}

	// Adds to what the station sells, priced in Trade Credits.
	static void Sell(params Item[] items)
	{
		var stock = InventoryContent().inventoryItemSets[0];
		stock.items = stock.items.Concat(items).ToArray();
		foreach (var item in items) item.currencyType = CurrencyType.Trade;
	}

	static Item ContentItem(string name, ItemType type, params System.Type[] behaviours)
	{
		var item = Make(name, new[] { typeof(Item) }.Concat(behaviours).ToArray()).GetComponent<Item>();
		item.type = type;
		item.quality = ItemQuality.Standard;
		item.techType = TechType.Human;
		item.image = Blank(name);
		item.pickupContainer = crate;
		Host.RegisterResource("items/" + name, item.gameObject);
		return item;
	}
}
