/*
 * Holds the settings of one unit type as public fields on a component, with defaults for mass,
 * damping, base health and shield, level and targeting. The class only stores these values and
 * contains no logic.
 */
using System;
using UnityEngine;

[Serializable]
public class UnitProfile : MonoBehaviour {
	public Vector3 localScale;
	public Vector3 modelScale;
	public float mass = 10f;
	public float damping = 4f;
	public int baseHealth = 5000;
	public int baseShield = 500;
	
	public Vector3[] weaponPositions;
	public Vector3[] weaponEulers;
	public ItemSet weaponItemSet;
	public WeaponPortClass[] weaponPortClasses;
	
	public Vector3[] thrusterPositions;
	public ItemSet thrusterItemSet;
	
	public TextureSet textureSet;
	public Faction defaultFaction;
	public int defaultLevel = 1;
	public Faction overrideFaction = Faction.None;
	
	public string description = string.Empty;

	/// <summary>
	/// No code in this class assigns this field.
	/// </summary>
	public CombatUnit unit;

	public ItemSet[] inventoryItemSets;
	public ItemSet[] immediateItemSets;

	public bool isVendor;
	public bool isBank;
	public bool hasMissions;
	public TechType techType;
	public bool isDummy;
	public bool isCrippled;
	public bool isImposter;
	public bool autoAcquire = true;
	public AudioClip ambientSound;
	public GunnerState gunnerState;
	public bool isCapturable;

	/// <summary>
	/// Refers to another UnitProfile, so one profile can point to a different unit type.
	/// </summary>
	public UnitProfile captureShip;

	public ResearchType requireResearchType;
	public int requireResearchPoints;

	public int requireLevel;
	
	public TargetPref targetPref = TargetPref.None;
	public TargetType targetType = TargetType.Hostile;
	public bool shortAttentionSpan;

	public Transform wreckPrefab;
	/// <summary>
	/// Default lifetime in seconds for the wreck spawned from wreckPrefab.
	/// </summary>
	public float wreckTTL = 120F;

	public Transform explosionPrefab;
	public Transform lootBoxPrefab;
	
	public UnitType type;
	public bool useAvoidance = true;
	
	public Texture2D thumbnail;
	
	public bool downgradeCollider;
	public bool missionLootOnly;

	public string[] dialogOptions;
	public Mission[] dialogMissions;
	public Mission[] dialogPrereqs;
	public Mission[] dialogExclusionPrereqs;
	public Item[] dialogSpawnItems;
	public LazyLootTable[] lazyLootTables;
	public bool isBoss;
	public Transform armorPrefab;
	public bool hasShieldPort;
	public UnitMutator[] mutators;
	public float mutationChance;
}
