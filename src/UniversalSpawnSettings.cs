/// <summary>
/// Holds static spawn helpers shared by spawners: an area gate, container creation, random
/// placement around the player or camera, and spacing and despawn tests. GetCenter supplies the
/// reference point for the placement and distance checks, and minDistance and maxDistance bound the
/// spawn shell that RandomPosition, CanSpawnHere and ShouldDespawn all use.
/// </summary>
[System.Serializable]
public class UniversalSpawnSettings : UnityEngine.MonoBehaviour {
    public UniversalSpawnSettings() {
    }
    public static float minDistance = 25000f;
    public static float maxDistance = 100000f;
    public static bool InRequiredArea(string[] requireAreas) {
        bool inArea = true;
        string location;
        // A null or empty area list always passes; otherwise the current location must match one
        // entry exactly.
        if (requireAreas != null && requireAreas.Length > 0) {
            inArea = false;
            location = null;
            // The location is the position manager's last target, or else the name saved in
            // PlayerPrefs for the current save slot; with neither, no area can match.
            if (PositionManager.current.lastTarget != null) location = PositionManager.current.lastTarget.name; else if (UnityEngine.PlayerPrefs.HasKey(("player." + Zigfrak.currentSlot) + ".location")) location = UnityEngine.PlayerPrefs.GetString(("player." + Zigfrak.currentSlot) + ".location");
            foreach (string area in requireAreas) if (area == location) {
                inArea = true;
                break;
            }
        }
        return inArea;
    }
    public static UnityEngine.GameObject MakeChildContainer(string containerName, string[] requireAreas, bool addDespawner) {
        if (Zigfrak.game == null || PositionManager.currentSystem == null)
            return null;

        if (!InRequiredArea(requireAreas)) return null;
        // An existing object with the same name anywhere in the scene is returned as the
        // container, and addDespawner is then not applied to it.
        UnityEngine.GameObject container = UnityEngine.GameObject.Find(containerName);
        if (container != null) {
            return container;
        }

        UnityEngine.GameObject system = UnityEngine.GameObject.Find("System");
        if (system == null) return null;
        container = new UnityEngine.GameObject();
        container.name = containerName;
        container.transform.parent = system.transform;
        if (addDespawner) container.AddComponent<OrphanedUnitDespawner>();
        return container;
    }
    /// <summary>
    /// Uses the remainder, which keeps the sign of the input, so each axis rounds toward zero: with
    /// radius 1000, an x of 2600 becomes 2000 and -2600 becomes -2000.
    /// </summary>
    public static UnityEngine.Vector3 QuantizePosition(UnityEngine.Vector3 position, float radius) => new UnityEngine.Vector3(position.x - position.x % radius, position.y - position.y % radius, position.z - position.z % radius);
    public static UnityEngine.Quaternion OrbitalRotation(UnityEngine.Vector3 position) {
        PositionManager positionManager = Zigfrak.game.positionManager;
        Nameplate nameplate = positionManager.lastTarget.GetComponent<Nameplate>();
        UnityEngine.Vector3 direction;
        direction = default(UnityEngine.Vector3);
        UnityEngine.Quaternion rotation;
        rotation = default(UnityEngine.Quaternion);
        // Stations lend their own rotation; other targets face from the target toward the galaxy
        // camera and are then tilted by -90 degrees about the X axis.
        if (nameplate.type == NameplateType.Station) {
            UnityEngine.GameObject station = UnityEngine.GameObject.Find(positionManager.lastTarget.name);
            if (station != null) rotation = station.transform.rotation; else rotation = UnityEngine.Quaternion.identity;
        } else {
            direction = positionManager.galaxyCamera.position - positionManager.lastTarget.position;
            rotation = UnityEngine.Quaternion.LookRotation(direction);
            float tilt = rotation.eulerAngles.x - 90;
            UnityEngine.Vector3 euler = rotation.eulerAngles;
            euler.x = tilt;
            rotation.eulerAngles = euler;
        }
        return rotation;
    }
    public static UnityEngine.Vector3 RandomPosition() {
        UnityEngine.Transform center = GetCenter();
        UnityEngine.Vector3 origin;
        origin = default(UnityEngine.Vector3);
        if (center != null) origin = center.position;
        // onUnitSphere gives a unit direction, so points fall between minDistance and maxDistance.
        UnityEngine.Vector3 offset = UnityEngine.Random.onUnitSphere * UnityEngine.Random.Range(minDistance, maxDistance);
        return offset + origin;
    }
    public static bool CanSpawnHere(UnityEngine.Vector3 position, float radius) {
        // Spawning is refused during a jump or while the player is docked at a station.
        if (Zigfrak.game != null && Zigfrak.game.positionManager.IsJumping()) return false;
        if (Zigfrak.game != null && Zigfrak.playerDock.dockingState == DockingState.Docked && Zigfrak.playerDock.targetDock.isStation) return false;
        UnityEngine.Transform center = GetCenter();
        if (center == null) return false;
        // Allows up to maxDistance plus radius from the center, because RandomPosition may place a
        // point at maxDistance.
        if (!(UnityEngine.Vector3.Distance(center.position, position) <= maxDistance + radius)) return false;
        // Tests only layers the main camera renders and ignores the center's own collider; any
        // other collider within radius blocks the spawn.
        UnityEngine.Collider[] colliders = UnityEngine.Physics.OverlapSphere(position, radius, Zigfrak.game.mainCamera.cullingMask);
        foreach (UnityEngine.Collider collider in colliders) {
            if (collider.transform == center)
                continue;
            return false;
        }
        return true;
    }
    public static bool ShouldDespawn(UnityEngine.Vector3 position) {
        int result;
        // Never despawns during a cutscene, always despawns during a jump or when there is no
        // center, and otherwise removes only units behind the camera that are more than 1.25 times
        // maxDistance away, which is 125000 with the defaults.
        if (CutScene.current != null) result = 0; else if (Zigfrak.game != null && Zigfrak.game.positionManager.IsJumping()) result = 1; else {
            UnityEngine.Transform center = GetCenter();
            if (center == null) result = 1; else result = Zigfrak.game.mainCamera.WorldToScreenPoint(position).z <= 0 ? UnityEngine.Vector3.Distance(center.position, position) <= maxDistance * 1.25f ? 0 : 1 : 0;
        }
        return result != 0;
    }
    /// <summary>
    /// Excludes a mission that the player holds as an inventory item, or that is non-repeatable and
    /// already in the mission history.
    /// </summary>
    public static bool ExcludeDueToMission(Mission mission) => mission != null && ((!mission.isRepeatable && Zigfrak.playerKC.missionHistory.ContainsKey(mission.name)) || Zigfrak.playerInventory.GetItem(mission.name) != null);
    public static UnityEngine.Transform GetCenter() {
        // Centers on the player, falling back to the main camera, and returns null only when
        // neither is available.
        UnityEngine.Transform center = Zigfrak.player;
        if (center == null) {
            if (Zigfrak.game == null) {
                return null;
            }
            center = Zigfrak.game.mainCamera.transform;
        }
        return center != null ? center : null;
    }
}
