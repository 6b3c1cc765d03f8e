/*
 * Defines an inventory item component and the game-wide rules for creating, pricing, rating, using
 * and recycling items. Spawn loads every item prefab from Resources on first use, builds the loot
 * and mission lookup tables, and returns either a pooled instance from ItemRecycler or a fresh
 * copy. Awake snapshots each instance's starting values so that Recycle can restore them before
 * the instance goes back to the pool; mutators change quality, name, level and durability in
 * between. ConsumeFromInventory checks cooldown, area, level and docking state, starts the
 * cooldown, then acts by item type. Items with the same owner that share a cooldown category
 * exchange cooldowns through Zigfrak events, and quality indexes the per-quality tables behind the
 * stat, cost and color methods.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System;
using Boo.Lang.Runtime;
using UnityScript.Lang;

[System.Serializable]public class Item  :  MonoBehaviour {
	public ItemQuality quality;
	/// <summary>
	/// Each field named original*, together with originalName and originalStackIndex, is captured
	/// in Awake and copied back in Recycle, so a pooled instance starts over with its prefab values
	/// even after a mutator changed them.
	/// </summary>
	ItemQuality originalQuality;
	public ItemType type;
	public TechType techType;
	public AmmoType ammoType;
	public FuelType fuelType;
	public CurrencyType currencyType;
	public ResourceType resourceType;
	public CommandType commandType;
	public Transform prefab;
	Transform originalPrefab;
	TakeDamage prefabTD;
	public Texture image;
	Texture originalImage;
	/// <summary>
	/// A nonzero stackSize marks a stackable item; stackIndex is the count currently held, and
	/// costs, fuel range and one-shot use all read the fraction or count from it.
	/// </summary>
	public int stackSize;
	public int stackIndex;
	public string description = string.Empty;
	string originalDescription;
	public Item subItem;
	public float cooldown = 1.5f;
	/// <summary>
	/// Maps prefab names to loaded prefabs; Spawn fills it on its first call and copies from it
	/// afterwards.
	/// </summary>
	public static Dictionary<string, Item> items;
	public float timeToLive = 1.5f;
	public float startTime;
	/// <summary>
	/// Zero means the item has never been used since creation or recycling, which CooldownRemaining
	/// treats as no cooldown.
	/// </summary>
	float lastUsedTime;
	public Transform owner;
	public Inventory ownerInventory;
	public Transform target;
	public int baseCost = 100;
	public int requireLevel = 1;
	int originalRequireLevel;
	public ResearchType requireResearchType;
	public int requireResearchPoints;
	public ResourceType[] requireResourceTypes;
	public int[] requireResourcePoints;
	public string[] requireAreas;
	public int itemLimit = 4;
	public Transform pickupContainer;
	public bool isDebuff;
	public KeyCode key;
	public KeyCode altKey;
	public bool holdKey;
	public float mutationChance = 0.5f;
	public WeaponPortClass requirePortClass;
	public bool isDestroyable = true;
	public bool isLootable = true;
	public string[] requireLootTargets;
	public string changeOwnerName = string.Empty;
	public Faction changeOwnerFaction = Faction.None;
	public UnitMutator changeOwnerMutator;
	public TextAsset textAsset;
	public DefaultUseAction defaultUseAction;
	public DefaultUseAction fallbackUseAction;
	public ItemMutatorSet mutatorSet;
	public ItemMutator mutator;
	ItemMutator originalMutator;
	public float qualityMutationChance = 0.25f;
	public ItemMutatorSet qualityMutatorSet;
	public ItemMutator qualityMutator;
	ItemMutator originalQualityMutator;
	bool wasMutated;
	public SharedCooldown[] sharedCooldowns;
	/// <summary>
	/// Absolute Time.time value until which a cooldown shared with another item blocks use; OnEvent
	/// only ever raises it.
	/// </summary>
	float sharedCooldownTimer;
	public string originalName;
	public int originalStackIndex;
	public bool isLarge;
	public bool isTransferrable = true;
	public Mission involvesMission;
	public float maxDurability = 10000f;
	float originalMaxDurability;
	public float durability = 10000f;
	public Color borderColor = Color.white;
	Color originalBorderColor;
	public bool isStarterItem;
	public Transform inUseByPort;
	public int miniCooldownLimit;
	public float ammoRegenRate;
	public float ammoRegenAmount;
	Mission mission;
	public bool addToToolbar;
	public Item replaceToolbarItem;
	public string id;
	/// <summary>
	/// Creation timestamp, initialised from Zigfrak.startTime in Awake and replaceable through
	/// SetCTime.
	/// </summary>
	double ctime;
	public bool persistent = true;
	public bool hidden;
	public bool useMinmax;
	public int minDrops;
	public int maxDrops;
	public UnitProfile[] droppedBy;
	public string[] droppedByNames;
	public bool limitedVendorSupply;
	bool originallyLimitedVendorSupply;
	/// <summary>
	/// Keyed by dropper profile name or by a name from droppedByNames; when several useMinmax items
	/// list the same dropper, the last one loaded keeps the key.
	/// </summary>
	public static Dictionary<string, Item> minmaxDrops = new Dictionary<string, Item>();
	public static Dictionary<UnitProfile, List<Mission>> availableMissions = new Dictionary<UnitProfile, List<Mission>>();
	public bool unopened = true;
	public bool locked;
	public bool canUseWhileDisabled;
	public bool requiresRegistration;
	public bool canDiscomb;
	public bool isGrabBagLoot;
	/// <summary>
	/// Fraction requireLevel / registeredLevelCap, cached so CostMultiplier does not recompute it
	/// on instantiated items; for example requireLevel 25 with a cap of 50 gives 0.5.
	/// </summary>
	float levelCostMultiplier = 1f;
	/// <summary>
	/// Caches each item's sort key by name, so all items that share a name also share one key.
	/// </summary>
	public static Dictionary<string, string> compareStrings = new Dictionary<string, string>();
	/// <summary>
	/// Numeric fields are zero-padded to three digits so that comparing the strings as text orders
	/// them like numbers, for example "002" before "010"; the item name comes last and breaks ties.
	/// </summary>
	public static string compareString = "{0:000} {1:000} {2:000} {3:000} {4:000} {5:000} {6:000} {7:000} {8:000} {9,0}";
	public static string payloadCompareString = "{0:000} {1:000} {2:000} {3,-18} {4:000} {5,0}";
	/// <summary>
	/// Indexed by (int)quality in GUIColor, so it needs one entry per quality value, eight here.
	/// </summary>
	static  Color[]  guiColors  = new Color[] {
			Color.gray,
			(Color.gray + Color.white) * 0.5f,
			(Color.black + Color.green + Color.green) * 0.333f,
			(Color.white + Color.blue + Color.cyan) * 0.333f,
			(Color.white + Color.magenta + Color.blue) * 0.333f,
			(Color.white + Color.yellow + Color.red) * 0.333f,
			(Color.white + Color.white + Color.white + Color.cyan) * 0.25f,
			(Color.black + Color.black + Color.gray) * 0.333f
		};

	static  Color[]  opulentColors  = new Color[] {(Color.white + Color.white + Color.cyan) * 0.333f, (Color.white + Color.white + Color.magenta) * 0.333f, (Color.white + Color.white + Color.yellow) * 0.333f};
	static  Color[]  nightmareColors  = new Color[] {(Color.black + Color.black + Color.gray) * 0.333f, (Color.red + Color.black) * 0.5f, (Color.red + Color.yellow) * 0.5f};
	/// <summary>
	/// All of these tables hold eight entries and are indexed by (int)quality, so a quality outside
	/// 0 to 7 would throw.
	/// </summary>
	static  float[]  efficiencyCoefs  = new float[] {0.125f, 0.625f, 0.75f, 0.875f, 0.99f, 1.125f, 1.25f, 1.5f};
	static  float[]  weaponEfficiencyCoefs  = new float[] {0.75f, 0.875f, 1f, 1.2f, 1.4f, 1.6f, 1.8f, 2.0f};
	static  float[]  engineEfficiencyCoefs  = new float[] {0.625f, 0.75f, 0.875f, 1f, 1.25f, 1.5f, 2f, 2.5f};
	static  float[]  otherCoefs  = new float[] {250f, 1.25f, 1f, 0.9f, 0.8f, 0.7f, 0.6f, 0.5f};
	static  float[]  costCoefs  = new float[] {0.199999f, 0.399999f, 0.999999f, 3.499999f, 17.499998f, 122.5f, 1163.75f, 14546.875f};
	static  float[]  damageCoefs  = new float[] {0.25f, 0.5f, 0.75f, 1f, 1.5f, 2f, 2.5f, 3f};

	/// <summary>
	/// Builds a sort key once per name and returns the cached copy afterwards. The type index is
	/// the position of the type's name in alphabetical order, not its enum value. Templates also
	/// carry their product's type index, so templates group by what they make. Quality is written
	/// as 10 minus quality, so higher qualities sort first inside a group. Protective items put
	/// damage type and required level before quality, while other items put fuel type first.
	/// </summary>
	public virtual string ComparisonString() {
		if (compareStrings.ContainsKey(this.name)) {
			return compareStrings[this.name];
		}

		// Built once and shared by every item; enum names are sorted alphabetically and parsed
		// back into values so IndexOf yields alphabetical rank.
		if (sortedTypes == null) {
			var typeNames = Enum.GetNames(typeof(ItemType));
			System.Array.Sort(typeNames);
			sortedTypes = new List<ItemType>();
			foreach (var typeName in typeNames) {
				sortedTypes.Add((ItemType) Enum.Parse(typeof(ItemType), typeName, true));
			}
		}

		var subTypeIndex = 0;
		var isProtective = false;
		if (this.type == ItemType.Template) {
			subTypeIndex = sortedTypes.IndexOf(this.subItem.type);
			if (this.subItem.type == ItemType.Armor || this.subItem.type == ItemType.Overshield || this.subItem.type == ItemType.Shield) {
				isProtective = true;
			}
		}

		if (this.type == ItemType.Armor || this.type == ItemType.Overshield || this.type == ItemType.Shield) {
			isProtective = true;
		}

		var typeIndex = sortedTypes.IndexOf(this.type);
		// Payload keys replace the ammo and damage fields with the payload category, padded
		// left-aligned to 18 characters, so payloads group by cooldown category before quality.
		if (this.type == ItemType.Payload) {
			compareStrings[this.name] = string.Format(payloadCompareString, typeIndex, subTypeIndex, (int) this.techType, this.PayloadCategory(), 10 - (int) this.quality, this.name);
		} else if (isProtective) {
			compareStrings[this.name] = string.Format(compareString, typeIndex, subTypeIndex, (int) this.techType, (int) this.ammoType, (int) this.damageType, this.requireLevel, (int) this.currencyType, 10 - (int) this.quality, (int) this.commandType, this.name);
		} else {
			compareStrings[this.name] = string.Format(compareString, typeIndex, subTypeIndex, (int) this.techType, (int) this.ammoType, (int) this.fuelType, 10 - (int) this.quality, (int) this.currencyType, (int) this.damageType, (int) this.commandType, this.name);
		}

		return compareStrings[this.name];
	}

	/// <summary>
	/// Sort comparer for effect lists. Only objects whose runtime type is exactly Item count as
	/// items, so null and any other object sort before items, and two non-items compare equal. Two
	/// items compare by the ordinal-ish string order of their ComparisonString keys.
	/// </summary>
	public static int Compare(object first, object second) {
		var firstIsItem = first != null && first.GetType() == typeof(Item);
		var secondIsItem = second != null && second.GetType() == typeof(Item);
		if (!firstIsItem && !secondIsItem) {
			return 0;
		}

		if (!firstIsItem) {
			return -1;
		}

		if (!secondIsItem) {
			return 1;
		}

		var firstItem = (Item) first;
		var secondItem = (Item) second;
		var firstString = firstItem ? firstItem.ComparisonString() : string.Empty;
		var secondString = secondItem ? secondItem.ComparisonString() : string.Empty;
		return firstString.CompareTo(secondString);
	}

	/// <summary>
	/// Runs when an instance is created. It records the starting values that Recycle later
	/// restores, assigns an id, subscribes to the events the item needs and caches the damage type.
	/// </summary>
	public virtual void Awake() {
		this.isInstantiated = true;
		// At level 1 the multiplier is 1 rather than 1 / cap, so CostMultiplier on a freshly
		// created level-1 item skips the level scaling entirely, since that branch needs
		// requireLevel above 1.
		if (this.requireLevel > 1) {
			this.levelCostMultiplier = this.requireLevel / (KillCount.registeredLevelCap * 1.0F);
		} else {
			this.levelCostMultiplier = 1;
		}

		// Instantiate appends "(Clone)" to the object name; stripping it gives the prefab name
		// that Spawn and the items dictionary use.
		this.originalName = Regex.Replace(this.name, "\\(Clone\\)$", string.Empty);
		this.originalStackIndex = this.stackIndex;
		this.originalDescription = this.description;
		this.originalRequireLevel = this.requireLevel;
		this.originalBorderColor = this.borderColor;
		this.originalQuality = this.quality;
		this.originalQualityMutator = this.qualityMutator;
		this.originalMutator = this.mutator;
		this.originalPrefab = this.prefab;
		this.originalImage = this.image;
		this.originalMaxDurability = this.maxDurability;
		this.originallyLimitedVendorSupply = this.limitedVendorSupply;
		this.ctime = Zigfrak.startTime;
		// Items limited to one per inventory use their name as id, so every copy shares it; other
		// items get a time-and-instance-ID string, for example "<startTime>::12345", kept only if
		// no id was set already.
		if (this.itemLimit == 1) {
			this.id = this.originalName;
		} else if (this.id == string.Empty) {
			this.id = Zigfrak.startTime + "::" + System.Math.Abs(this.GetInstanceID());
		}

		if (this.involvesMission) {
			Zigfrak.Sub(ZigEvent.AbortedMission, this.gameObject);
		}

		// A mission item with no areas of its own inherits them from its mission.
		if (this.involvesMission && this.requireAreas.Length == 0 && this.involvesMission.requireAreas != null && this.involvesMission.requireAreas.Length != 0) {
			this.requireAreas = this.involvesMission.requireAreas;
		}

		// Spawner components on the same object that have no area restriction take this item's
		// areas; spawners that already name areas keep their own.
		if (this.requireAreas != null && this.requireAreas.Length != 0) {
			var unitSpawners = this.GetComponents<UnitSpawner>();
			for (var i = 0; i < unitSpawners.Length; i++) {
				if (unitSpawners[i].requireAreas == null || unitSpawners[i].requireAreas.Length == 0) {
					unitSpawners[i].requireAreas = this.requireAreas;
				}
			}

			var areaSpawners = this.GetComponents<AreaPrefabSpawner>();
			for (var i = 0; i < areaSpawners.Length; i++) {
				if (areaSpawners[i].requireAreas == null || areaSpawners[i].requireAreas.Length == 0) {
					areaSpawners[i].requireAreas = this.requireAreas;
				}
			}

			var pickupSpawners = this.GetComponents<AreaPickupSpawner>();
			for (var i = 0; i < pickupSpawners.Length; i++) {
				if (pickupSpawners[i].requireAreas == null || pickupSpawners[i].requireAreas.Length == 0) {
					pickupSpawners[i].requireAreas = this.requireAreas;
				}
			}
		}

		if (this.sharedCooldowns != null && this.sharedCooldowns.Length != 0) {
			Zigfrak.Sub(ZigEvent.SharedCooldown, this.gameObject);
		}

		this.mission = this.GetComponent<Mission>();
		if (this.prefab) {
			this.prefabTD = this.prefab.GetComponent<TakeDamage>();
		}

		// Caches the damage type now; GetDamageType reads this cached value for instantiated
		// items.
		this.SetDamageType();
	}

	/// <summary>
	/// Handles events thrown by other items. Only events from a different item with the same owner
	/// get through, so one ship's items never affect another's.
	/// </summary>
	public virtual void OnEvent(RegistrarEvent  @event) {
		if (!@event.obj1) {
			return;
		}

		var otherGameObject = @event.obj1;
		var otherItem = otherGameObject.GetComponent<Item>();
		if (!otherItem) {
			return;
		}

		if (otherItem == this) {
			return;
		}

		if (otherItem.owner != this.owner) {
			return;
		}

		switch (@event.eventName) {
			case ZigEvent.AbortedMission:
				// When a mission is aborted, the item whose involvesMission has the same name as
				// the mission item is unequipped if it is in a port, removed from its owner's
				// inventory and recycled.
				if (this.involvesMission && this.involvesMission.name == otherItem.name) {
					var ownerIvt = this.ownerInventory;
					if (ownerIvt) {
						if (this.inUseByPort) {
							ownerIvt.Unequip(this);
						}

						ownerIvt.RemoveItem(this);
					}

					this.Recycle();
				}

				break;
			// Only the first category present in both items' shared cooldown lists is used,
			// because the inner loop returns on its first match. The thrower only throws when its
			// own list is non-empty, see SetLastUsedTime.
			case ZigEvent.SharedCooldown:
				if (this.sharedCooldowns != null && this.sharedCooldowns.Length != 0) {
					foreach (var sharedCooldown in this.sharedCooldowns) {
						foreach (var otherSharedCooldown in otherItem.sharedCooldowns) {
							if (otherSharedCooldown != sharedCooldown) {
								continue;
							}

							// Takes the earlier of the two ready times. For example at time 10
							// with this cooldown 2 and the other 4, thisGo is 12, otherGo is 14
							// and co is 12 minus one frame; the timer moves only if this is later
							// than its current value.
							var otherGo = Time.time + otherItem.Cooldown();
							var thisGo = Time.time + this.Cooldown();
							var co = thisGo >= otherGo ? otherGo : thisGo;

							co -= Time.deltaTime;

							if (co > this.sharedCooldownTimer) {
								this.sharedCooldownTimer = co;
							}

							return;
						}
					}
				}

				break;
		}
	}

	public virtual void OnApplicationQuit() {
		this.isQuitting = true;
	}

	public virtual void OnDestroy() {
		this.isDestroying = true;
	}

	bool isInstantiated;
	public virtual bool IsInstantiated() {
		return this.isInstantiated;
	}

	bool isQuitting;
	bool isDestroying;
	/// <summary>
	/// Returns the item to the ItemRecycler pool after resetting it to its Awake state. Mission
	/// items, or any item when no recycler exists, are destroyed instead; isDestroying makes repeat
	/// calls do nothing once destruction starts.
	/// </summary>
	public virtual void Recycle() {
		if (this.isDestroying) {
			return;
		}

		if (this.type == ItemType.Mission || (ItemRecycler.current == null)) {
			this.isDestroying = true;
			Destroy(this.gameObject);
			return;
		}

		// Effects and powerups are dropped from the owner's effects list here because the owner
		// reference is cleared a few lines below.
		if (this.type == ItemType.Effect || this.type == ItemType.Powerup) {
			if (this.ownerInventory != null) {
				this.ownerInventory.effects.Remove(this);
			}
		}

		this.lastUsedTime = 0;
		this.stackIndex = this.originalStackIndex;
		this.borderColor = this.originalBorderColor;
		this.description = this.originalDescription;
		this.requireLevel = this.originalRequireLevel;
		this.levelCostMultiplier = this.requireLevel / (KillCount.registeredLevelCap * 1.0F);
		this.maxDurability = this.originalMaxDurability;
		// Durability restarts full at the restored maximum.
		this.durability = this.maxDurability;
		this.owner = null;
		this.ownerInventory = null;
		this.unopened = true;
		this.locked = false;
		this.inUseByPort = null;
		this.wasMutated = false;
		this.name = this.originalName;
		this.quality = this.originalQuality;
		this.mutator = this.originalMutator;
		this.qualityMutator = this.originalQualityMutator;
		this.limitedVendorSupply = this.originallyLimitedVendorSupply;
		this.prefab = this.originalPrefab;
		this.image = this.originalImage;
		// Unique items get their id back from the restored name, since a mutator may have renamed
		// them.
		if (this.itemLimit == 1) {
			this.id = this.name;
		}

		// Lets other components on the object reset themselves; objects with no ResetStates
		// handler are skipped without error.
		this.SendMessage("ResetStates", SendMessageOptions.DontRequireReceiver);
		ItemRecycler.current.AddItem(this);
	}

	/// <summary>
	/// Schedules the same recycling after the given delay, through Zigfrak's delayed destroy with
	/// the RecycleItem method.
	/// </summary>
	public virtual void Recycle(float time) {
		Zigfrak.DestroyWithMethod(this.gameObject, DestroyMethod.RecycleItem, time);
	}

	public virtual double CTime() {
		return this.ctime;
	}

	public virtual void SetCTime(double time) {
		this.ctime = time;
	}

	/// <summary>
	/// items contains Item prefabs that are loaded and initialized once.
	/// When instantiated, they are made copies of prefabs.
	/// Other objects can use their name to grab the prefab and build custom instances at will.
	/// </summary>
	public static Item Spawn(string itemName) {
		// A pooled instance from the recycler takes priority; the Resources load and Instantiate
		// below run only when the pool has nothing for this name.
		if (ItemRecycler.current) {
			var recycledItem = ItemRecycler.current.Activate(itemName);
			if (recycledItem != null) {
				return recycledItem;
			}
		}

		if (items == null) {
			items = new Dictionary<string, Item>();
		}

		Item item = null;
		// The full load runs whenever the dictionary is empty, which is normally only the first
		// call.
		if (items.Count == 0) {
			GameObject sgla = new GameObject();
			sgla.name = "Standard Grab Bag Loot";
			Item.standardGrabBagLoot = sgla.AddComponent<ItemSet>();
			var sla = new List<Item>();

			GameObject sula = new GameObject();
			sula.name = "Superior Grab Bag Loot";
			Item.superiorGrabBagLoot = sula.AddComponent<ItemSet>();
			var ula = new List<Item>();

			GameObject eula = new GameObject();
			eula.name = "Epic Grab Bag Loot";
			Item.epicGrabBagLoot = eula.AddComponent<ItemSet>();
			var xula = new List<Item>();

			var typeCounts = new Dictionary<ItemType, int>();
			var itemsObjs = Resources.LoadAll("items", typeof(Item));
			foreach (var obj in itemsObjs) {
				item = (Item)obj;
				Item.items[item.name] = item;
				if (typeCounts.ContainsKey(item.type)) {
					typeCounts[item.type] = typeCounts[item.type] + 1;
				} else {
					typeCounts[item.type] = 1;
				}

				if (item.useMinmax) {
					for (var i = 0; i < item.droppedBy.Length; i++) {
						Item.minmaxDrops[item.droppedBy[i].name] = item;
					}

					if (item.droppedByNames != null) {
						for (var i = 0; i < item.droppedByNames.Length; i++) {
							Item.minmaxDrops[item.droppedByNames[i]] = item;
						}
					}
				}

				// Grab bag loot is split by quality: Standard and Superior each get their own set
				// and every other quality goes to the epic set.
				if (item.isGrabBagLoot) {
					var quality = item.quality;
					if (quality == ItemQuality.Standard) {
						sla.Add(item);
					} else if (quality == ItemQuality.Superior) {
						ula.Add(item);
					} else {
						xula.Add(item);
					}
				}
			}

			Item.standardGrabBagLoot.items = sla.ToArray();
			Item.superiorGrabBagLoot.items = ula.ToArray();
			Item.epicGrabBagLoot.items = xula.ToArray();

			var itemsStr = String.Empty;
			var totalItems = 0;
			var typeCount = 0;
			foreach (var type in typeCounts.Keys) {
				typeCount = typeCounts[type];
				itemsStr += type + ": " + typeCount + ", ";
				totalItems += typeCount;
			}

			print("Total items: " + totalItems + "; " + itemsStr);
			// Collects, for each cached unit profile, the Mission components of mission items in
			// its inventory item sets, skipping names that begin with "ZZ".
			foreach (UnitProfile unitProfile in CombatUnit.cachedResources.Values) {
				var r = unitProfile;
				if (r.inventoryItemSets == null || r.inventoryItemSets.Length == 0) {
					continue;
				}

				for (var i = 0; i < r.inventoryItemSets.Length; i++) {
					if (!r.inventoryItemSets[i]) {
						continue;
					}

					foreach (var o in r.inventoryItemSets[i].items) {
						item = (Item)o;
						if (!item) {
							continue;
						}

						if (item.type != ItemType.Mission) {
							continue;
						}

						if (item.name.Substring(0, 2) == "ZZ") {
							continue;
						}

						if (!Item.availableMissions.ContainsKey(r)) {
							Item.availableMissions[r] = new List<Mission>();
						}

						var M = item.GetComponent<Mission>();
						Item.availableMissions[r].Add(M);
					}
				}
			}

			var allMutatorsLoaded = new List<ItemMutator>();
			// Loads every ItemMutator under the same Resources folder and caches them as an array
			// on ItemMutator.
			foreach (var o in Resources.LoadAll("items", typeof(ItemMutator))) {
				allMutatorsLoaded.Add((ItemMutator) o);
			}

			ItemMutator.cachedResources = allMutatorsLoaded.ToArray();
			allMutatorsLoaded.Clear();
			allMutatorsLoaded = null;
		}

		// An unknown name returns null; callers such as ApplyEffect check for that.
		if (!Item.items.ContainsKey(itemName)) {
			return null;
		}

		item = (Item) Instantiate(Item.items[itemName]);
		// Resetting the name removes the "(Clone)" suffix, keeping the name equal to the
		// dictionary key.
		item.name = itemName;
		return item;
	}

	/// <summary>
	/// Returns durability as a whole percentage of the maximum, rounded down; for example 2500 of
	/// 10000 gives 25.
	/// </summary>
	public virtual float Durability() {
		var amt = this.durability / this.maxDurability;
		amt *= 100;

		return Mathf.Floor(amt);
	}

	/// <summary>
	/// Mutates an item at most once. Mutators are chosen at random only when none is preset, and
	/// drone ammo may have them chosen but never applied.
	/// </summary>
	public virtual void Mutate() {
		var item = this;

		if (this.wasMutated) {
			return;
		}

		if (!this.mutator && !this.qualityMutator) {
			item.SelectMutations();
		}

		if (this.type == ItemType.Ammo && this.ammoType == AmmoType.Drone) {
			return;
		}

		this.ApplyMutations();
	}

	void SelectMutations() {
		if (this.wasMutated) {
			return;
		}

		// Random.value lies in 0 to 1, so a mutator is picked when the roll is at most the chance;
		// with 0.5 that is about half the time. The pick itself is uniform over the set.
		if (this.mutatorSet && !(UnityEngine.Random.value * 1 > this.mutationChance)) {
			this.mutator = this.mutatorSet.mutators[UnityEngine.Random.Range(0, this.mutatorSet.mutators.Length)];
		}

		if (this.qualityMutatorSet && !(UnityEngine.Random.value * 1 > this.qualityMutationChance)) {
			this.qualityMutator = this.qualityMutatorSet.mutators[UnityEngine.Random.Range(0, this.qualityMutatorSet.mutators.Length)];
		}
	}

	/// <summary>
	/// Starter items lose any mutators and stay unchanged. Otherwise the quality mutator is applied
	/// before the regular one, so the regular mutator's prefix and suffix end up outermost in the
	/// name.
	/// </summary>
	public virtual void ApplyMutations() {
		var item = this;

		if (this.isStarterItem) {
			this.qualityMutator = null;
			this.mutator = null;
			return;
		}

		if (this.wasMutated) {
			return;
		}

		if (this.qualityMutator) {
			item.ApplyMutator(this.qualityMutator);
		}

		if (this.mutator) {
			item.ApplyMutator(this.mutator);
		}

		if (this.itemLimit == 1) {
			this.id = this.name;
		}

		// Refreshes the cached damage type, since a mutator may have changed it.
		this.SetDamageType();
	}

	/// <summary>
	/// Quality is clamped between Trash and Nightmare, indexes 0 and 7; for example quality 6 with
	/// incrementQuality 3 would reach 9 and becomes Nightmare.
	/// </summary>
	void ApplyMutator(ItemMutator thisMutator) {
		if ((int) this.quality + thisMutator.incrementQuality > 7) {
			this.quality = ItemQuality.Nightmare;
		} else if ((int) this.quality + thisMutator.incrementQuality < 0) {
			this.quality = ItemQuality.Trash;
		} else {
			this.quality = this.quality + thisMutator.incrementQuality;
		}

		this.maxDurability *= thisMutator.durabilityModifier;
		this.durability *= thisMutator.durabilityModifier;

		// Renaming happens in order: replacement name first, then prefix, then suffix, so prefix
		// and suffix wrap the replacement.
		if (!string.IsNullOrEmpty(thisMutator.replaceName) && thisMutator.replaceName != string.Empty) {
			this.name = thisMutator.replaceName;
		}

		if (!string.IsNullOrEmpty(thisMutator.prefix) && thisMutator.prefix != string.Empty) {
			this.name = thisMutator.prefix + " " + this.name;
		}

		if (!string.IsNullOrEmpty(thisMutator.suffix) && thisMutator.suffix != string.Empty) {
			this.name = this.name + " " + thisMutator.suffix;
		}

		// replaceAmmoTypes, replaceAmmoPrefabs and replaceIcons are parallel arrays; the first
		// entry matching this ammo type supplies the new prefab and icon, and null entries leave
		// the current ones.
		if (this.type == ItemType.Ammo && thisMutator.replaceAmmoTypes != null) {
			for (var i = 0; i < thisMutator.replaceAmmoTypes.Length; i++) {
				if (thisMutator.replaceAmmoTypes[i] != this.ammoType) {
					continue;
				}

				if (thisMutator.replaceAmmoPrefabs[i]) {
					this.prefab = thisMutator.replaceAmmoPrefabs[i];
				}

				if (thisMutator.replaceIcons[i]) {
					this.image = thisMutator.replaceIcons[i];
				}

				break;
			}
		}

		// A shield mutator that sets a damage type also switches the icon to its first
		// replaceIcons entry; its mitigation, regeneration and health regeneration modifiers
		// always multiply the Shield values.
		if (this.type == ItemType.Shield) {
			var shield = this.GetComponent<Shield>();
			if (thisMutator.damageType != DamageType.None) {
				shield.resistanceType = thisMutator.damageType;
				this.image = thisMutator.replaceIcons[0];
			}

			shield.mitigation = shield.mitigation * thisMutator.damageModifier;
			shield.regeneration = shield.regeneration * thisMutator.regenerationModifier;
			shield.healthRegeneration = shield.healthRegeneration * thisMutator.healthRegenerationModifier;
			if (thisMutator.debuff) {
				this.subItem = thisMutator.debuff;
			}

			if (thisMutator.depletionEffect) {
				shield.depletionEffect = thisMutator.depletionEffect;
			}
		}

		// Each mutation raises the required level by one plus 1.5 per quality step, truncated and
		// clamped to 1 through the level cap; for example level 10 with incrementQuality 2 becomes
		// 14, and with -1 it becomes 9.5, truncated to 9.
		this.requireLevel = (int) Mathf.Clamp(this.requireLevel + 1 + thisMutator.incrementQuality * 1.5F, 1, KillCount.registeredLevelCap);
		this.levelCostMultiplier = this.requireLevel / (KillCount.registeredLevelCap * 1.0F);

		this.wasMutated = true;
		// Mutated items are flagged for limited vendor supply; Recycle restores the original flag.
		this.limitedVendorSupply = true;
	}

	public virtual bool InRequiredArea() {
		return UniversalSpawnSettings.InRequiredArea(this.requireAreas);
	}

	/// <summary>
	/// Ready only when CooldownRemaining is exactly zero, which it returns once the cooldown has
	/// fully passed.
	/// </summary>
	public virtual bool IsCooldownOver() {
		var remaining = this.CooldownRemaining();
		return remaining == 0;
	}

	/// <summary>
	/// These warnings play the game's error sound on the camera and print a red line to the status
	/// console.
	/// </summary>
	public virtual void IssueLevelWarning() {
		Zigfrak.game.cameraController.GetComponent<AudioSource>().PlayOneShot(Zigfrak.game.errorSound);
		StatusConsole.Write("You must reach level " + this.requireLevel + " to use " + this.name + ".", Color.red);
	}

	public virtual void IssueUsedWhileDockedWarning() {
		Zigfrak.game.cameraController.GetComponent<AudioSource>().PlayOneShot(Zigfrak.game.errorSound);
		StatusConsole.Write("Can't use " + this.name + " while docked.", Color.red);
	}

	public static void IssueTechTypeWarning(TechType haveTech, TechType requireTech) {
		Zigfrak.game.cameraController.GetComponent<AudioSource>().PlayOneShot(Zigfrak.game.errorSound);
		StatusConsole.Write("Can't mix " + haveTech + " and " + requireTech + " tech.", Zigfrak.game.red);
	}

	public static void IssuePortMismatchWarning(WeaponPortClass haveClass, WeaponPortClass requireClass) {
		Zigfrak.game.cameraController.GetComponent<AudioSource>().PlayOneShot(Zigfrak.game.errorSound);

		StatusConsole.Write("Can't equip " + haveClass + " item in " + requireClass + " port.", Zigfrak.game.red);
	}

	///Consumes by toggling an item off
	public virtual bool ConsumeFromInventory(Inventory inventory) {
		// Checks run in order: destroyed item, missing inventory, cooldown, required area, then
		// level. Only the player's own items print a reason; every failure returns false without
		// starting a cooldown.
		if (!this) {
			return false;
		} else if (!inventory) {
			return false;
		} else if (!this.IsCooldownOver()) {
			if (this.owner == Zigfrak.player) {
				StatusConsole.Write("Item is cooling down:", this);
			}

			return false;
		}

		bool isPlayerItem = (this.owner == Zigfrak.player);
		if (!this.InRequiredArea()) {
			if (isPlayerItem) {
				var localizedString = this.requireAreas.Length == 1 ? "Requires area: " : "Requires areas: ";
				StatusConsole.Write(localizedString + String.Join(", ", this.requireAreas));
			}

			return false;
		} else if (!inventory.ItemMeetsLevelReq(this)) {
			if (isPlayerItem) {
				this.IssueLevelWarning();
			}

			return false;
		}

		var takeDamage = inventory.transform.GetComponent<TakeDamage>();
		// Unless the item allows use while disabled, payloads and toys that are not mission items
		// are refused while docked, and any item is refused while the unit is disabled and
		// undocked.
		if (!this.canUseWhileDisabled) {
			if (!this.involvesMission) {
				var type = this.type;
				if (type == ItemType.Payload || type == ItemType.Toy) {
					if (inventory.dock.dockingState == DockingState.Docked) {
						if (isPlayerItem) {
							this.IssueUsedWhileDockedWarning();
						}

						return false;
					}
				}
			}

			if (takeDamage && takeDamage.IsUnitDisabled() && inventory.dock.dockingState != DockingState.Docked) {
				if (isPlayerItem) {
					StatusConsole.Write("You can't use that while disabled.", Zigfrak.game.red);
				}

				return false;
			}
		}

		// The cooldown starts here, before the type switch, for every type except armor,
		// overshield and cloak, including types that only become pending.
		if (this.type != ItemType.Armor && this.type != ItemType.Overshield && this.type != ItemType.Cloak) {
			this.SetLastUsedTime();
		}

		switch (this.type) {
			// An equipped cloak is toggled through the UsedItem event; an unequipped one becomes
			// the inventory's pending item.
			case ItemType.Cloak:
				if (this.inUseByPort) {
					Zigfrak.Throw(ZigEvent.UsedItem, this.gameObject, null);
				} else {
					inventory.pendingItem = this;
				}

				break;
			case ItemType.Payload:
			case ItemType.Toy:
				Zigfrak.Throw(ZigEvent.UsedItem, this.gameObject, null);

				// An effect sub-item is applied to this inventory for its own timeToLive. Any
				// other sub-item is spawned as a copy and added only when HaveLimitForItem returns
				// false, and the copy is recycled if the inventory refuses it.
				if (this.subItem) {
					if (this.subItem.type == ItemType.Effect) {
						this.subItem.ApplyEffect(inventory, this.subItem.timeToLive);
					} else {
						if (!inventory.HaveLimitForItem(this.subItem)) {
							var hiclone = Spawn(this.subItem.name);
							if (!inventory.AddItem(hiclone)) {
								hiclone.Recycle();
							}
						}
					}
				}

				//one-shot
				if (this.stackSize != 0) {
					this.stackIndex = this.stackIndex - 1;
					if (this.stackIndex <= 0) {
						inventory.RemoveItem(this);
						this.Recycle();
					}
				}
				break;
			case ItemType.Ammo:
				if (!this.inUseByPort) {
					inventory.pendingItem = this;
				}
				break;
			case ItemType.Modifier:
				inventory.modifyItem = this;
				break;
			case ItemType.Weapon:
				// An equipped weapon fires through the Gunner in its port once the gunner's next
				// blast time has passed; an unequipped one becomes pending.
				if (this.inUseByPort) {
					foreach (WeaponPort port in inventory.weaponPorts) {
						if (port.item != this) {
							continue;
						}

						if (port.instance) {
							var gunner = port.instance.GetComponent<Gunner>();
							if (Time.time > gunner.nextBlast) {
								gunner.isOn = true;
								gunner.triggerDown = true;
							}
						}
						break;
					}
				} else {
					inventory.pendingItem = this;
				}
				break;
			case ItemType.Hyperdrive:
				if (this.inUseByPort) {
					Jump.Engage();
				} else {
					var jumpPort = inventory.GetComponent<JumpDrivePort>();
					EquipJumpDrive.EquipInPortFromInventory(this, jumpPort, inventory);
				}
				break;
			case ItemType.Template:
				// In the player's templates inventory a template becomes pending with a quantity
				// of 1; in any other inventory its production is learned instead.
				if (inventory == Zigfrak.game.playerTemplates) {
					if (!Zigfrak.playerInventory.HaveLimitForItem(this.subItem)) {
						InventoryUI.pendingTemplateQuantity = 1;
						InventoryUI.pendingTemplateScrollPos.y = 0;
						var template = this.GetComponent<Template>();
						template.SetPending();
					}
				} else {
					ProductionPipeline.StartLearning(this);
				}
				break;
			case ItemType.Command:
				this.gameObject.SendMessage("OnKeypress", null, SendMessageOptions.DontRequireReceiver);
				break;
		}

		// Reaching here returns true even when the type switch had nothing to do.
		return true;
	}

	public virtual Item ApplyEffect(Inventory inventory, float ttl) {
		return this.ApplyEffect(inventory, ttl, this.name);
	}
	/// <summary>
	/// Attaches a new copy of this effect to the inventory's object and returns it, or null when
	/// the inventory is inactive or has no combat unit, when a debuff targets the docked player, or
	/// when spawning fails.
	/// </summary>
	public virtual  Item  ApplyEffect(Inventory  inventory, float ttl, string  title) {
		if (inventory == null || inventory.gameObject == null || !inventory.gameObject.active || !inventory.combatUnit) {
			return null;
		}

		if (this.isDebuff && inventory == Zigfrak.playerInventory && Zigfrak.playerDock.dockingState == DockingState.Docked) {
			return null;
		}

		Item effect = null;
		// Stale entries are first set to null and then removed in a single RemoveAll, so indexes
		// stay valid during the loop.
		for (var i = 0; i < inventory.effects.Count; i++) {
			effect = inventory.effects[i];
			if (effect == null || effect.gameObject == null || !effect.gameObject.active) {
				inventory.effects[i] = null;
			}
		}

		inventory.effects.RemoveAll(Zigfrak.ObjectIsNull);

		if (inventory == null || inventory.gameObject == null) {
			return null;
		}

		var clone = Spawn(this.name);
		if (clone == null || clone.gameObject == null) {
			Debug.LogWarning("Could not spawn effect named " + this.name);
			return null;
		}

		if (!clone.gameObject.active) {
			Debug.LogError("BUG: Spawned effect '" + this.name + "' is inactive (weird?)");
			return null;
		}

		clone.name = title;
		clone.SetLastUsedTime();
		clone.transform.parent = inventory.transform;
		clone.transform.localPosition = Vector3.zero;
		clone.owner = inventory.transform;
		clone.ownerInventory = inventory;
		clone.timeToLive = ttl;

		// A ttl of 0 makes the effect permanent; any other value recycles the copy after ttl
		// seconds.
		if (ttl != 0) {
			Zigfrak.DestroyWithMethod(clone.gameObject, DestroyMethod.RecycleItem, ttl);
		}

		inventory.effects.Add(clone);
		// The effects list is kept in Compare order after each addition.
		inventory.effects.Sort(Item.Compare);
		clone.StartCoroutine(clone.EffectWarning(inventory));

		return clone;
	}

	/// <summary>
	/// Stores the hit data on this effect, then folds every other effect with the same name in the
	/// owner's inventory into it. For example amounts 10, 5 and 7 leave this effect at 22 and
	/// recycle the other two.
	/// </summary>
	public virtual void SetEffectInfo(int damage, TakeDamage dealerTD, TakeDamage targetTD) {
		var dhit = GetComponent<DamageHitInfo>();
		if (dhit) {
			dhit.amount = damage;
			dhit.dealerTD = dealerTD;
			dhit.targetTD = targetTD;
		}

		var ivt = this.ownerInventory;
		if (!ivt) {
			return;
		}

		//combine all effects of same type; and destroy the combined portion
		var destroyableEffects = new List<Item> ();
		for (var i = 0; i < ivt.effects.Count; i++) {
			var otherEffect = ivt.effects[i];
			if (!otherEffect || otherEffect.name != this.name || otherEffect == this) {
				continue;
			}

			var otherDhit = otherEffect.GetComponent<DamageHitInfo>();
			if (!otherDhit) {
				continue;
			}

			dhit.amount = dhit.amount + otherDhit.amount;
			destroyableEffects.Add(otherEffect);
		}

		// Recycling happens after the loop because Recycle removes effects and powerups from the
		// same effects list being scanned.
		foreach (var otherEffect in destroyableEffects) {
			otherEffect.Recycle();
		}

		destroyableEffects.Clear();
		destroyableEffects = null;
	}

	/// <summary>
	/// Waits 0.125 seconds, then shows the effect name in the combat console when the object is in
	/// front of the camera, where screen z is above zero. For the player's debuffs it also writes a
	/// status line naming the dealer when one is known.
	/// </summary>
	public virtual IEnumerator EffectWarning(Inventory  inventory) {
		yield return new WaitForSeconds(0.125F);

		if (Camera.main) {
			var screenPos = Camera.main.WorldToScreenPoint(this.transform.position);
			if (!(screenPos.z <= 0)) {
				CombatConsole.Write(this.name, this.GUIColor(), this.owner);
			}
		}

		if (inventory != Zigfrak.playerInventory) {
			yield break;
		}

		if (!this.isDebuff) {
			yield break;
		}

		var dhit = this.GetComponent<DamageHitInfo>();
		string msg = null;
		if (dhit && dhit.dealerTD) {
			msg = "Affected by " + dhit.dealerTD.name + "\'s";
		} else {
			msg = "Affected by";
		}

		StatusConsole.Write(msg, this);
	}

	// Used when a non-effect item (ammo, weapon or payload) hits a target and instantiates an effect.
	public virtual Item  ApplyEffect(Transform target, float ttl) {
		var targetPosition = target.position;
		var clone = Spawn(this.name);
		if (clone == null) {
			Debug.LogWarning("Could not spawn effect named " + this.name);
			return null;
		}

		clone.SetLastUsedTime();
		clone.transform.parent = target;
		clone.transform.localPosition = Vector3.zero;
		clone.timeToLive = ttl;
		if (ttl != 0) {
			Zigfrak.DestroyWithMethod(clone.gameObject, DestroyMethod.RecycleItem, ttl);
		}

		if (Camera.main) {
			if (!(Camera.main.WorldToScreenPoint(targetPosition).z <= 0)) {
				CombatConsole.Write(this.name, clone.GUIColor(), clone.owner);
			}
		}

		return clone;
	}

	// Permanently destroy item in inventory and transform it into subitems.
	// Consumes an item charge or tool use. If item is not a charge or tool, the item is permanently destroyed.
	public virtual bool  Discombobulate() {
		// Items that cannot be discombobulated, or that have no owning inventory, return false and
		// yield nothing.
		if (!this.canDiscomb) {
			return false;
		}

		if (!this.ownerInventory) {
			return false;
		}

		// Every loot table Discomb returns for this item adds its items to the owner's inventory.
		var lootTables = Discomb.current.LootTablesForItem(this);
		foreach (var lt in lootTables) {
			lt.AddItemsToInventory(this.ownerInventory);
		}

		// Components and cargo with more than one charge lose one charge, for example 3 becomes 2;
		// a last charge or any other type removes and recycles the item.
		if ((this.type == ItemType.Component || this.type == ItemType.Cargo) && this.stackIndex > 1) {
			StatusConsole.Write("Consumed a charge of", Zigfrak.game.yellow, this);
			this.stackIndex = this.stackIndex - 1;
		} else {
			StatusConsole.Write("Destroyed", Zigfrak.game.yellow, this);
			this.ownerInventory.RemoveItem(this);
			this.Recycle();
		}

		return true;
	}

	/// <summary>
	/// Starts the cooldown one frame ahead of now. Items with shared cooldowns also throw
	/// SharedCooldown so sibling items of the same owner can extend their own timers in OnEvent.
	/// </summary>
	public virtual void SetLastUsedTime() {
		if (!this) {
			return;
		}

		this.lastUsedTime = Time.time + Time.deltaTime;

		if (this.sharedCooldowns != null && this.sharedCooldowns.Length != 0) {
			Zigfrak.Throw(ZigEvent.SharedCooldown, this.gameObject, null);
		}
	}

	public virtual void ClearLastUsedTime() {
		this.lastUsedTime = 0;
	}

	/// <summary>
	/// Price at the item's current quality.
	/// </summary>
	public virtual int BuyCost() {
		return this.BuyCostForQuality((int) this.quality);
	}

	/// <summary>
	/// Price is baseCost times the quality-and-level multiplier, scaled by how full the stack is,
	/// then raised by half for each mutator and rounded down. For example baseCost 100, quality 3
	/// and level 1 give 349.9999; half a stack gives 174.99995; with one mutator it becomes
	/// 262.499925, returned as 262.
	/// </summary>
	public virtual int BuyCostForQuality(int itemQuality) {
		var val = this.baseCost * this.CostMultiplier(itemQuality);

		if (this.stackSize != 0 && this.stackIndex != 0) {
			var stackSz = this.stackSize;
			var stackIdx = this.stackIndex;
			val *= stackIdx / (stackSz * 1.0F);
		}

		var subItemCostBonus = 0.0F;
		if (this.mutator) {
			subItemCostBonus += (val * 0.5F);
		}

		if (this.qualityMutator) {
			subItemCostBonus += (val * 0.5F);
		}

		if (subItemCostBonus != 0) {
			val += subItemCostBonus;
		}

		return (int) Mathf.Floor(val);
	}

	/// <summary>
	/// Reads the points for the first matching entry of the parallel requireResourceTypes and
	/// requireResourcePoints arrays; a type not listed costs 0. The result scales with stack
	/// fullness like BuyCostForQuality and is rounded down.
	/// </summary>
	public virtual float ResourceCost(ResourceType resourceType) {
		var val = 0.0F;

		var i = 0;
		foreach (var rt in this.requireResourceTypes) {
			if (rt == resourceType) {
				val = this.requireResourcePoints[i];
				break;
			}

			i++;
		}

		if (this.stackSize != 0 && this.stackIndex != 0) {
			var stackSz = this.stackSize;
			var stackIdx = this.stackIndex;
			val *= stackIdx / (stackSz * 1.0F);
		}

		return Mathf.Floor(val);
	}

	/// <summary>
	/// Items of quality 5 or above are priced as quality 4 plus half, then every item sells for 75
	/// percent. For example baseCost 100, level 1, quality 6: 1749 times 1.5 is 2623.5, and 75
	/// percent of that rounds down to 1967.
	/// </summary>
	public virtual int SellPrice() {
		var val = 0.0F;
		if ((int) this.quality >= 5) {
			val = this.BuyCostForQuality(4) * 1.5F;
		} else {
			val = this.BuyCost();
		}

		return (int) Mathf.Floor(val * 0.75F);
	}

	///Takes item quality and level into account
	public virtual float CostMultiplier(int itemQuality) {
		// Icosphere, DarkMatter and Artifact prices ignore quality and level, so baseCost is the
		// whole price.
		if (this.currencyType == CurrencyType.Icosphere || this.currencyType == CurrencyType.DarkMatter || this.currencyType == CurrencyType.Artifact) {
			return 1;
		}

		var cost = costCoefs[itemQuality];

		if (this.requireLevel > 1) {
			var ccmp = 0.0F;
			if (this.isInstantiated) {
				ccmp = this.levelCostMultiplier;
			} else {
				ccmp = this.requireLevel / (KillCount.registeredLevelCap * 1.0F);
			}

			// Level moves the multiplier from its quality value toward four times that value; for
			// example quality 2 at half the level cap gives about 2.5.
			cost = Mathf.Lerp(cost, cost * 4, ccmp);
		}

		return cost;
	}

	/// <summary>
	/// These multiplier getters look up the stat table for the item's quality.
	/// </summary>
	public virtual float DamageMultiplier() {
		return damageCoefs[(int) this.quality];
	}

	public virtual float OtherMultiplier() {
		return otherCoefs[(int) this.quality];
	}

	public virtual float EfficiencyMultiplier() {
		return efficiencyCoefs[(int) this.quality];
	}

	public virtual float EngineEfficiencyMultiplier() {
		return engineEfficiencyCoefs[(int) this.quality];
	}

	public virtual float WeaponEfficiencyMultiplier() {
		return weaponEfficiencyCoefs[(int) this.quality];
	}

	/// <summary>
	/// A non-white border color overrides everything, then debuffs show red and commands and
	/// missions yellow; all other items take their color from quality.
	/// </summary>
	public virtual Color GUIColor() {
		if (this.borderColor != Color.white) {
			return this.borderColor;
		}

		if (this.isDebuff) {
			return Zigfrak.game.red;
		}

		switch (this.type) {
			case ItemType.Command:
				return Zigfrak.game.yellow;
			case ItemType.Mission:
				return Zigfrak.game.yellow;
		}

		//return their quality color
		if (this.quality == ItemQuality.Opulent || this.quality == ItemQuality.Nightmare) {
			// Opulent and Nightmare colors cycle through three colors every 4 real seconds,
			// blending between neighbours in each third of the cycle; for example 5 seconds gives
			// phase 0.25, a 75 percent blend from the first color to the second.
			var colors = (ItemQuality.Nightmare == this.quality) ? nightmareColors : opulentColors;
			var time = (Time.realtimeSinceStartup * 0.25f) % 1.0f;
			if (time < 0.3333f) {
				return Color.Lerp(colors[0], colors[1], time * 3);
			}
			if (time < 0.6666f) {
				return Color.Lerp(colors[1], colors[2], (time - 0.3333f) * 3);
			} else {
				return Color.Lerp(colors[2], colors[0], (time - 0.6666f) * 3);
			}
		} else {
			return guiColors[(int) this.quality];
		}
	}

	public virtual Color ShadowColor() {
		return this.quality != ItemQuality.Nightmare ? Color.black : Color.gray;
	}

	/// <summary>
	/// Returns the GUI color blended halfway toward white.
	/// </summary>
	public virtual Color TintColor() {
		return (this.GUIColor() + Color.white) * 0.5f;
	}

	public virtual Color CurrencyColor() {
		return CurrencyColor(this.currencyType);
	}
	public static Color CurrencyColor (CurrencyType ctype) {
		// DarkMatter uses indigo and every other currency green.
		return (ctype == CurrencyType.DarkMatter) ? Zigfrak.game.indigo : Zigfrak.game.green;
	}

	/// <summary>
	/// Symmetric test: equal techs, None with anything, Artifact with Human or Hybrid, and Hybrid
	/// with Human or Xenoid. Xenoid is not paired with Human or Artifact.
	/// </summary>
	public static bool IsTechCompat (TechType tech1, TechType tech2) {
		return (
			tech1 == tech2
			|| (tech1 == TechType.Human && tech2 == TechType.Artifact)
			|| (tech1 == TechType.Artifact && tech2 == TechType.Human)
			|| (tech1 == TechType.Hybrid && tech2 == TechType.Artifact)
			|| (tech1 == TechType.Artifact && tech2 == TechType.Hybrid)
			|| (tech1 == TechType.Human && tech2 == TechType.Hybrid)
			|| (tech1 == TechType.Xenoid && tech2 == TechType.Hybrid)
			|| (tech2 == TechType.Human && tech1 == TechType.Hybrid)
			|| (tech2 == TechType.Xenoid && tech1 == TechType.Hybrid)
			|| (tech1 == TechType.None || tech2 == TechType.None)
		);
	}

	/// <summary>
	/// Base crit chance from the prefab's TakeDamage, scaled by the quality efficiency table and
	/// the mutator's crit modifier; 0 when the prefab has no TakeDamage.
	/// </summary>
	public virtual float CritChance() {
		var td = this.GetTakeDamage();
		if (!td) {
			return 0;
		}

		var ccmp = td.baseCritChance * this.EfficiencyMultiplier();

		if (this.mutator) {
			ccmp *= this.mutator.critModifier;
		}

		return ccmp;
	}

	/// <summary>
	/// Same calculation as CritChance but for debuff chance and its mutator modifier.
	/// </summary>
	public virtual float DebuffChance() {
		var td = this.GetTakeDamage();
		if (!td) {
			return 0;
		}

		var ccmp = td.baseDebuffChance * this.EfficiencyMultiplier();

		if (this.mutator) {
			ccmp *= this.mutator.debuffChanceModifier;
		}

		return ccmp;
	}

	public virtual int Damage() {
		var dmg = 0;
		switch (this.type) {
			case ItemType.Weapon:
				//trying to get ammo or gunner from removed item results in exception
				var weaponAmmo = this.AmmoReference();
				if (!weaponAmmo) {
					break; // ignore, no ammo.
				}

				var gunner = this.GunnerReference();
				if (!gunner) {
					break; // ignore, no gunner
				}

				// Weapon damage is the gunner's damage scaled by quality and mutator, plus the
				// loaded ammo's own Damage.
				dmg = (int) (gunner.damage * this.DamageMultiplier());
				if (this.mutator) {
					dmg = (int) (dmg * this.mutator.damageModifier);
				}
				dmg += weaponAmmo.Damage();
				// Pairs with Cooldown: a miniCooldownLimit of 4 halves damage while Cooldown
				// doubles, keeping damage over time about the same, and damage never drops below
				// 1.
				if (this.miniCooldownLimit > 1) {
					// kind of a "force" for slow weapons
					var mindmg = (int) (dmg / (this.miniCooldownLimit * 0.5f));
					dmg = Mathf.Clamp(mindmg, 1, dmg);
				}

				break;
			case ItemType.Ammo:
				// Ammo damage comes from the prefab's explosion damage scaled by quality and the
				// mutator.
				var td = this.GetTakeDamage();
				if (td) {
					dmg = (int) (td.explosionDamage * this.DamageMultiplier());
				}

				if (this.mutator) {
					dmg = (int) (dmg * this.mutator.damageModifier);
				}

				break;
		}

		return dmg;
	}

	public virtual float Warmup() {
		var rof = 0.0F;
		switch (this.type) {
			case ItemType.Weapon:
				var gunner = this.GunnerReference();
				if (!gunner) {
					break; // ignore, no gunner
				}

				// Warmup uses the OtherMultiplier table, the same one that scales weapon and ammo
				// cooldown.
				rof = gunner.warmup * this.OtherMultiplier();
				if (this.mutator) {
					rof *= this.mutator.cooldownModifier;
				}

				break;
		}

		return rof;
	}

	/// <summary>
	/// Command items never cool down. While a shared cooldown is active its remaining time wins;
	/// otherwise the time left is lastUsedTime plus Cooldown minus now, never below 0. For example
	/// used at 10 with a 1.5 second cooldown, at 10.5 this returns 1.0.
	/// </summary>
	public virtual float CooldownRemaining() {
		if (this.type == ItemType.Command) {
			return 0;
		} else if (this.lastUsedTime == 0 && this.sharedCooldownTimer == 0) {
			return 0;
		}

		var currentTime = Time.time;
		if (currentTime < this.sharedCooldownTimer) // still in shared cooldown effect
		{
			return this.sharedCooldownTimer - currentTime;
		}

		var goTime = this.lastUsedTime + this.Cooldown();
		return (currentTime > goTime) ? 0 : goTime - currentTime;
	}

	/// <summary>
	/// An item whose timeToLive is 0 never expires, so TimeToLive then returns 0.
	/// </summary>
	public virtual float ExpireTime() {
		return this.timeToLive != 0 ? this.lastUsedTime + this.timeToLive : 0;
	}

	public virtual float TimeToLive() {
		var diff = this.ExpireTime() - Time.time;

		return diff <= 0 ? 0 : diff;
	}

	/// <summary>
	/// Cooldown in seconds by type. Weapons, ammo and hyperdrives never go below 0.05 seconds,
	/// engines and fuel are fixed at 0.05, templates, modifiers and commands have none, and other
	/// types use the raw cooldown field.
	/// </summary>
	public virtual float Cooldown() {
		var cd = 0.0F;
		switch (this.type) {
			case ItemType.Weapon:
				var ammo = this.AmmoReference();
				var ammoCooldown = 0.0F;
				if (ammo) {
					ammoCooldown = ammo.Cooldown();
				}

				var gunCooldown = this.cooldown * this.OtherMultiplier();
				if (this.mutator) {
					gunCooldown *= this.mutator.cooldownModifier;
				}

				if (ammo) {
					// A weapon uses the shorter of its own and its ammo's cooldown; for example
					// 1.5 times 0.9 at quality 3 gives 1.35, against ammo at 1.0 the result is
					// 1.0, and a miniCooldownLimit of 4 makes it 2.0.
					cd = (gunCooldown >= ammoCooldown) ? ammoCooldown : gunCooldown;
				} else {
					cd = gunCooldown;
				}

				if (this.miniCooldownLimit > 1) {
					cd *= this.miniCooldownLimit * 0.5f;
				}

				if (cd < 0.05f) {
					cd = 0.05f;
				}

				break;
			case ItemType.Ammo:
				cd = this.cooldown * this.OtherMultiplier();
				if (this.mutator) {
					cd *= this.mutator.cooldownModifier;
				}

				if (cd < 0.05f) {
					cd = 0.05f;
				}

				break;
			case ItemType.Engine:
				cd += 0.05f;
				break;
			case ItemType.Fuel:
				cd += 0.05f;
				break;
			case ItemType.Hyperdrive:
				cd = this.cooldown;
				if (cd < 0.05f) {
					cd = 0.05f;
				}
				break;
			case ItemType.Payload:
				cd = this.cooldown;
				break;
			case ItemType.Toy:
				cd = this.cooldown;
				break;
			case ItemType.Template:
			case ItemType.Modifier:
			case ItemType.Command:
				break;
			default:
				cd = this.cooldown;
				break;
		}

		return cd;
	}

	/// <summary>
	/// Only weapons have precision: the gunner's precision scaled by quality and mutator, capped at
	/// 100.
	/// </summary>
	public virtual float Precision() {
		var prec = 0.0F;
		switch (this.type) {
			case ItemType.Weapon:
				var gunner = this.GunnerReference();
				if (!gunner) {
					break; // ignore, no gunner.
				}

				prec = gunner.precision * this.WeaponEfficiencyMultiplier();
				if (this.mutator) {
					prec *= this.mutator.precisionModifier;
				}

				break;
		}

		// target hitting percentage
		if (prec > 100) {
			prec = 100;
		}
		return prec;
	}
	/// <summary>
	/// Weapons take range from their ammo, ammo uses its timeToLive, fuel gives 0.01 per unit held
	/// and hyperdrives use their JumpDrive range. The item's own mutator then scales the result, so
	/// a weapon range can carry both the ammo's and the weapon's modifier.
	/// </summary>
	public virtual float Range() {
		var rng = 0.0F;
		switch (this.type) {
			case ItemType.Weapon:
				var ammo = this.AmmoReference();
				if (!ammo) {
					break; // ignore, no ammo.
				}

				rng = ammo.Range();
				break;
			case ItemType.Ammo:
				rng = this.timeToLive;
				break;
			case ItemType.Fuel:
				rng = this.stackIndex * 0.01f;
				break;
			case ItemType.Hyperdrive:
				var jd = this.GetComponent<JumpDrive>();
				rng = jd.range;
				break;
		}

		if (this.mutator) {
			rng *= this.mutator.rangeModifier;
		}

		return rng;
	}

	/// <summary>
	/// Force comes from the gunner for weapons and from the prefab's EngineProfile for engines,
	/// each scaled by its own quality table and truncated to an integer.
	/// </summary>
	public virtual int Force() {
		var val = 0;
		switch (this.type) {
			case ItemType.Weapon:
				var gunner = this.GunnerReference();
				if (gunner) {
					val = (int) (gunner.force * this.WeaponEfficiencyMultiplier());
				}

				break;
			case ItemType.Engine:
				var ep = this.EngineProfileReference();
				if (ep) {
					val = (int) (ep.force * this.EngineEfficiencyMultiplier());
				}

				break;
		}

		return val;
	}

	/// <summary>
	/// An engine with fuel averages the fuel's efficiency with its own; for example fuel at 1.125
	/// and an engine at 0.75 give 0.9375.
	/// </summary>
	public virtual float Efficiency() {
		var eff = 0.0F;
		switch (this.type) {
			case ItemType.Engine:
				var fuel = this.FuelReference();
				if (fuel) {
					eff = (fuel.Efficiency() + this.EfficiencyMultiplier()) * 0.5F;
				} else {
					eff = this.EfficiencyMultiplier();
				}

				break;
			case ItemType.Fuel:
				eff = this.EfficiencyMultiplier();
				break;
		}

		return eff;
	}
	/// <summary>
	/// Weapons report their ammo's projectile mass; ammo reports its prefab rigidbody mass, or 0
	/// without one.
	/// </summary>
	public virtual float ProjectileMass() {
		var result = 0.0F;
		switch (this.type) {
			case ItemType.Weapon:
				var ammo = this.AmmoReference();
				if (ammo) {
					result = ammo.ProjectileMass();
				}

				break;
			case ItemType.Ammo:
				if (this.prefab && this.prefab.rigidbody) {
					result = this.prefab.rigidbody.mass;
				}

				break;
		}

		return result;
	}

	/// <summary>
	/// An equipped item reads the Gunner on its port's live instance and returns null if the port
	/// has none; an unequipped item reads the Gunner on its prefab.
	/// </summary>
	public virtual Gunner GunnerReference() {
		Gunner gunner = null;
		if (this.inUseByPort) {
			var port = this.inUseByPort.GetComponent<WeaponPort>();
			if (!port || !port.instance) {
				return null;
			}

			gunner = port.instance.GetComponent<Gunner>();
		} else {
			gunner = this.prefab.GetComponent<Gunner>();
		}

		return gunner;
	}

	/// <summary>
	/// Ammo comes from the gunner's loaded ammo item, so an unequipped weapon reports whatever its
	/// prefab gunner holds.
	/// </summary>
	public virtual Item AmmoReference() {
		var gunner = this.GunnerReference();
		return (gunner && gunner.ammoItemInstance) ? gunner.ammoItemInstance : null;
	}

	public virtual EngineProfile EngineProfileReference() {
		return !this.prefab ? null : this.prefab.GetComponent<EngineProfile>();
	}

	/// <summary>
	/// An equipped engine reads fuel from its port; an unequipped one uses its sub-item.
	/// </summary>
	public virtual Item FuelReference() {
		Item fuel = null;
		if (this.inUseByPort) {
			var port = this.inUseByPort.GetComponent<EnginePort>();
			if (port) {
				fuel = port.fuelInstance;
			}
		} else {
			fuel = this.subItem;
		}

		return fuel;
	}

	/// <summary>
	/// Uses the TakeDamage cached in Awake, or looks it up on the prefab when nothing is cached,
	/// such as on prefabs that have not run Awake.
	/// </summary>
	public virtual TakeDamage GetTakeDamage() {
		return (!this.prefabTD) ? (!this.prefab) ? null : this.prefab.GetComponent<TakeDamage>() : this.prefabTD;
	}

	/// Assumes item belongs to a player. Only certain ammo types can accept mutators at this time.
	public virtual bool CanApplyModifier() {
		if (this.type != ItemType.Ammo) {
			return false;
		}

		if (this.isStarterItem) {
			return false;
		}

		if (this.quality >= ItemQuality.Nightmare) {
			return false;
		}

		if (this.mutator || this.qualityMutator) {
			return false;
		}

		return (this.ammoType == AmmoType.Mine || this.ammoType == AmmoType.Rail || this.ammoType == AmmoType.Ballistic || this.ammoType == AmmoType.Rocket || this.ammoType == AmmoType.Pulse);
	}

	public virtual Mission MissionReference() {
		return this.mission;
	}

	/// <summary>
	/// Falls back to the name when no id is set.
	/// </summary>
	public virtual string ID() {
		return (!string.IsNullOrEmpty(this.id) && this.id != string.Empty) ? this.id : this.name;
	}

	/// <summary>
	/// Keeps only the first line: each match removes a line break and the text after it up to the
	/// next break, so "A\nB\nC" becomes "A".
	/// </summary>
	public virtual string ShortDescription() {
		return Regex.Replace(this.description, "\\n.*", string.Empty);
	}

	DamageType damageType;
	/// <summary>
	/// Instantiated items return the value cached by SetDamageType; prefabs compute it on every
	/// call.
	/// </summary>
	public virtual DamageType GetDamageType() {
		return (!this.isInstantiated) ? this.LookupDamageType() : this.damageType;
	}

	public virtual void SetDamageType() {
		this.damageType = this.LookupDamageType();
	}

	/// <summary>
	/// Starts from the enum's default value. Ammo uses the mutator's damage type when set,
	/// otherwise the TakeDamage of its prefab, or of its sub-item for drones; templates ask their
	/// product; armor, overshields and shields report their component's resistance type.
	/// </summary>
	public virtual DamageType LookupDamageType() {
		var type = new DamageType();
		if (this.type == ItemType.Ammo) {
			TakeDamage td = null;
			if (this.ammoType == AmmoType.Drone && this.subItem != null) {
				td = this.subItem.GetTakeDamage();
			} else {
				td = this.GetTakeDamage();
			}

			if (this.mutator && this.mutator.damageType != DamageType.None) {
				type = this.mutator.damageType;
			} else if (td) {
				type = td.damageType;
			}
		} else if (this.type == ItemType.Template) {
			type = this.subItem.GetDamageType();
		} else if (this.type == ItemType.Armor || this.type == ItemType.Overshield) {
			var ar = this.GetComponent<Armor>();
			type = ar.resistanceType;
		} else if (this.type == ItemType.Shield) {
			var sh = this.GetComponent<Shield>();
			type = sh.resistanceType;
		}

		return type;
	}

	public static Dictionary<CurrencyType, string> currencyLabels = new Dictionary<CurrencyType, string>();
	/// <summary>
	/// Uses the label filled in by Main, or the enum name when none is set.
	/// </summary>
	public static string LabelForCurrencyType(CurrencyType currency) {
		return (currencyLabels.ContainsKey(currency)) ? currencyLabels[currency] : currency.ToString();
	}

	/// <summary>
	/// Currencies without a case return null.
	/// </summary>
	public static Texture2D ImageForCurrencyType(CurrencyType currency) {
		Texture2D tex = null;
		switch (currency) {
			case CurrencyType.Trade:
				tex = Zigfrak.game.tradeCurrencyTexture;
				break;
			case CurrencyType.Federated:
				tex = Zigfrak.game.federatedCurrencyTexture;
				break;
			case CurrencyType.Insignia:
				tex = Zigfrak.game.insigniaCurrencyTexture;
				break;
			case CurrencyType.Relic:
				tex = Zigfrak.game.relicCurrencyTexture;
				break;
			case CurrencyType.Artifact:
				tex = Zigfrak.game.artifactCurrencyTexture;
				break;
			case CurrencyType.Icosphere:
				tex = Zigfrak.game.icosphereCurrencyTexture;
				break;
			case CurrencyType.DarkMatter:
				tex = Zigfrak.game.darkMatterTexture;
				break;
		}

		return tex;
	}

	public static Texture2D ImageForMetric(Metric metric) {
		Texture2D tex = null;
		switch (metric) {
			case Metric.MineralResource:
				tex = Zigfrak.game.mineralResourceTexture;
				break;
			case Metric.EnergyResource:
				tex = Zigfrak.game.energyResourceTexture;
				break;
			case Metric.ExoticResource:
				tex = Zigfrak.game.exoticResourceTexture;
				break;
			case Metric.NuclearResource:
				tex = Zigfrak.game.nuclearResourceTexture;
				break;
			case Metric.XenoidResearch:
				tex = Zigfrak.game.xenoidResearchTexture;
				break;
			case Metric.GuardianResearch:
				tex = Zigfrak.game.guardianResearchTexture;
				break;
		}

		return tex;
	}

	public static ItemSet standardGrabBagLoot;
	public static ItemSet superiorGrabBagLoot;
	public static ItemSet epicGrabBagLoot;

	public static List<ItemType> sortedTypes;
	public bool forceAutoEquip;
	public string payloadUseVerb = "Use";
	string payloadCategory;
	/// <summary>
	/// Category is the first shared cooldown's name, or the generic name when there are none. It is
	/// cached only on instantiated items, so prefabs recompute it each call.
	/// </summary>
	public virtual string PayloadCategory() {
		if (string.IsNullOrEmpty(this.payloadCategory)) {
			string pcat = null;
			if (this.sharedCooldowns != null && this.sharedCooldowns.Length != 0) {
				pcat = this.sharedCooldowns[0].ToString();
			} else {
				pcat = Item.genericCategoryName;
			}

			if (this.isInstantiated) {
				this.payloadCategory = pcat;
			} else {
				return pcat;
			}
		}

		return this.payloadCategory;
	}
	public static string genericCategoryName = "Generic";

	public bool allowNpcTractor;

	/// <summary>
	/// Fills the display labels that LabelForCurrencyType returns.
	/// </summary>
	public virtual void Main() {
		Item.currencyLabels[CurrencyType.Trade] = "Trade Credits";
		Item.currencyLabels[CurrencyType.Federated] = "Federated Credits";
		Item.currencyLabels[CurrencyType.Insignia] = "Enforcer Insignias";
		Item.currencyLabels[CurrencyType.Relic] = "Xenoid Relics";
		Item.currencyLabels[CurrencyType.Artifact] = "Guardian Artifacts";
		Item.currencyLabels[CurrencyType.Icosphere] = "Icosphere Kill Tokens";
		Item.currencyLabels[CurrencyType.DarkMatter] = "Dark Matter";
	}
}
