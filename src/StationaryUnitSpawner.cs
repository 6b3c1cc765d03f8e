/*
 * Keeps one unit alive for this spawner, replacing it on each new spawn. With a profile set, the
 * unit is spawned once at Awake. Without one, a station unit is spawned each time the player
 * enters an area whose nameplate is a station, unless the player's mission history excludes it.
 * The unit gets the profile's override faction or the current sector's faction. It is placed at
 * the spawner or at a fixed position, registered as a target, and destroyed on a jump.
 */
using UnityEngine;

[System.Serializable]
public class StationaryUnitSpawner : MonoBehaviour {

	private CombatUnit unit;
	public UnitProfile profile;
	public Vector3 position = new Vector3(0, 0, 25000);

	public bool isSpawnpoint;

	public string[] excludeStationNames;
	public Mission[] excludeAfterMissions;

	public virtual void Awake() {
		// With a profile the spawner never subscribes, so it spawns only this once.
		if (profile) Spawn((Nameplate)null);
		else Zigfrak.Sub(ZigEvent.EnteredArea, gameObject);
	}

	public virtual void OnEvent(RegistrarEvent @event) {
		if (!profile && @event.eventName == ZigEvent.EnteredArea) Spawn(@event);
	}

	public virtual void Spawn(RegistrarEvent @event) {
		Nameplate plate = null;

		if (!profile) {
			if (!@event.obj1) return;

			var obj = @event.obj1 as GameObject;
			plate = obj.GetComponent<Nameplate>();
		}

		Spawn(plate);
	}

	private void Spawn(Nameplate plate) {
		// Any earlier unit is destroyed before its replacement is made.
		if (profile || (plate && plate.type==NameplateType.Station)) {
			if (unit) Destroy(unit.gameObject);

			string prefabName = null;
			string unitName = null;

			if (profile) {
				prefabName = profile.name;
				unitName = prefabName;
			}
			else if (plate) {
				if(plate.notAfterMission && Zigfrak.playerKC && Zigfrak.playerKC.missionHistory.ContainsKey(plate.notAfterMission.name)) {
					return;
				}

				// excludeStationNames and excludeAfterMissions are parallel arrays paired by
				// index.
				var index = System.Array.IndexOf(excludeStationNames, plate.name);
				if (Zigfrak.playerKC && index != -1
					&& Zigfrak.playerKC.missionHistory.ContainsKey(excludeAfterMissions[index].name)) {
					return;
				}

				prefabName = plate.spawnStation.name;
				unitName = plate.name;
			}

			unit = CombatUnit.Spawn(prefabName, false, 25, true);
			if (!unit) return;

			// set spawned unit faction equal to system faction
			if (unit.profile.overrideFaction != Faction.None) unit.SetFaction((int)unit.profile.overrideFaction);
			else {
				var sector = PositionManager.currentSystem.GetComponent<Sector>();
				unit.SetFaction((int)sector.faction);
			}

			unit.name = unitName;

			if (isSpawnpoint) {
				unit.transform.parent = transform;
				unit.transform.localPosition = Vector3.zero;
				unit.transform.localRotation = Quaternion.identity;
			}
			else unit.transform.position = position;

			TargetAcquire.AddTarget(unit.ta);

			// Only station spawns become the player's target, and the camera turns to them.
			if (!profile && Zigfrak.playerTA) {
				Zigfrak.playerTA.SetTarget(unit.transform);
				LookAtTarget.Look();
			}

			DestroyOnEvent.Register(unit.gameObject, ZigEvent.UsedJumpDrive, DestroyMethod.Destroy);
		}
	}

}
