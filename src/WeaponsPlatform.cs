/*
 * Keeps a static registry of platform items registered in Awake and lets a controller order them
 * to fire at a target. FireOnTarget points each active, owned platform's targeting at the target.
 * For platforms whose tag equals the caller's, it also starts Fire, which waits warmupTime and
 * then triggers the platform's laser with a UsedItem event.
 */
using UnityEngine;
using System.Collections.Generic;

public class WeaponsPlatform : MonoBehaviour
{
	public Faction faction;
	public MiningLaserEffect laser;
	public float warmupTime;
		
	/// <summary>
	/// Shared by all platforms; created on the first Awake and rebuilt without null or destroyed
	/// entries each time FireOnTarget runs.
	/// </summary>
	private static List<Item> activePlatforms;
	
	private Item item;
	public string platformTag;
	
	public WeaponsPlatform ()
	{
        warmupTime = 1.5f;
        platformTag = string.Empty;
	}
	
	public virtual void Awake ()
	{
		item = GetComponent(typeof(Item)) as Item;
		if (activePlatforms == null) activePlatforms = new List<Item>();
		activePlatforms.Add(item);
	}
	
	//----------------------------
	public static bool FireOnTarget (Transform target, string myTag)
	{
		bool isTargeted = false;
		if (activePlatforms == null || activePlatforms.Count == 0) return isTargeted;
		if (!target) return isTargeted;
		List<Item> args = new List<Item>();
		foreach (Item platform in activePlatforms)
		{
            if(platform == null) continue;
            if(platform.gameObject.active)
            {
                if(platform.ownerInventory && platform.ownerInventory.combatUnit)
                    {
                        TargetAcquire ta = platform.ownerInventory.combatUnit.ta;
                        // Targeting is set on every active, owned platform, including ones whose
                        // tag does not match and so do not fire.
                        ta.SetTarget(target);
                        WeaponsPlatform wp = platform.GetComponent(typeof(WeaponsPlatform)) as WeaponsPlatform;
                        if (wp && myTag == wp.platformTag)
                        {
                            wp.StartCoroutine(wp.Fire(target));
                            isTargeted = true;
                        }
                    }
            }
            // Only null or destroyed platforms are left out of the rebuilt list; inactive ones
            // stay registered.
            args.Add(platform);
		}
        activePlatforms = args;
        // True when at least one matching platform started firing.
        return isTargeted;
	}
	
	//----------------------------	
	public virtual System.Collections.IEnumerator Fire (Transform target)
	{
		yield return new WaitForSeconds(warmupTime);
		// The override aims the laser at the target, and the UsedItem event carrying this object
		// fires it; if nothing receives the message, nothing happens.
		laser.overrideTarget = target;
		laser.SendMessage ("OnEvent", new RegistrarEvent (ZigEvent.UsedItem, gameObject, null), SendMessageOptions.DontRequireReceiver);
		
	}
}
