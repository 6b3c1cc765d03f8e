public enum AltAxisLabel{
	None,
	Primary,
	Secondary
}
public enum AmmoType{
	None,
	Ballistic,
	Pulse,
	Rail,
	Rocket,
	Drone,
	Mine
}
public enum AutoUseCase{
	Health,
	Shield,
	HealthAndShield,
	InCombat,
	OutOfCombat,
	Docking,
	Random
}
public enum AutopilotBehavior{
	None,
	Docking,
	Berserk
}
public enum Axis{
	None,
	ForwardVector,
	SideVector,
	TwistAxis,
	HorizontalAxis,
	VerticalAxis
}
public enum Benchmark{
	Name,
	Percent,
	Average,
	Count,
	Total
}
public enum BlackjackCard{
	Ace,
	Two,
	Three,
	Four,
	Five,
	Six,
	Seven,
	Eight,
	Nine,
	Ten,
	Jack,
	Queen,
	King
}
public enum BlackjackPlayer{
	None,
	Player,
	Dealer
}
public enum CameraMode{
	Player,
	Cinema,
	Attract
}
public enum Cameras{
	Player,
	System,
	Galaxy,
	Transition
}
public enum CaptureUnitState{
	None,
	AlreadyHave,
	Success,
	ShipyardFull
}
public enum CommandType{
	None
}
public enum CoreType{
	None,
	Solid,
	Fusion,
	Ion,
	Fission,
	Exotic
}
public enum CurrencyType{
	None,
	Trade,
	Federated,
	Insignia,
	Relic,
	Artifact,
	Icosphere,
	DarkMatter
}
public enum DamageScope{
	Health,
	Shield,
	HealthAndShield
}
public enum DamageType{
	None,
	Kinetic,
	Thermal,
	Electro,
	Nuclear,
	Strange
}
public enum DefaultUseAction{
	None
}
public enum DefinedKeys{
	None,
	Keys,
	AltKeys,
	NegativeKeys,
	AltNegativeKeys,
	ToolbarKeys,
	CommandKeys,
	AltCommandKeys
}
public enum DestroyMethod{
	Destroy,
	RecycleObject,
	RecycleUnit,
	RecycleItem,
	Cleanup,
	Unit,
	Despawn,
	Set
}
public enum Difficulty{
	Easy,
	Normal,
	Hard
}
public enum DockingContext{
	None,
	Vendor,
	Missions,
	Bank
}
public enum DockingState{
	None,
	Initiating,
	Docking,
	Docked,
	Confirming,
	Undocking,
	Symbiosis
}
public enum DockingTargetType{
	Target,
	CombatTarget
}
public enum EquippedContext{
	None,
	Weapons,
	Engines,
	Systems
}
/// <summary>
/// Values index TargetAcquire.factionTable (rows 0 to 8), PositionManager.factionColors and
/// SkirmishSpawner.spawnerPrefabs, and are saved as int, so they must not be renumbered. The
/// values left out (4, 6 and 7) have table rows but no named faction.
/// </summary>
public enum Faction{
	None = 0,
	Freerunner = 1,
	Xenoid = 2,
	Enforcer = 3,
	Symbioid = 5,
	Guardian = 8
}
public enum FlockingFunction{
	MoveWithFlock,
	AvoidTarget,
	InterceptTarget,
	AvoidLeader,
	InterceptLeader
}
public enum FuelType{
	None,
	Ion,
	Fusion,
	Fission,
	Exotic
}
public enum GalaxyName{
	None,
	Nautilus,
	Reflux
}
public enum GrabBagSet{
	None,
	Standard,
	Superior,
	Epic
}
public enum GunnerState{
	Player,
	Single,
	Siege
}
public enum InterceptFunction{
	None,
	Intercept,
	TooClose,
	MatchVelocity
}
public enum InventoryPresentation{
	None
}
/// <summary>
/// Values index the eight-entry quality tables in Item, from Trash (0) to Nightmare (7). Value 1
/// has a table entry but no name.
/// </summary>
public enum ItemQuality{
	Trash = 0,
	Standard = 2,
	Superior = 3,
	Epic = 4,
	Legendary = 5,
	Opulent = 6,
	Nightmare = 7
}
public enum ItemType{
	None,
	Ammo,
	Armor,
	Cargo,
	Cloak,
	Command,
	Component,
	Container,
	Currency,
	Document,
	Effect,
	Engine,
	Fuel,
	Hyperdrive,
	Mission,
	Modifier,
	Overshield,
	Payload,
	Powerup,
	Resource,
	Shield,
	Ship,
	Template,
	Toy,
	Weapon
}
public enum LaserState{
	None,
	Engaging,
	Engaged
}
/// <summary>
/// MagicSquaresPlayer, StarFinderPlayer and StationGridPlayer list Computer before Human, while
/// RoshamboPlayer and TicTacToePlayer list Human first, so the same member name has a different
/// numeric value across these enums.
/// </summary>
public enum MagicSquaresPlayer{
	None,
	Computer,
	Human
}
/// <summary>
/// Values are spaced into bands: unit stats below 100, resources from 100, research from 1000, so
/// each group can grow without shifting the numbers of the others.
/// </summary>
public enum Metric{
	Experience = 0,
	Level = 1,
	Hits = 2,
	Score = 3,
	Kills = 4,
	Lives = 5,
	/// <summary>
	/// The resource metrics follow the order of ResourceType, so MineralResource is 99 plus
	/// ResourceType.Mineral, for example 99 + 1 = 100.
	/// </summary>
	MineralResource = 100,
	EnergyResource = 101,
	ExoticResource = 102,
	NuclearResource = 103,
	/// <summary>
	/// The research metrics follow the order of ResearchType, so HumanResearch is 999 plus
	/// ResearchType.Human, for example 999 + 1 = 1000.
	/// </summary>
	HumanResearch = 1000,
	XenoidResearch = 1001,
	GuardianResearch = 1002,
	Morale = 25000
}
public enum MissionState{
	None,
	Accepted,
	InProgress,
	Completed,
	Failed
}
/// <summary>
/// The shared names Star, Planet, Moon and Station have the same values as in PlanetaryBodyType, so
/// a cast between the two enums keeps those kinds.
/// </summary>
public enum NameplateType{
	None = 0,
	Star = 10,
	Planet = 100,
	Moon = 1000,
	Station = 10000
}
public enum PlanetaryBodyType{
	None = 0,
	Star = 10,
	Nebula = 20,
	Anomaly = 30,
	Planet = 100,
	Moon = 1000,
	Asteroid = 1100,
	Station = 10000
}
public enum ReplacementObjectType{
	None,
	Prefab,
	Pickup,
	CombatUnit
}
public enum Reputation{
	Hated,
	Neutral,
	Friendly
}
public enum ResearchType{
	None,
	Human = 1,
	Xenoid = 2,
	Guardian = 3
}
public enum ResourceType{
	None,
	Mineral = 1,
	Energy = 2,
	Exotic = 3,
	Nuclear = 4
}
public enum RoshamboChoice{
	Rock,
	Scissors,
	Paper
}
public enum RoshamboPlayer{
	None,
	Human,
	Computer
}
public enum SharedCooldown{
	None,
	Stealth,
	Spawner,
	Repair,
	Recharge,
	Survival,
	Nuke,
	Travel,
	Tractor,
	Fabricator
}
public enum ShowInventoryType{
	None,
	Player,
	Equipped,
	Templates
}
public enum SkinnableColor{
	None,
	Main,
	Reflection,
	Highlight
}
public enum SnapDriveBehavior{
	None,
	Home,
	JumpTarget,
	Fixed
}
public enum StarFinderMarker{
	None,
	Flag,
	Uncover
}
public enum StarFinderPlayer{
	None,
	Computer,
	Human
}
public enum StarFinderState{
	None,
	Fail,
	Success,
	Continue
}
public enum StationGridPlayer{
	None,
	Computer,
	Human
}
public enum SubmergeState{
	None,
	Submerged,
	Emerged,
	Submerging,
	Emerging
}
/// <summary>
/// HealthPct is set apart at 100, away from the run of 0 to 7.
/// </summary>
public enum TargetPref{
	None = 0,
	Distance = 1,
	Hated = 2,
	Angle = 3,
	Velocity = 4,
	Health = 5,
	Smart = 6,
	Player = 7,
	HealthPct = 100
}
public enum TargetType{
	None,
	Hostile,
	Neutral,
	Friendly
}
public enum TechType{
	None,
	Human,
	Xenoid,
	Hybrid,
	Artifact
}
public enum TicTacToePlayer{
	None,
	Human,
	Computer
}
public enum TooltipStat{
	Accuracy,
	Capacity,
	Cooldown,
	CooldownRemaining,
	DPS,
	Damage,
	DamageBonus,
	Durability,
	Efficiency,
	Force,
	Range,
	Crit,
	Mitigation,
	Regen,
	CombatRegen,
	HealthRegen
}
public enum TractorTarget{
	None,
	Hostile,
	Disabled,
	Pickup,
	Resource,
	Interact,
	Docking
}
/// <summary>
/// None is the largest value here, not zero, so default(UnitType) is Small.
/// </summary>
public enum UnitType{
	Small,
	Large = 10,
	Station = 100,
	None = 999999
}
public enum VendorContext{
	None,
	Vendor = 10,
	Buyback = 20,
	Templates = 30
}
public enum WeaponPortClass{
	None,
	Primary,
	Secondary,
	Tertiary,
	Drone
}
/// <summary>
/// Members without an explicit value take the previous value plus one, so Died is 2 and ShowedMap
/// is 101.
/// </summary>
public enum ZigEvent{
	None,
	Spawned = 1, //	a game object spawned
	Died, //	a combat unit died
	EquippedItem, //	player or other object equipped an item
	UnequippedItem, //	player or other object unequipped an item
	UsedItem, //	player or other object used an item
	AddedItemToInventory, //	player got a new item
	JettisonedItem, //	player or other object discarded an item
	EnteredSystem, //	player or other object entered a solarsystem
	ExitedSystem, //	player or other object exited a solarsystem
	EnteredArea, //	player or other object entered a trigger
	ExitedArea, //	player or other object exited a trigger
	DestroyedTarget, //	the player or other object destroyed a combat unit
	Docked, //	player or other object docked
	Undocked, //	player or other object undocked
	WasDisabled, //	player or other object was disabled
	WasEnabled, //	player or other object was enabled
	AcceptedMission, //	player has accepted a mission
	CompletedMissionObjectives, //	player has completed all mission objectives
	HandedInMission, //	player has handed in a mission to a station
	AbortedMission, //	player has aborted a mission
	FailedMission, //	player has failed a mission
	/// <summary>
	/// Values that are set explicitly leave gaps in the numbering, so new members can be placed
	/// inside a group without renumbering the later groups.
	/// </summary>
	UsedJumpDrive = 100, //	player or other object interacted with a jump drive
	ShowedMap, //	player has shown the map
	SetJumpTarget, //	player has changed the jump drive's target
	ChangedGalaxy = 105, //	player has changed the current galaxy
	ShouldUpdateWaypoints = 110, //	the visible waypoints have changed and need to be redrawn
	DiscoveredArea = 112, //	player has found/discovered something on their map
	GaveAwayItem = 120, //	player or another object gave away an item
	CapturedShip = 150, //	player or another object captured a ship
	UsedPrefab = 200, //	player or another object uses a generic prefab
	ClickedPrefab = 205, //	player clicked a prefab
	Collided = 210, //	player or another object collided with something
	SharedCooldown = 225,
	ItemNeedsConsumable = 1000, //	an explodable (missile, drone, etc.) tried to use a consumable but currently does not have any of them in their inventory
	SpawningUnits = 1200, //	the UnitSpawner has started spawning units
	RecycledObject = 10100, //	generic object recycled
	RecycledItem = 10200, //	item recycled
	RecycledUnit = 10300, //	unit recycled
	DestroyedStation = 10400 //	a station died
}
public enum ZoomDirection{
	In,
	Out
}
