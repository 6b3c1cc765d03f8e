/*
 * Holds settings for altering a unit: name replacement and affixes, target preference, inventory
 * items and sets, status flags, wreck prefab and loot tables, with no logic of its own.
 */
using UnityEngine;

[System.Serializable]
public class UnitMutator : MonoBehaviour {
	public TargetPref targetPref;
	public string replaceName = string.Empty;
	public string prefix = string.Empty;
	public string suffix = string.Empty;
	public Item[] inventoryItems;
	public ItemSet[] inventoryItemSets;
	public bool makeNonTargetable;
	public bool makeDummy;
	public bool makeImposter;
	public bool makeCrippled;
	public bool makeUnkillable;
	public bool makeBoss;
	public Transform wreckPrefab;
	public bool hasShieldPort;
	public bool missionLootOnly;
	public bool clearLazyLoot;
	public LazyLootTable[] lazyLootTables;
}
