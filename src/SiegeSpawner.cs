/*
 * Periodically offers the player a siege mission in the Nautilus galaxy. A coroutine polls every
 * eighth of the interval, and once the cooldown passes and no other mission is pending or running,
 * it picks a random sector and clones the Enforcer or Xenoid scenario aimed at it. It then puts
 * the clone's fixture in the player's inventory. The static currentOffering blocks further offers
 * while set.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class SiegeSpawner:MonoBehaviour {
	public Mission enforcerScenario;
	public Mission xenoidScenario;
	public float interval = 2400;
	public float nextOffering;
	public Mission requireMissionInHistory;
	
	public static Mission currentOffering;
	
	// Set timer.
	public void OnEnable() {
		StartCoroutine(SlowUpdate());
		// With the default interval of 2400, polls run every 300 seconds and the first offer can
		// come 1800 seconds after enabling.
		nextOffering = Time.time + interval * 0.75f;
	}
	
	// Only update once in a while.
	IEnumerator SlowUpdate() {
		while(true) {
			yield return new WaitForSeconds(interval * 0.125f);
			_SlowUpdate();
		}
	}
	
	void _SlowUpdate() {
		// Are we playing the current galaxy?
		if(Zigfrak.currentGalaxy != GalaxyName.Nautilus) return;
		
		// Too soon?
		if(Time.time < nextOffering) return;
		
		// Verify we can start a mission now.
		if(!Zigfrak.playerKC || currentOffering != null || PositionManager.currentSystem == null
			|| (requireMissionInHistory && !Zigfrak.playerKC.missionHistory.ContainsKey(requireMissionInHistory.name))
			|| Zigfrak.game.positionManager.IsJumping() || InventoryUI.GetPendingMission() != null || Mission.scenario != null) {
			return;
		}
		
		// Which victory are we announcing this time?
		bool victory = Random.value < 0.5;
		
		// Get all sectors.
		Sector sector = null;
		List<Sector> goodSectors = new List<Sector>();
		// A victory defends a Freerunner sector, otherwise the target is an Enforcer or Xenoid
		// sector to liberate; the current system is skipped.
		foreach(Sector candidate in FindObjectsOfType(typeof(Sector))) {
			sector = candidate;
			if(sector.name == PositionManager.currentSystem.name) continue;
			if(victory) {
				if(sector.faction != Faction.Freerunner) continue;
			} else {
				if(sector.faction != Faction.Enforcer && sector.faction != Faction.Xenoid) continue;
			}
			goodSectors.Add(sector);
		}
		// Without a matching sector other than the current one, try again at the next slow update.
		if(goodSectors.Count == 0) return;
		// Integer Random.Range excludes its upper bound, so the index stays valid.
		sector = goodSectors[Random.Range(0, goodSectors.Count)];
		goodSectors.Clear();
		goodSectors = null;
		
		// Announce battle!
		Faction enemyFaction = default(Faction);
		Mission template = null;
		string fieldReport = null;
		string pilotNotes = null;
		if(victory) {
			// Defense missions face Enforcers about a third of the time, Xenoids otherwise.
			enemyFaction = (Random.value < 0.333) ? Faction.Enforcer : Faction.Xenoid;
			fieldReport = "The "+ enemyFaction + " fleet is attempting to gain control of " + sector.name + ". Defeat their forces before the sector is lost!";
			pilotNotes = "Priority message from Freerunner Command:\n\n\"" + sector.name + " is under heavy assault by " + enemyFaction + " forces.\"\n\n\"All available pilots are ordered to join the defense fleet immediately.\"\n\n\"Failure to drive the enemy back will result in loss of the sector!\"";
			StatusConsole.Write(sector.name + " is under heavy " + enemyFaction + " attack!", Zigfrak.game.red);
		} else {
			enemyFaction = sector.faction;
			fieldReport = "Assist the Freerunner fleet in liberating " + sector.name + " from " + enemyFaction + " control.";
			pilotNotes = "Priority message from Freerunner Command:\n\n\"We're taking the fight to the " + enemyFaction + "s at " + sector.name + ".\"\n\n\"All able pilots are ordered to join up with our attack fleet.\"\n\n\"If successful, we will gain control of the sector and deal a crushing blow to the enemy!\"";
			StatusConsole.Write("The Freerunner fleet is attempting to liberate " + sector.name + ".", Zigfrak.game.green);
		}
		// Any enemy other than Enforcer uses the Xenoid template.
		if(enemyFaction == Faction.Enforcer) template = enforcerScenario;
		else template = xenoidScenario;
		
		// Create versions of the scenario and fixture.
		Mission scenario = (Mission)Instantiate(template);
		// Copying the name drops the clone suffix Instantiate adds.
		scenario.name = template.name;
		scenario.flavorText = pilotNotes;
		Item fixture = scenario.ItemReference();
		fixture.description = fieldReport;
		
		// Set scenario spawners to our sector.
		scenario.waypointNames = new string[]{sector.name};
		// The spawners are limited to the chosen sector, so units, prefabs and pickups appear only
		// there.
		foreach(UnitSpawner ns in scenario.GetComponents<UnitSpawner>()) ns.requireAreas = new string[]{sector.name};
		foreach(AreaPrefabSpawner ps in scenario.GetComponents<AreaPrefabSpawner>()) ps.requireAreas = new string[]{sector.name};
		foreach(AreaPickupSpawner ps in scenario.GetComponents<AreaPickupSpawner>()) ps.requireAreas = new string[]{sector.name};
		PositionManager.updateWaypoints = true; // Refresh (just in case we are at the current sector)
		
		// Success flips the sector to Freerunner, failure to the enemy.
		scenario.flipSectorName = sector.name;
		scenario.flipSectorToFaction = Faction.Freerunner;
		scenario.flipSectorToFactionOnFail = enemyFaction;
		
		// Add kit and fixture to inventory.
		if(!Zigfrak.playerInventory.AddItem(fixture)) {
			// A rejected fixture is destroyed and nextOffering stays put, so a later poll can
			// retry.
			Debug.LogWarning("Unable to add " +fixture.name+ " to player inventory.");
			Destroy(fixture.gameObject);
		} else {
			// Finish fixture setup.
			currentOffering = scenario;
			InventoryUI.SetInspectMission(scenario);
			// Only a successful offer waits a full interval.
			nextOffering = Time.time + interval;
		}
	}
}
