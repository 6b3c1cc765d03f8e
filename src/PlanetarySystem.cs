/*
 * Builds child planets from a property-list text asset that maps each planet name to a position
 * string. It names and places one prefab copy per entry and points that copy's Nameplate back at
 * this system.
 */
using System.Collections;
using UnityEngine;

public class PlanetarySystem : MonoBehaviour
{
	public TextAsset systemListFile;
	public Transform planetPrefab;

	public virtual void PopulateSystem()
	{
		if(!systemListFile)	{	return;	}
	
		Hashtable planetList	= new Hashtable();
		
		Nameplate nameplate	= GetComponent<Nameplate>();
		
		if(PropertyListSerializer.LoadPlistFromText(systemListFile.text, planetList))
		{
			foreach(string planetName in planetList.Keys)
			{
				Transform planet = (Transform)Instantiate(planetPrefab, Vector3.zero, Quaternion.identity);
				
				planet.name	= planetName;
		
				planet.parent				= transform;
				// Positions are scaled down by 1000, so a parsed (5000, 0, 2000) becomes a local
				// position of (5, 0, 2).
				planet.localPosition	= PropertyListSerializer.Vector3FromString((string)planetList[planetName]) / 1000.0f;
				
				Nameplate nplate	=
					planet.GetComponent<Nameplate>();
				
				nplate.loadLevelName	= transform.name;
				nplate.zoomLevel	= 4;
			}
		}
		else
		{
			Debug.LogWarning("Could not load system list file " + systemListFile.name);
		}
	}
	
}
