using System;
using UnityEngine;

/// <summary>
/// Sits on each star system of the galaxy: who controls it, and whether the player has found it.
/// The system's nameplates point at it (Nameplate.sector).
/// </summary>
[Serializable]
public class Sector : MonoBehaviour
{
	public Faction faction;
	public bool discovered;
	public Transform cameraPrefab; // the system's background, spawned behind it on arrival
	public bool homeFactionOnly; // skirmishes here draw only on the controlling faction

	public virtual void SetFaction(Faction newFaction)
	{
		faction = newFaction;
		// The map cards keep their "Sector Control" line once made; clearing it shows the new owner.
		foreach (Nameplate plate in GetComponentsInChildren<Nameplate>()) plate.factionLabel = string.Empty;
	}

	/// <summary>
	/// Hands the system the player is in to the faction.
	/// </summary>
	public static void FlipCurrentSector(Faction newFaction)
	{
		if (!PositionManager.currentSystem) return;
		Sector sector = PositionManager.currentSystem.GetComponent<Sector>();
		if (sector) sector.SetFaction(newFaction);
	}

	public static void FlipNamedSector(string sectorName, Faction newFaction)
	{
		foreach (Sector sector in FindObjectsOfType(typeof(Sector)))
		{
			if (sector.name == sectorName) sector.SetFaction(newFaction);
		}
	}
}
