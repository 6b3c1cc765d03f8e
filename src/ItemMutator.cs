/*
 * Holds item multipliers (each defaulting to 1), name parts, replacement arrays and item
 * references, and looks up preset instances by name in a static cache. Spawn returns a new copy of
 * the first cached entry whose name matches. Reference returns that cached entry itself.
 */
using System;
using Boo.Lang.Runtime;
using UnityEngine;
using UnityScript.Lang;

[Serializable]
public class ItemMutator : MonoBehaviour {
	public float damageModifier = 1;
	public float cooldownModifier = 1;
	public float precisionModifier = 1;
	public float rangeModifier = 1;
	public Item debuff;
	public DamageType damageType;
	public float debuffChanceModifier = 1;
	public float critModifier = 1;
	public float durabilityModifier = 1;
	public int incrementQuality = 1;
	public string replaceName;
	public string prefix;
	public string suffix;
	public Transform[] replaceAmmoPrefabs;
	public AmmoType[] replaceAmmoTypes;
	public Texture2D[] replaceIcons;
	public float regenerationModifier = 1;
	public float healthRegenerationModifier = 1;
	public Item depletionEffect;
	/// <summary>
	/// Must be filled before any lookup. While it is null, Spawn and Reference both return null.
	/// </summary>
	public static ItemMutator[] cachedResources;
	
	public static ItemMutator Spawn (string mutatorName)
	{
		if (cachedResources == null)
		{
			return null;
		} 
		ItemMutator mut = null;
		foreach (ItemMutator res in cachedResources)
		{
			if (res.name == mutatorName)
			{
				// Unity's Instantiate appends "(Clone)" to the copy's name, so the next line
				// restores the source name.
				mut = UnityEngine.Object.Instantiate(res) as ItemMutator;
				mut.name = res.name;
				break;
			}
		}
		return mut;
	}
	
	public static ItemMutator Reference (string mutatorName)
	{
		if (cachedResources == null)
		{
			return null;
		} 
		ItemMutator mut = null;
		foreach (ItemMutator res in cachedResources)
		{
			if (res.name == mutatorName)
			{
				// The shared cached object is returned, so changing it affects every caller and
				// any later Spawn copies.
				mut = res;
				break;
			}
		}
		return mut;
	}
}
