/*
 * Tracks where the player is in three nested coordinate layers and drives the map UI and the jump
 * sequence between areas. The layers are the camera rig's local position, a system sector scaled
 * by systemScale, and a galaxy sector scaled by galaxyScale, and they place the system and galaxy
 * cameras. A jump is requested either from an OnGUI click (SetJumpTarget plus SaveStartVars) or
 * from the static JumpToTarget, which ends in doJump being set. LateUpdate then starts the flight,
 * calls Jump() on a later frame to compute the new sectors, and lets HandleLocalBounds and
 * HandleSystemBounds unload and additively load the system scene. After that it spawns nameplate
 * prefabs, and on arrival it places the player, records discovery and saves. The static current,
 * areaIndex, lastSystem and loadingMap are shared with the static jump helpers, so Awake must run
 * before any of them.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

[System.Serializable]
public class PositionManager : MonoBehaviour
{
	/// <summary>
	/// Ratio between system-space and galaxy-space units: system camera positions are divided by it
	/// to get galaxy positions, and nameplate local positions are multiplied by it to get
	/// system-space positions.
	/// </summary>
	public static float galaxyScale = 1000f;
	     /// <summary>
	     /// Half-width of a local sector. Once the rig passes plus or minus this value on an axis,
	     /// HandleLocalBounds moves to the next sector and shifts the world back by this amount.
	     /// </summary>
	     float       systemScale  = 100000.0f;
	     float       viewDistance = 1000000.0f;
	     Vector3     pos;
	public Vector3   systemSector;
	     Vector3     nextSystemSector;
	/// <summary>
	/// These three tables have seven entries each and are indexed by zoomLevel, so zoomLevel must
	/// stay within 0 to 6. LateUpdate eases the map camera toward them, and UpdateJumpTargets
	/// derives its search radius from orthoSizes.
	/// </summary>
	public static float[] orthoSizes = new float[] {  35000f,  15000f,   7000f,  2500f,   1.75f,   .200f,    .04f };
	public static float[] fovs       = new float[] {     110f,    100f,     90f,    80f,     60f,     30f,      15f };
	public static float[] distances  = new float[] {  16000f,  12000f,   8000f,  4000f,   1250f,    600f,     300f };

	public Vector3   galaxySector;
	     Vector3     nextGalaxySector;

	     /// <summary>
	     /// jumpTarget is the current selection. tempTarget is captured when a flight starts, so
	     /// clearing jumpTarget on arrival does not lose the destination.
	     /// </summary>
	     Transform   jumpTarget;
	     Transform   tempTarget;   // target that will be jumped to

	     Nameplate[] jumpTargets;
	public bool      doRefreshTargets;
	     bool        updateNameplates;

	/// <summary>
	/// doJump is a request consumed by LateUpdate. It starts true, so the first idle frame of
	/// LateUpdate processes a request. Once a flight begins, _doJump makes a later frame call
	/// Jump().
	/// </summary>
	public bool      doJump = true;
	     bool        _doJump;
	     /// <summary>
	     /// Time.time at which the current flight began. IsJumping treats zero as never having
	     /// jumped.
	     /// </summary>
	     float       jumpTime;

	private Vector3     startPos;
	private Quaternion  startRot;
	public float        travelTime = .5f;
	private Vector3     startSector;
	private Vector3     startGalaxySector;
	private float       startRotTime;

	     /// <summary>
	     /// Snapshot of the map camera taken by SaveStartVars. LateUpdate eases from these values
	     /// toward the zoom tables over 0.25 seconds, counted from startPanTime.
	     /// </summary>
	     float       startOrthoSize = 5000.0f;
	     float       startFOV       = 90.0f;
	     float       startDistance  = 5000.0f;
	     float       startYPos      = 15000.0f;
	     Vector3     startSystemMapPos;
	     Vector3     startGalaxyMapPos;
	     Quaternion  startSystemMapRot;
	     Quaternion  startGalaxyMapRot;
	     float       startPanTime;

	     float       rotVelocity;

	     CameraController controller;
	     /// <summary>
	     /// Set by Jump() and consumed once by the arrival branch of LateUpdate after the flight
	     /// time has elapsed.
	     /// </summary>
	     bool        arrived;

	/// <summary>
	/// Compared against Nameplate.Distance(). Targets beyond it are drawn red, and a jump that is
	/// not free fails with an out-of-range message.
	/// </summary>
	public float     jumpRange = 5000000;
	/// <summary>
	/// Per-nameplate-name table of extra info lines. DrawPlateInfo creates an empty entry on first
	/// sight and lists whatever key/value pairs it holds.
	/// </summary>
	private static Dictionary<string, Dictionary<string, string>> descriptions = new Dictionary<string, Dictionary<string, string>> ();

	public Transform mainCamera;
	public Transform systemCamera;
	public Transform systemBgCamera;
	public Transform galaxyCamera;
	public Transform fuzzyCamera;
	public Transform systemMapCamera;
	public Transform galaxyMapCamera;
	public Transform galaxyMapBgCamera;
	
	     Transform directionalLight;

	     /// <summary>
	     /// Jump() sets hide and load when the destination's sector differs from lastSystem.
	     /// LateUpdate performs the hide, HandleSystemBounds the load, and the arrival branch sets
	     /// show.
	     /// </summary>
	     bool        shouldLoadLevel;
	     bool        shouldHideLevel;
	     bool        shouldShowLevel;
	public GameObject scene;
	public static GameObject galaxy;

	public GUISkin   mySkin;
	public Nameplate plate;
	     float       plateDistance;
	     string      plateDistanceString;

	         Nameplate thisPlate;

	public FadeInOut fader;

	public bool      showMap;
	     Vector3     mapPos;
	public int       zoomLevel;

	/// <summary>
	/// Read through LookupJumpTarget with lowercased keys, and cleared by JumpToGalaxy before a new
	/// galaxy loads.
	/// </summary>
	public static Dictionary<string, Transform> areaIndex = new Dictionary<string, Transform>();
	public static Transform currentSystem;
	public static Transform currentPlanet;
	public static Transform lastSystem;
	public        Transform lastTarget;
		
	KillCount playerKC;

	public Transform mapPlane;
	public Texture2D discoveryUnmask;
	public Transform undiscoveredMarker;

	/// <summary>
	/// loadingMap stays true while an additive level load is in progress, and both bounds handlers
	/// return early while it does.
	/// </summary>
	public static AsyncOperation async;
	/// <summary>
	/// While true, the next flight skips the range check, the jump-drive event and the exit event.
	/// JumpToPoint sets it.
	/// </summary>
	public bool skipConsumption = true;
	public static bool loadingMap;
	public Cubemap reflectionCubemap;

	     /// <summary>
	     /// Set once a system level has finished loading. The next LateUpdate spawns the prefabs
	     /// and ends that frame early.
	     /// </summary>
	     bool             doSpawnPrefabs;
	     /// <summary>
	     /// Jump targets are refreshed in two frames: UpdateJumpTargets fills tmpHits, then
	     /// UpdateJumpTargetNameplates filters those hits into tmpList and publishes them as
	     /// jumpTargets.
	     /// </summary>
	     List<Nameplate>  tmpList = new List<Nameplate>();
	     Collider[]       tmpHits;
	     bool             refreshMap;
	/// <summary>
	/// Assigned in Awake. JumpToTarget, JumpToGalaxy, JumpToPoint and DelayedRefresh all act
	/// through it.
	/// </summary>
	public static PositionManager current;
	public static bool    updateWaypoints;
	/// <summary>
	/// Keys of discovered areas ordered by CompareMostVisited, rebuilt on every DiscoverArea call.
	/// </summary>
	public List<string>   areaHotlist = new List<string>();
	public static bool    madeFirstJump;
	public Transform[]    sectorMarkers;

	/// <summary>
	/// madeFirstJump is static and would otherwise keep its value from an earlier instance, so it
	/// is reset here along with publishing this instance as current.
	/// </summary>
	public virtual void Awake() {
		madeFirstJump = false;
		current = this;
	}

	public virtual void Start () {
		// Matching the pending sectors to the current ones means HandleLocalBounds sees no pending
		// crossing on the first frame.
		this.nextSystemSector   = this.systemSector;
		this.nextGalaxySector = this.galaxySector;

		this.fader = mainCamera.GetComponent<FadeInOut>();
		if(!galaxy) galaxy = GameObject.Find ("Galaxy");
	}

	/// <summary>
	/// The lookup ignores case by lowering the name first, so "Alpha" and "alpha" find the same
	/// entry. An unknown name returns null.
	/// </summary>
	public virtual Transform LookupJumpTarget(string targetName) {
		string key = targetName.ToLower();
		if(!areaIndex.ContainsKey(key)) {
			return null;
		}
		
		return areaIndex[key];
	}
	
	/// <summary>
	/// Considers only spawners whose name starts with the key. It returns the first faction key the
	/// first matching spawner reports at the area's x/z, both truncated to int, and Faction.None if
	/// nothing reports one.
	/// </summary>
	public virtual Faction FactionForArea(Transform area) {
		const string key = "__Defensive Unit Spawner";

		foreach(SplatUnitSpawner spawner in SplatUnitSpawner.allSpawners) {
			if(spawner.name.Substring(0, key.Length) != key) continue;

			Dictionary<Faction, bool> factions = spawner.FactionsForPosition((int) area.position.x, (int) area.position.z);
			foreach(Faction faction in factions.Keys) return faction;
		}
		return Faction.None;
	}


	/// <summary>
	/// Collects the union of factions from every spawner, with no name filter. The dictionary
	/// serves as a set, so a faction reported twice appears once.
	/// </summary>
	public virtual Dictionary<Faction, bool> FactionsForArea(Transform area) {
		Dictionary<Faction, bool> returnValue = new Dictionary<Faction, bool>();

		foreach(SplatUnitSpawner spawner in SplatUnitSpawner.allSpawners) {
			Dictionary<Faction, bool> factions = spawner.FactionsForPosition((int) area.position.x, (int) area.position.z);
			foreach(Faction faction in factions.Keys) returnValue[faction] = true;
		}
		return returnValue;
	}
	
	/// <summary>
	/// Keeps the smallest Reputation value among the factions, starting from Friendly. An empty
	/// dictionary therefore yields Friendly.
	/// </summary>
	public virtual Reputation ReputationFromFactions(Dictionary<Faction, bool> factions) {
		Reputation returnValue = Reputation.Friendly;
		foreach(Faction faction in factions.Keys) {
			Reputation reputation = Zigfrak.playerTA.ReputationForFaction(faction);
			if(reputation < returnValue) returnValue = reputation;
		}
		return returnValue;
	}
	
	/// <summary>
	/// Writes the sector owner in green for Friendly, red for Hated and white otherwise. The
	/// reputation tag is left off for Faction.None.
	/// </summary>
	public virtual void DisplayAreaFaction(Nameplate thisPlate) {
		if(!thisPlate || !thisPlate.sector) return;
		
		Faction faction = thisPlate.sector.faction;
		Color col = new Color();
		
		Reputation reputation =  Zigfrak.playerTA.ReputationForFaction(faction);

		switch(reputation) {
			case Reputation.Friendly: col = Color.green; break;
			case Reputation.Hated: col = Color.red; break;
			default: col = Color.white; break;
		}
		
		if(thisPlate.sector.faction == Faction.None)
			SubtitleConsole.Write("Sector Control: " + thisPlate.sector.faction, col);
		else
			SubtitleConsole.Write("Sector Control: " + thisPlate.sector.faction + " [" + reputation + "]", col);
	}

	/// <summary>
	/// Keys have the form "galaxy/area". Only keys whose first part equals the current galaxy's
	/// string form are unmasked, and an area name missing from areaIndex only logs a warning.
	/// </summary>
	public virtual void UnmaskKnownAreas() {
		foreach(string name in playerKC.discoveredAreas.Keys) {
			if(!playerKC.discoveredAreas.ContainsKey(name)) continue;

			string[] components = System.Text.RegularExpressions.Regex.Split(name, "/");
			   if(components[0] != Zigfrak.currentGalaxy + "") continue;			
			Transform area = LookupJumpTarget(components[1]);
			if(area) UnmaskArea(area);
			else Debug.LogWarning("Could not find area " + components[1] + " in galaxy " + components[0]);
		}
	}
	
	/// <summary>
	/// Sorts by visit count in descending order and breaks ties by name. For example, a=3 and b=5
	/// gives 5.CompareTo(3) &gt; 0, so b comes first.
	/// </summary>
	public virtual int CompareMostVisited(string a, string b) {
		int aValue = playerKC.discoveredAreas[a];
		int bValue = playerKC.discoveredAreas[b];
		
		if(aValue != bValue) return bValue.CompareTo(aValue);
		return a.CompareTo(b);
	}

	/// <summary>
	/// Remove followed by Add moves a revisited key to the end, so mostRecentAreas keeps the newest
	/// last. With six entries, GetRange(1, 5) keeps the latest five.
	/// </summary>
	public virtual void DiscoverArea(Transform area) {
		const float mostRecentLimit = 5;
		string key = Zigfrak.currentGalaxy + "/" + area.name;
		
		playerKC.mostRecentAreas.Remove(key);
		playerKC.mostRecentAreas.Add(key);
		if(playerKC.mostRecentAreas.Count > mostRecentLimit) playerKC.mostRecentAreas = playerKC.mostRecentAreas.GetRange(playerKC.mostRecentAreas.Count - (int) mostRecentLimit, (int) mostRecentLimit);
		
		// A repeat visit only increments the count. A first visit sets it to 1, unmasks the
		// sector, awards 0.5% of xpForLevel (for example, 20000 gives 100 XP) and throws
		// DiscoveredArea.
		if(playerKC.discoveredAreas.ContainsKey(key)) {
			playerKC.discoveredAreas[key]++;
		} else {
			playerKC.discoveredAreas[key] = 1;
			UnmaskArea(area);
			
			int exp = (int) (playerKC.xpForLevel * 0.005f);
			KillCount.squelchConsole = true;
			playerKC.AddMetric(Metric.Experience, exp);
			SubtitleConsole.Write("Discovered: " + area.name, Zigfrak.game.orange);
			StatusConsole.Write("Discovered: " + area.name + " (+" + exp + " XP)");
			
			Zigfrak.Throw (ZigEvent.DiscoveredArea, area.gameObject, null);
		}
		
		areaHotlist.Clear();
		foreach(string hotName in playerKC.discoveredAreas.Keys) areaHotlist.Add(hotName);
		areaHotlist.Sort(CompareMostVisited);
	}

	/// <summary>
	/// The Sector is the area's nameplate's: the star's own, or its parent star's. Discovery happens
	/// once per sector.
	/// </summary>
	public virtual void UnmaskArea(Transform area) {
		Sector areaSector = area.GetComponent<Nameplate>().sector;
		// An already discovered sector returns here, so repeated calls change nothing.
		if(areaSector.discovered) return;
		
		areaSector.discovered = true;
		areaSector.SetFaction(areaSector.faction);
	}

	/// <summary>
	/// Snapshots the map camera and rig and restarts both the pan and rotation timers, so
	/// LateUpdate eases from the current view toward the new zoom and target. It also schedules
	/// DelayedRefresh, which requests a jump-target refresh three frames later.
	/// </summary>
	public virtual void SaveStartVars() {
		startOrthoSize  = galaxyMapCamera.camera.orthographicSize;
		startFOV        = galaxyMapCamera.camera.fieldOfView;
		startDistance   = galaxyMapCamera.localPosition.y;
		startPanTime    = Time.time;
		startPos        = controller.transform.position;

		startGalaxyMapRot = galaxyMapCamera.rotation;
		startSystemMapRot  = systemMapCamera.rotation;
		startGalaxyMapPos = galaxyMapCamera.parent.position;
		startSystemMapPos = systemMapCamera.position;

		startRotTime    = Time.time;
		
		StartCoroutine(DelayedRefresh());
	}

	public virtual void OnGUI() {
		if(!showMap) return;
		GUI.skin = mySkin;

		bool jumping = IsJumping();

		// At zoom level 0 the target marker follows the target's projected position. At other
		// levels the map is centred on the target, so the marker is drawn at screen centre.
		if(jumpTarget) {
			Rect r = new Rect();
			if(zoomLevel == 0) {
				Vector3 closingsWP = galaxyMapCamera.camera.WorldToScreenPoint(jumpTarget.position);
				r = new Rect(closingsWP.x - 128, Screen.height - closingsWP.y - 128, 256, 256);
			}
			else
				r = new Rect(Screen.width * 0.5f - 128, Screen.height * 0.5f - 128, 256, 256);
			GUI.Label(r, Zigfrak.game.waypointTexture, "Small");
		}
		
		// Jump waypoints
		float waypointSize = 128;
		float halfWaypointSize = waypointSize * 0.5f;
		// These tables are keyed by waypoint name. When several missions share a waypoint, only
		// the first draws a button, and the labels stack 12 px apart with a running number. For
		// example, two missions give "(1) A" at offset 18 and "(2) B" at offset 30.
		Dictionary<string, bool> waypointDone = new Dictionary<string, bool>();
		Dictionary<string, int> waypointCount = new Dictionary<string, int>();
		Dictionary<string, int> waypointLines = new Dictionary<string, int>();
		// Iterating over a copy keeps the loop valid even if the inventory's mission list changes
		// while a click is handled.
		List<Mission> missions = new List<Mission>(Zigfrak.playerInventory.missions);
		foreach(Mission mission in missions) {
			if(mission && mission.waypoints!=null) for(int i=0, j=mission.waypoints.Length; i<j; i++) {
				if(!mission.waypoints[i]) continue;
				// WorldToScreenPoint counts y from the bottom while GUI rects count from the top,
				// which is why every rect uses Screen.height minus y.
				Vector3 dot = galaxyMapCamera.camera.WorldToScreenPoint(mission.waypoints[i].position);
				bool done = waypointDone.ContainsKey(mission.waypoints[i].name) ? waypointDone[mission.waypoints[i].name] : false;
				int line  = waypointLines.ContainsKey(mission.waypoints[i].name) ? waypointLines[mission.waypoints[i].name] : 0;
				int count = waypointCount.ContainsKey(mission.waypoints[i].name) ? waypointCount[mission.waypoints[i].name] : 1;

				if(!done) {
					if(GUI.Button(new Rect(dot.x - halfWaypointSize, Screen.height - dot.y - halfWaypointSize, waypointSize, waypointSize), Zigfrak.game.waypointTexture, "Label")) {
						SetJumpTarget(mission.waypoints[i]);
						SaveStartVars();
					}
					waypointDone[mission.waypoints[i].name] = true;
				}

				string waypointLabel = "(" + count + ") " + mission.displayName;
				// The black label one pixel lower and to the right acts as a drop shadow under the
				// orange one.
				GUI.color = Color.black;
				GUI.Label(new Rect(dot.x - 74, Screen.height - dot.y + 19 + line, 150, 14), waypointLabel, "Small");
				GUI.color = Zigfrak.game.orange;
				GUI.Label(new Rect(dot.x - 75, Screen.height - dot.y + 18 + line, 150, 14), waypointLabel, "Small");
				waypointLines[mission.waypoints[i].name] = line + 12;
				waypointCount[mission.waypoints[i].name] = count + 1;
				GUI.color = Color.white;
			
			}
		}
		missions.Clear();
		missions = null;

		// Draw any jump targets nearby
		if(jumpTargets != null) {
			for (int i=0, j=jumpTargets.Length; i<j; i++) {
				if(!jumpTargets[i]) continue;
				// Nameplates that belong to a deeper zoom level than the current one are not
				// drawn.
				if(jumpTargets[i].zoomLevel > zoomLevel) continue;
				
				Transform target = jumpTargets[i].transform;
				string undiscovered = "";
				bool discovered = false;
				string desc = Zigfrak.currentGalaxy + "/" + jumpTargets[i].name;
				
				if(playerKC.discoveredAreas.ContainsKey(desc)) discovered = true;
				float targetDist = jumpTargets[i].Distance();

				// Undiscovered targets beyond jump range are hidden, except those at zoom level 0,
				// which always show.
				if(!discovered && targetDist > jumpRange && jumpTargets[i].zoomLevel != 0) {
					continue;
				}
				
				Vector3 dot = TargetAcquire.GetScreenPosition(target, galaxyMapCamera.camera);
				if(!discovered) undiscovered = "[Undiscovered]";

				GUI.contentColor = Color.black;
				// Multiplying a Color scales alpha too, so this shadow is 75% black at 0.75 alpha.
				GUI.contentColor = GUI.contentColor * 0.75f;
				GUI.Label(new Rect(dot.x - 49, Screen.height - dot.y - 11, 100, 20), target.name, "Small");
				GUI.contentColor = Color.white;
				
				float dist = TravelTimeForDistance(targetDist);
				// Colours: the last system is green and out of range is red. Otherwise the colour
				// goes from green to yellow over the first half of the range and from yellow to
				// orange over the second. For example, p = 0.75 gives Lerp(yellow, orange, 0.5).
				if(target == lastSystem) GUI.contentColor = Zigfrak.game.green;
				else if(targetDist > jumpRange) GUI.contentColor = Zigfrak.game.red;
				else {
					float p = targetDist / (jumpRange - 0);
					if(p < 0.5f) GUI.contentColor = Color.Lerp(Zigfrak.game.green, Zigfrak.game.yellow, p * 2);
					else        GUI.contentColor = Color.Lerp(Zigfrak.game.yellow, Zigfrak.game.orange, p * 2 - 1);
				}
				
				
				// The clickable button sits one pixel up and left of the shadow label drawn above.
				if(GUI.Button(new Rect(dot.x - 50, Screen.height - dot.y - 12, 100, 20), target.name, "Small")) {
					SetJumpTarget(target);
					SaveStartVars();
				}
			}
			
			// The player marker is drawn at mapPos, which SetMapPosition recomputes every map
			// frame in LateUpdate.
			GUI.contentColor = Color.green;
			GUI.Label(new Rect(mapPos.x - 96, Screen.height - mapPos.y - 96, 192, 192), Zigfrak.game.waypointTexture, "Small");
			GUI.contentColor = Color.white;
			
			GUI.contentColor = new Color(1f, 1f, 1f, 0.5f);
			GUI.Label(new Rect(mapPos.x - 64, Screen.height - mapPos.y - 64, 128, 128), Zigfrak.playerUnit.thumbnail, "Small");
			GUI.contentColor = Color.green;
			GUI.Label(new Rect(mapPos.x - 28, Screen.height - mapPos.y - 32, 56, 25), Zigfrak.playerName, "Small");
			GUI.contentColor = Color.white;
		}
		
		// Jump Target Info card
		if(plate) DrawPlateInfo(plate);
		GUI.depth = 100;
	}
	
	/// <summary>
	/// Draws an arrow texture beside the objective's screen point, then a 240×200 card with a 32 px
	/// title bar. The remaining body is laid out with GUILayout inside that area.
	/// </summary>
	public virtual void DrawPlateInfo(Nameplate thisPlate) {
		Dictionary<string, string> description = null;
		if(descriptions.ContainsKey(thisPlate.name)) description = descriptions[thisPlate.name];
		else {
			description = new Dictionary<string, string>();
			descriptions[thisPlate.name] = description;
		}
		
		string title = thisPlate.type + ": " + thisPlate.name;
		   // Uses the same order as LateUpdate's choice of plate: the pending target first, then
		   // the last one arrived at.
		   Transform objective = (jumpTarget) ? jumpTarget : lastTarget;
		
		Vector3 selectUL = TargetAcquire.GetScreenPosition(objective, galaxyMapCamera.camera);
		selectUL.y += 54;
		GUI.DrawTexture(new Rect(selectUL.x, Screen.height - selectUL.y, 128, 54), Zigfrak.game.mapArrow);
		selectUL.x += 128;
		Rect infoWindow = new Rect(selectUL.x, Screen.height - selectUL.y, 240, 200);
		Color backgroundColor = GUI.backgroundColor;
		backgroundColor.a = 0.875f;
		GUI.backgroundColor = backgroundColor;
		GUI.Box(infoWindow, "", "Window");
		// The ScrollView box is drawn 18 px wider and the width is then restored, so the layout
		// area still matches the window.
		infoWindow.width += 18;
		GUI.Box(infoWindow, "", "ScrollView");
		infoWindow.width -= 18;
		GUI.Box(new Rect(infoWindow.x, infoWindow.y, infoWindow.width, 32), title, "Window");
		infoWindow.height -= 32;
		infoWindow.y      += 32;
		backgroundColor = GUI.backgroundColor;
		backgroundColor.a = 1;
		GUI.backgroundColor = backgroundColor;
		GUILayout.BeginArea(infoWindow);
		
		float targetDist = thisPlate.Distance();
		string distString = thisPlate.DistanceString(targetDist);
		float distField = TravelTimeForDistance(targetDist);
		string drive = null;
		float travelMinutes = distField * 100;
		string driveWarning = null;
		// Uses the same range colour scheme as the map labels. Appending to a null string yields
		// just the message.
		if(targetDist > jumpRange) {
			GUI.contentColor = Zigfrak.game.red;
			driveWarning += "Out of jump range";
		} else {
			float p = targetDist / (jumpRange - 0);
			if(p < 0.5f) GUI.contentColor = Color.Lerp(Zigfrak.game.green, Zigfrak.game.yellow, p * 2);
			else         GUI.contentColor = Color.Lerp(Zigfrak.game.yellow, Zigfrak.game.orange, p * 2 - 1);
			driveWarning += "Stable Jump";
		}
		
		GUILayout.Label(driveWarning, "Message");
		GUI.contentColor = Color.white;
		
		Reputation reputation =  Zigfrak.playerTA.ReputationForFaction(thisPlate.sector.faction);
		
		// The faction label is built once and cached on the nameplate, so later reputation changes
		// are not reflected until the label is emptied again.
		if(thisPlate.factionLabel == "") {
			if(thisPlate.sector.faction == Faction.None) thisPlate.factionLabel = "Sector Control: " + thisPlate.sector.faction;
			else    thisPlate.factionLabel = "Sector Control: " + thisPlate.sector.faction + " [" + reputation + "]";
		}
		
		GUILayout.Label("Distance: " + distString + " (" + InventoryUI.TimeRemainingLabel(distField) + ")", "Message");
		
		foreach(string key in description.Keys) GUILayout.Label(key + ": " + description[key], "Message");
		GUILayout.FlexibleSpace();
		
		string areaKey = Zigfrak.currentGalaxy + "/" + thisPlate.name;
		// An "Undiscovered" line is added when the "galaxy/name" key is absent from
		// discoveredAreas.
		if(!playerKC.discoveredAreas.ContainsKey(areaKey)) {
			GUI.contentColor = Color.white * 0.75f;
			GUILayout.Label("Undiscovered", "Message");
			GUI.contentColor = Color.white;
		}
		switch(reputation) {
			case Reputation.Friendly: GUI.color = Color.green; break;
			case Reputation.Hated: GUI.color = Color.red; break;
			default: GUI.color = Color.white; break;
		}
						
		GUILayout.Label(thisPlate.factionLabel, "Message");
		GUILayout.Space(2);
		GUI.color = Color.white;
		GUILayout.EndArea();
	}
	
	/// <summary>
	/// The player's galaxy-space point is the current system's position plus the system camera
	/// position divided by galaxyScale. For example, (5000,0,0) adds 5 units before the point is
	/// projected to the screen.
	/// </summary>
	public virtual void SetMapPosition() {
		if(!currentSystem) return;
		mapPos = galaxyMapCamera.camera.WorldToScreenPoint(currentSystem.position + systemCamera.position / galaxyScale);
	}
	
	/// <summary>
	/// WaitForSeconds runs on scaled time, so this only proceeds while the game is not paused,
	/// matching the timeScale check in LateUpdate.
	/// </summary>
	IEnumerator UpdateWaypoints() {
		yield return new WaitForSeconds(1.25f);
		Zigfrak.ThrowDelayed(ZigEvent.ShouldUpdateWaypoints, this.gameObject, null);
	}
	
	/// <summary>
	/// Each frame runs map and camera upkeep and then exactly one of four branches: show the level,
	/// hide it, call Jump(), or the idle branch. The idle branch starts requested flights, animates
	/// travel, handles arrival, checks sector bounds and updates the sun.
	/// </summary>
	public virtual void LateUpdate () {
		if(!Zigfrak.game) return;
		
		// Make sure the camera is not jumping while we are
		if(showMap && controller.cameraMode == CameraMode.Cinema) showMap = false; 
		
		if(updateWaypoints && Zigfrak.started && Time.timeScale > 0) {
			updateWaypoints = false;
			StartCoroutine(UpdateWaypoints());
		}
		
		// Spawning ends the frame early, so the camera, jump and bounds logic wait until the next
		// LateUpdate.
		if(doSpawnPrefabs && this.scene != null) {
			doSpawnPrefabs = false;
			
			{
				Sector s = currentSystem.GetComponent<Sector>();
				if(s && s.cameraPrefab) {
					// Spawned objects are parented under scene, so they are destroyed together
					// with it when the next system loads.
					Transform background = (Transform)Object.Instantiate(s.cameraPrefab);
					background.parent = scene.transform;
				}
			}
			
			// Spawn all nameplate prefabs
			foreach(Nameplate n in currentSystem.transform.GetComponentsInChildren<Nameplate>()) {
				if(!n.spawnPrefab) continue;
				Transform t = (Transform)Object.Instantiate(n.spawnPrefab);
				// A nameplate's local position times galaxyScale gives its system-space position.
				// For example, (0.5,0,2) becomes (500,0,2000).
				t.position    = n.transform.localPosition * galaxyScale;
				t.parent      = scene.transform;
				// Colours are applied per material index, and any surplus colours or materials are
				// left as they are.
				if(n.colors != null && n.colors.Length > 0) {
					for(int i = 0; i < t.renderer.materials.Length; i++) {
						if(i >= n.colors.Length) break;
						t.renderer.materials[i].color = n.colors[i];
					}
				}
				if(n.spawnDecoration) {
					Transform d = (Transform)Object.Instantiate(n.spawnDecoration);
					d.position    = t.position;
					d.parent      = t.parent;
				}
				if(n.spawnDecoration2) {
					Transform d = (Transform)Object.Instantiate(n.spawnDecoration2);
					d.position    = t.position;
					d.parent      = t.parent;
				}
			}
			
			return;
		}
		
		if(!playerKC && Zigfrak.player) playerKC = Zigfrak.playerKC;

		
		bool jumping = IsJumping();

		// Outside the map the five game cameras render and the map cameras do not. With the map
		// open it is the other way round.
		if(!showMap) {
			galaxyCamera.camera.enabled    = true;
			fuzzyCamera.camera.enabled     = true;
			systemCamera.camera.enabled    = true;
			systemBgCamera.camera.enabled  = true;
			mainCamera.camera.enabled      = true;
			
			galaxyMapCamera.camera.enabled    = false;
			galaxyMapBgCamera.camera.enabled  = false;
			systemMapCamera.camera.enabled    = false;
		
		} else {
			galaxyCamera.camera.enabled   = false;
			fuzzyCamera.camera.enabled    = false;
			systemCamera.camera.enabled   = false;
			systemBgCamera.camera.enabled = false;
			mainCamera.camera.enabled     = false;
			
			galaxyMapBgCamera.camera.enabled = true;
			// From zoom 4 upward the system map view is used. Its camera is shown only when there
			// is no jump target or the target lies within 2 units of the galaxy camera on the x/z
			// plane.
			if(zoomLevel >= 4) {
				galaxyMapCamera.camera.orthographic = true;

				galaxyMapCamera.camera.enabled   = false;
				systemMapCamera.camera.enabled = true;
				if(jumpTarget) {
					float jumpDist = Vector2.Distance(new Vector2(galaxyCamera.position.x, galaxyCamera.position.z), new Vector2(jumpTarget.position.x, jumpTarget.position.z));
					if(jumpDist <= 2.0f)
						systemMapCamera.camera.enabled = true;
					else
						systemMapCamera.camera.enabled = false;
				} else systemMapCamera.camera.enabled = true;
			} else {
				galaxyMapCamera.camera.orthographic = false;
				galaxyMapCamera.camera.enabled   = true;
				systemMapCamera.camera.enabled = false;
			}
		}
		
		// While a level is waiting to be shown, bloom is reapplied and the fader is held at full
		// alpha every frame.
		if(shouldShowLevel) {
			Zigfrak.Bloom();
			fader.alpha = 1.0f;
		}
		
		// When neither target exists, plate keeps its previous value.
		if(jumpTarget) plate = jumpTarget.GetComponent<Nameplate>();
		else if(lastTarget) plate = lastTarget.GetComponent<Nameplate>();
		
		// The layered cameras copy the main camera's rotation, field of view and viewport so that
		// their renders line up with it.
		if(systemCamera && mainCamera) {
			systemCamera.rotation = mainCamera.rotation;
			systemBgCamera.rotation  = mainCamera.rotation;
			if(mainCamera.camera) {
				systemCamera.camera.fieldOfView = mainCamera.camera.fieldOfView;
				systemBgCamera.camera.fieldOfView  = mainCamera.camera.fieldOfView;
				systemCamera.camera.rect = mainCamera.camera.rect;
				systemBgCamera.camera.rect  = mainCamera.camera.rect;
			}
		}
		
		if(galaxyCamera && mainCamera) {
			galaxyCamera.rotation    = mainCamera.rotation;
			if(mainCamera.camera) {
				galaxyCamera.camera.fieldOfView = mainCamera.camera.fieldOfView;
				galaxyCamera.camera.rect       = mainCamera.camera.rect;
			}
		}
		
		if(fuzzyCamera && mainCamera && mainCamera.camera) {
			fuzzyCamera.camera.fieldOfView = mainCamera.camera.fieldOfView;
			fuzzyCamera.camera.rect       = mainCamera.camera.rect;
		}
		
		if(!controller) controller = Zigfrak.game.cameraController;
		// The local position the sector bounds and the system camera follow is the camera rig's.
		pos = controller.transform.position;
				
		if(showMap) {
			SetMapPosition();
			
			float moveTime = 0.25f;
			// dp reaches 1 after 0.25 s, and SmoothStep clamps it. At 0.125 s the values are
			// halfway, and afterwards they hold at the table values.
			float dp = (Time.time - startPanTime) / moveTime;
			
			galaxyMapCamera.camera.orthographicSize   = Mathf.SmoothStep(startOrthoSize, orthoSizes[zoomLevel], dp);
			galaxyMapCamera.camera.fieldOfView        = Mathf.SmoothStep(startFOV,       fovs[zoomLevel], dp);
			
			Vector3 mapPos = galaxyMapCamera.localPosition;
			   mapPos.y    = Mathf.SmoothStep(startDistance,  distances[zoomLevel], dp);
			galaxyMapCamera.localPosition = mapPos;
			
			
			galaxyMapBgCamera.camera.orthographicSize  = galaxyMapCamera.camera.fieldOfView;
			galaxyMapBgCamera.camera.fieldOfView       = galaxyMapCamera.camera.fieldOfView;
			
            // The system map works in system units, so its view size is the galaxy map's size
            // times galaxyScale.
            systemMapCamera.camera.orthographicSize = galaxyMapCamera.camera.orthographicSize * galaxyScale;
            
            Transform targetTransform = (!jumpTarget) ? lastTarget : jumpTarget;
            // tdp reaches 1 after 0.25 s. Before that, positions lerp from the SaveStartVars
            // snapshot, and after it they snap directly to the target.
            float tdp = (Time.time - startRotTime) * 4;
            		
    		if(targetTransform && plate) {
				if(tdp >= 1) {
					// A star centres the system map on the origin, while other targets centre it
					// on their local position times galaxyScale. The galaxy map rig follows the
					// target's world x/z in both cases.
					if(plate.type == NameplateType.Star) {
	            		systemMapCamera.position       = new Vector3(0,
															 systemMapCamera.position.y,
															 systemMapCamera.position.z);
	            		systemMapCamera.position       = new Vector3(systemMapCamera.position.x,
															 systemMapCamera.position.y,
															 0);
					} else {
	                    systemMapCamera.position       = new Vector3(targetTransform.localPosition.x * galaxyScale,
	                                                         systemMapCamera.position.y,
	                                                         systemMapCamera.position.z);
	                    systemMapCamera.position       = new Vector3(systemMapCamera.position.x,
	                                                         systemMapCamera.position.y,
	                                                         targetTransform.localPosition.z * galaxyScale);
					}
					
                    galaxyMapCamera.parent.position  = new Vector3(targetTransform.position.x,
                                                         galaxyMapCamera.parent.position.y,
                                                         galaxyMapCamera.parent.position.z);
                    galaxyMapCamera.parent.position  = new Vector3(galaxyMapCamera.parent.position.x,
                                                         galaxyMapCamera.parent.position.y,
                                                         targetTransform.position.z);
            	} else {
					if(plate.type == NameplateType.Star) {
	                    systemMapCamera.position         = new Vector3(Mathf.Lerp(startSystemMapPos.x, 0, tdp),
	                                                         systemMapCamera.position.y,
	                                                         systemMapCamera.position.z);
	                                                         
	                    systemMapCamera.position         = new Vector3(systemMapCamera.position.x,
	                                                         systemMapCamera.position.y,
	                                                         Mathf.Lerp(startSystemMapPos.z, 0, tdp));
					} else {
	                    systemMapCamera.position         = new Vector3(Mathf.Lerp(startSystemMapPos.x, targetTransform.localPosition.x * galaxyScale, tdp),
	                                                         systemMapCamera.position.y,
	                                                         systemMapCamera.position.z);
	                    systemMapCamera.position         = new Vector3(systemMapCamera.position.x,
	                                                         systemMapCamera.position.y,
	                                                         Mathf.Lerp(startSystemMapPos.z, targetTransform.localPosition.z * galaxyScale, tdp));
					}
                    galaxyMapCamera.parent.position  = new Vector3(Mathf.Lerp(startGalaxyMapPos.x, targetTransform.position.x, tdp),
                                                         galaxyMapCamera.parent.position.y,
                                                         galaxyMapCamera.parent.position.z);
                    galaxyMapCamera.parent.position  = new Vector3(galaxyMapCamera.parent.position.x,
                                                         galaxyMapCamera.parent.position.y,
                                                         Mathf.Lerp(startGalaxyMapPos.z, targetTransform.position.z, tdp));
				}
            }
		}

		// The loaded system level is found by the object name "System".
		if(this.scene == null) {
			this.scene = GameObject.Find("System");
		}
		
		if(Gunner.projectiles == null) {
			MakeProjectileContainer();
		}
		
		// Toggle level objects on
		if(!doSpawnPrefabs && this.scene != null && shouldShowLevel && !shouldHideLevel) {
			this.scene.SetActiveRecursively(true);
			shouldShowLevel = false;
			
			StartCoroutine(UpdateCubemap());
		// Toggle level objects off
		} else if(shouldHideLevel) {
			if(scene != null && scene.active) scene.SetActiveRecursively(false);
			fader.fadeSpeed = 1.0f;
			shouldHideLevel = false;
		} else if(_doJump) {
			Jump();
			showMap = false;
		} else {
			if(doJump) {
				// Selecting the place just arrived at fails immediately and clears the request.
				if(jumpTarget == lastTarget) {
					SubtitleConsole.Write("Jump failed: You are already there!", Zigfrak.game.red);
					doJump = false;
					return;
				} 
				
				if(Zigfrak.player) {
					    // LookRotation needs a non-zero direction, so a coincident camera and
					    // target fall back to forward.
					    Vector3 planetLookDir = galaxyCamera.position - jumpTarget.position;
							 if(planetLookDir == Vector3.zero) planetLookDir = Vector3.forward;
						Quaternion planetLook = Quaternion.LookRotation(planetLookDir, CameraController.up);
					Zigfrak.player.rotation   = planetLook;
					controller.transform.rotation = planetLook;
				}
				
				
				float plateDist = 0;
				plateDist = plate.Distance();
				plateDistanceString = plate.DistanceString(plateDist);
				tempTarget = null;
				
				// Cinema mode also closes the map through the check at the top of LateUpdate.
				controller.cameraMode = CameraMode.Cinema;
				Zigfrak.Bloom();
				
				fader.alpha = 1;
				fader.color = Color.white;
				fader.fadeDir = -1;
				
				// A free jump clears the flag and skips the range check and the events. Otherwise
				// a target beyond jumpRange aborts before anything else changes.
				if(skipConsumption) skipConsumption = false;
				else {
					if(plateDist > jumpRange) {
						SubtitleConsole.Write("Jump failed: Out of range", Zigfrak.game.red);
						doJump = false;
						return;
					}
					
					travelTime = 0.5f;

					int travelMinutes = TravelTimeForDistance(plateDist) * 100;
					
					fader.color   = Color.white;
					Zigfrak.Throw(ZigEvent.UsedJumpDrive, Zigfrak.player.gameObject, null);
					if(jumpTarget.parent != currentSystem) Zigfrak.Throw(ZigEvent.ExitedArea, currentSystem.gameObject, null);
				}
				// Setting jumpTime starts IsJumping, and _doJump sends the next frame to Jump().
				tempTarget = jumpTarget;
				_doJump    = true;
				jumpTime   = Time.time;
				
				startRot           = this.transform.rotation;
				startSector        = systemSector;
				startGalaxySector  = galaxySector;
				
				if(Zigfrak.player) Zigfrak.player.gameObject.SetActiveRecursively(false);
				systemCamera.audio.Play();
				doJump = false;
			}
			
			
			// When a refresh and a nameplate pass are both pending, the physics query runs now and
			// the filtering runs on a following frame.
			if(doRefreshTargets) {
				UpdateJumpTargets();
			} else if(updateNameplates) {
				UpdateJumpTargetNameplates();
			}
			
			// Progress is elapsed time divided by travelTime. For example, 0.25 s into a 0.5 s
			// flight places the camera halfway. A target inside the current system moves the
			// system camera between sectors; otherwise the galaxy camera moves between combined
			// galaxy positions.
			if(jumping) {
				float jump = Time.time - jumpTime;
				
				if(currentSystem && jumpTarget.parent == currentSystem) {
					// Intrasection jump
					systemCamera.position   = Vector3.Lerp(startSector, nextSystemSector, jump / travelTime);
					systemBgCamera.position = systemCamera.position;
				} else {
					// Intergalactic jump
					galaxyCamera.position  = Vector3.Lerp(startGalaxySector + startSector / galaxyScale, nextGalaxySector + nextSystemSector / galaxyScale, jump / travelTime);
				}
				
			} else {
				// This runs once per flight because arrived is cleared below. The destination
				// comes from tempTarget, since jumpTarget may be cleared.
				if(arrived) {
					madeFirstJump = true;
					Zigfrak.Bloom();
					fader.alpha   = 1;
					fader.color   = Color.black;
					
					if(CameraModeToggler.current) CameraModeToggler.current.SetToPlayer();
					
					tempTarget.gameObject.active = true;
					
					    GameObject locationText = new GameObject();
					LocationText locationComponent = null;
					locationComponent = locationText.AddComponent<LocationText>();
					
					// currentSystem comes from the plate's sector. Arriving at a star leaves no
					// current planet.
					currentSystem = plate.sector.transform;
					if(plate.type == NameplateType.Star) currentPlanet = null;
					else                                 currentPlanet = tempTarget;
						
					locationComponent.text = tempTarget.name;

					lastTarget = tempTarget;
					
					Zigfrak.Throw(ZigEvent.EnteredArea, tempTarget.gameObject, null);
					
					// The selection is cleared only if it was not changed during the flight.
					if(tempTarget == jumpTarget) SetJumpTarget(null);
					showMap             = false;
					shouldShowLevel     = true;
					arrived             = false;
					
					if(Zigfrak.player) {
						// The player and rig are placed at a fixed local spawn point. Facing is
						// then set from the plate type.
						controller.transform.position = Zigfrak.player.position = new Vector3(5f, 5f, -25000);
	
						// For planets and stars the player faces from the body toward its parent,
						// turned 60° about up, with a zero vector replaced by one. Stations use a
						// fixed Euler rotation.
						if(plate && plate.type != NameplateType.Station) {
							Vector3 lot = new Vector3();
							lot = plate.transform.parent.position - plate.transform.position;
							if(lot == Vector3.zero) lot = Vector3.one;
							lot.Normalize();
							lot = Quaternion.AngleAxis(-60, Vector3.up) * lot;
							Quaternion planetLook = Quaternion.LookRotation(lot, CameraController.up);
							Zigfrak.player.rotation = planetLook;
						} else {
							Vector3 vLot = new Vector3(1, 181, 1);
							Zigfrak.player.rotation   = Quaternion.Euler(vLot);
						}
						
						controller.transform.rotation = Zigfrak.player.rotation;
						Zigfrak.player.gameObject.SetActiveRecursively(true);
						
						// Velocity is zeroed first so that the backward impulse alone sets the
						// arrival drift.
						Zigfrak.player.rigidbody.velocity = Vector3.zero;
						Zigfrak.player.rigidbody.AddForce(Zigfrak.player.forward * -50000, ForceMode.Impulse);

						CameraModeToggler.current.SetToPlayer();
					
						JumpDrivePort jdp = Zigfrak.playerInventory.jumpPort;
						if(jdp && jdp.item) jdp.item.SetLastUsedTime();
						
						SubtitleConsole.Clear();
						DiscoverArea(lastTarget);
						DisplayAreaFaction(plate);
					}
					
					// refreshMap is set by JumpToGalaxy, so known areas of the new galaxy are
					// unmasked and ChangedGalaxy is thrown once after the first arrival there.
					if(refreshMap) {
						UnmaskKnownAreas();
						refreshMap = false;
						Zigfrak.Throw (ZigEvent.ChangedGalaxy, null, null);
					}
					
					// The game is saved after every arrival.
					SaveGame.SaveInSlot(Zigfrak.currentSlot);
					PlayerPrefs.Save();
				}
				
				// When not flying, the cameras are placed from the sectors. For example,
				// systemSector (3,0,0) with pos (50000,0,0) puts the system camera at (3.5,0,0),
				// and galaxySector (10,0,0) puts the galaxy camera at (10.0035,0,0).
				systemCamera.position   = systemSector + pos / systemScale;
				systemBgCamera.position = systemCamera.position;
				
				galaxyCamera.position  = galaxySector + systemCamera.position / galaxyScale;
			}
			
			HandleLocalBounds();
			
			
			// The light is looked up once the scene is active. If it is missing, an error is
			// logged and the rest of the frame is skipped.
			if(!directionalLight && this.scene != null && scene.gameObject.active) {
				GameObject light = GameObject.Find("Directional Light");
				
				if(!light) {
					Debug.LogError("Directional Light not found");
					return;
				}
				
				directionalLight = light.transform;
			}
			
			if(!directionalLight) return;
			
			// The light is turned to shine toward the system camera. A zero direction ends the
			// frame because LookRotation cannot use it.
			Vector3 rayDir = systemCamera.position - directionalLight.position;
			if(rayDir == Vector3.zero) return;
			rayDir.Normalize();
			
			directionalLight.rotation = Quaternion.LookRotation(rayDir);
			
			// The flare is blocked if a ray from the system camera toward the light hits something
			// else within their distance, or if a ray from the main camera hits something within
			// 200000. Brightness then eases toward 0 when blocked or 0.5 when clear, at a rate of
			// 2 per second.
			LensFlare flare = directionalLight.GetComponent<LensFlare>();
			if(flare) {
				float     dist    = Vector3.Distance(systemCamera.position, directionalLight.position);
				          rayDir  = rayDir * -1;
				RaycastHit hit    = new RaycastHit();
				bool       blocked = false;
				if(dist > 0) {
					// project photons toward system cam
					if(Physics.Raycast(systemCamera.position, rayDir, out hit, dist, systemCamera.camera.cullingMask) && hit.transform != directionalLight) blocked = true;
					// project photons toward main cam
					if(!blocked && Physics.Raycast(mainCamera.position, rayDir, out hit, 200000, mainCamera.camera.cullingMask) && hit.transform != directionalLight) blocked = true;
				} else { blocked = true; }
				
				if(blocked) flare.brightness = Mathf.Lerp(flare.brightness, 0, Time.deltaTime * 2);
				else        flare.brightness = Mathf.Lerp(flare.brightness, 0.5f, Time.deltaTime * 2);
			}
		}
	}
	
	/// <summary>
	/// The container is parented under scene, so it is destroyed with the scene and recreated by
	/// LateUpdate once a new scene exists.
	/// </summary>
	public virtual void MakeProjectileContainer() {
		if(scene == null) return;
		if(Gunner.projectiles != null) return;
		
		GameObject g = new GameObject();
		g.name = Gunner.projectilesName;
		Gunner.projectiles = g.transform;
		Gunner.projectiles.parent = scene.transform;
	}
	
	/// <summary>
	/// When the rig leaves plus or minus systemScale on an axis, the sector steps by one on that
	/// axis. Every rigidbody collider on this object's layer, and this object itself, then shifts
	/// by delta times systemScale. For example, pos.x = 100001 steps x by 1 and moves everything
	/// -100000 on x.
	/// </summary>
	public virtual void HandleLocalBounds() {
		// Sector boundries cross-over
		if(IsJumping()) return;
		
		if(loadingMap) return;
		if(systemSector == nextSystemSector) {
			if(pos.x > systemScale) nextSystemSector.x += 1f;
			if(pos.x < -systemScale) nextSystemSector.x -= 1f;
			if(pos.y > systemScale) nextSystemSector.y += 1f;
			if(pos.y < -systemScale) nextSystemSector.y -= 1f;
			if(pos.z > systemScale) nextSystemSector.z += 1f;
			if(pos.z < -systemScale) nextSystemSector.z -= 1f;
		}
		
		if(systemSector != nextSystemSector) {
			Vector3 delta = nextSystemSector - systemSector;

			Collider[] c = (Collider[])Object.FindObjectsOfType(typeof(Collider));
			for(int i=0, j=c.Length; i<j; i++) {
				if(!c[i]) continue;
				if(!c[i].rigidbody) continue;
				if(c[i].transform.gameObject.layer != transform.gameObject.layer) continue;
				
				// rigidbody in sleep would wake on first collision and collide incorrectly
				// simulate by disabling object until we're done running transforms
				if(!c[i].rigidbody.isKinematic) c[i].gameObject.active = false;
				c[i].transform.position = c[i].transform.position - delta * systemScale;
				if(!c[i].rigidbody.isKinematic) c[i].gameObject.active = true;
			}
			this.transform.position = this.transform.position - delta * systemScale;
			
			systemSector = nextSystemSector;
			StartCoroutine(HandleSystemBounds());
		} else if(shouldLoadLevel) StartCoroutine(HandleSystemBounds());
	}
	
	/// <summary>
	/// True only from jumpTime up to jumpTime plus travelTime. A jumpTime of zero means no flight
	/// has started.
	/// </summary>
	public virtual bool IsJumping() {
		bool jumping = jumpTime > 0;
		if(jumping) {
			jumping = Time.time <= (jumpTime + travelTime);
		}
		return jumping;
	}
	
	/// <summary>
	/// Adds one frame of grace beyond the flight. With jumpTime still zero, it also returns true
	/// for the first travelTime plus one frame of play.
	/// </summary>
	public virtual bool WasRecentlyJumping() {
		return (Time.time <= (jumpTime + travelTime + Time.deltaTime));
	}
	
	/// <summary>
	/// The galaxy sector steps when systemSector passes plus or minus galaxyScale. When a load is
	/// pending, the destination's star (the target itself for a star, otherwise its parent) is
	/// loaded additively if it differs from lastSystem. galaxySector is committed only inside that
	/// pending-load path.
	/// </summary>
	public virtual IEnumerator HandleSystemBounds() {
		if(loadingMap) yield break;
		if(!tempTarget) tempTarget = jumpTarget;
		plate = tempTarget.GetComponent<Nameplate>();
		
		if(galaxySector == nextGalaxySector) {
			if(systemSector.x > galaxyScale) nextGalaxySector.x += 1f;
			if(systemSector.x < -galaxyScale) nextGalaxySector.x -= 1f;
			if(systemSector.y > galaxyScale) nextGalaxySector.y += 1f;
			if(systemSector.y < -galaxyScale) nextGalaxySector.y -= 1f;
			if(systemSector.z > galaxyScale) nextGalaxySector.z += 1f;
			if(systemSector.z < -galaxyScale) nextGalaxySector.z -= 1f;
		}
		
		
		if(shouldLoadLevel) {
			Transform thisTarget = null;
			if(plate.type == NameplateType.Star) thisTarget = tempTarget;
			else                                 thisTarget = tempTarget.parent;

			if(thisTarget && thisTarget != lastSystem) {
				loadingMap = true;
				
				if(this.scene != null) {
					if(lastSystem == null) Zigfrak.Throw(ZigEvent.ExitedSystem, null, null);
					else Zigfrak.Throw(ZigEvent.ExitedSystem, lastSystem.gameObject, null);
					this.scene.name = "Old System";
					RecycleProjectiles();
					Object.Destroy(this.scene);
					// Object.Destroy takes effect at the end of the frame, so waiting one frame
					// removes the old scene before "System" is looked up again.
					yield return null;
				}

				Nameplate tempPlate = tempTarget.GetComponent<Nameplate>();
			
				     // An empty loadLevelName falls back to the star's object name as the level to
				     // load.
				     string loadLevelName = (tempPlate.loadLevelName != "") ? tempPlate.loadLevelName : thisTarget.name;

				PlaceboLoadingBar.Show();
				
				async = Application.LoadLevelAdditiveAsync(loadLevelName);

				yield return async;

				doSpawnPrefabs = true;
				
				if(lastSystem != currentSystem) Zigfrak.Throw(ZigEvent.EnteredSystem, thisTarget.gameObject, null);

				lastSystem = currentSystem;
			}
			
			shouldLoadLevel = false;
			loadingMap = false;
			PlaceboLoadingBar.Hide();
			
			galaxySector = nextGalaxySector;
		}
	}


	/// <summary>
	/// Children are gathered into a list first so that recycling does not disturb the enumeration
	/// of the transform. The container itself is then destroyed.
	/// </summary>
	public virtual void RecycleProjectiles() {
		Transform g = Gunner.projectiles;
		if(g == null) return;
		
		List<GameObject> temp = new List<GameObject>();
		
		foreach(Transform t in g) {
			temp.Add(t.gameObject);
		}
		
		foreach(GameObject bullet in temp) {
			Recycler.Deactivate(bullet);
		}
		
		temp.Clear();
		temp = null;
		
		Object.Destroy(g.gameObject);
	}

	/// <summary>
	/// Sets systemSector to the target's local position times galaxyScale plus an offset. Stars
	/// offset 250 units toward the world origin, and stations 0.05 toward their parent. Other
	/// targets offset toward the parent turned -60° about up, scaled by 3 times the prefab's y
	/// scale or by 15. For example, a prefab y scale of 10 gives 30.
	/// </summary>
	public virtual void Jump() {
		if(!tempTarget) return;
		arrived = true;
		if(!controller) return;
		RecycleProjectiles();
		
		float z = 0;
		
		    Vector3 dir = new Vector3();
		galaxySector     = tempTarget.parent.position;
		nextGalaxySector = galaxySector;
		switch(plate.type) {
			case NameplateType.Star:
				dir      = Vector3.zero - tempTarget.position;
				if(dir == Vector3.zero) dir = Vector3.one;
				dir.Normalize();
				dir = dir * 250;
				break;
			case NameplateType.Station:
				dir = tempTarget.parent.position - tempTarget.position;
				dir.Normalize();
				dir = dir * 0.05f;
				break;
			default:
				dir      = tempTarget.parent.position - tempTarget.position;
				dir.Normalize();
				if(plate && plate.spawnPrefab) dir = Quaternion.AngleAxis(-60, Vector3.up) * dir * plate.spawnPrefab.localScale.y * 3;
				else                           dir = Quaternion.AngleAxis(-60, Vector3.up) * dir * 15;
				break;
		}
		
	  	systemSector = tempTarget.localPosition * galaxyScale;
	  	systemSector = systemSector + dir;
	    // Flooring keeps sector coordinates on whole numbers, matching the unit steps
	    // HandleLocalBounds makes.
	    systemSector.x = Mathf.Floor(systemSector.x);
	    systemSector.y = Mathf.Floor(systemSector.y);
	    systemSector.z = Mathf.Floor(systemSector.z);
	    nextSystemSector = systemSector;
	    
	    // The scene is unloaded and reloaded only when the destination belongs to a different
	    // sector than lastSystem.
	    if(plate.sector.transform != lastSystem) {
			shouldHideLevel = true;
			shouldLoadLevel = true;
		}
		
		_doJump = false;
	}
	
	public virtual void UpdateJumpTargets() {
		doRefreshTargets  = false;
		updateNameplates  = true;
		
		// The radius is the zoom's view size, at least 1000, times 1.5. Zoom 4 (1.75) therefore
		// gives 1500, and zoom 0 (35000) gives 52500.
		float searchRadius = orthoSizes[zoomLevel];
		if(searchRadius < 1000) searchRadius = 1000;
		searchRadius *= 1.5f;

		Vector3 referencePoint = new Vector3();
		if(jumpTarget) referencePoint = jumpTarget.position;
		else           referencePoint = galaxyCamera.position;
		
		// The sphere is centred at y=0 around the selected target, or around the galaxy camera if
		// nothing is selected, and uses the galaxy camera's culling mask.
		tmpHits = Physics.OverlapSphere(new Vector3(referencePoint.x, 0, referencePoint.z), searchRadius, Zigfrak.game.galaxyCamera.cullingMask);
		
		tmpList.Clear();
		
	}
	
	public virtual void UpdateJumpTargetNameplates () {
		foreach(Collider singleHit in tmpHits) {
			if(!singleHit) continue;
		
			Nameplate nameplateForCollider = singleHit.transform.GetComponent<Nameplate>();
			if(!nameplateForCollider) continue;
			// A hit is skipped if it has no Nameplate, belongs to a deeper zoom, needs a different
			// scenario, or lies behind the map camera (screen z ≤ 0).
			if(nameplateForCollider.zoomLevel > zoomLevel) continue;
			if(nameplateForCollider.requireScenario && nameplateForCollider.requireScenario != Mission.scenario) continue;
			Vector3 screenPos = galaxyMapCamera.camera.WorldToScreenPoint(singleHit.transform.position);
			if(screenPos.z <= 0) continue;
					 					
			tmpList.Add(nameplateForCollider);
		}
		
		jumpTargets = tmpList.ToArray();
		
		updateNameplates  = false;		
	}
	
	/// <summary>
	/// Blocks only while a scenario is active and the player is in its required area. In that case
	/// only exact names in permitJumpTargets pass, and a null list blocks every target.
	/// </summary>
	public static bool BlockedByScenario(string targetName) {
		Mission scenario = Mission.scenario;
		if(scenario == null) return false;
		if(!scenario.InRequiredArea()) return false;

		bool scenarioTransgression = true;
		if(scenario.permitJumpTargets != null) {
			foreach(string permitJumpTarget in scenario.permitJumpTargets) {
				if(targetName == permitJumpTarget) {
					scenarioTransgression = false;
					break;
				}
			}
		}
		if(scenarioTransgression) SubtitleConsole.Write("Jump target blocked by scenario");
		return scenarioTransgression;
	}
	
	/// <summary>
	/// Public entry point for scripted jumps. It unpauses if needed, hides the player, starts a
	/// white fade and runs the galaxy switch on current.
	/// </summary>
	public static void JumpToTarget(GalaxyName galaxyName, string targetName) {
		if(BlockedByScenario(targetName)) return;
		if(Time.timeScale == 0) Zigfrak.ResumeGame();
		InventoryUI.SetPendingMission(null);
		
		Zigfrak.player.gameObject.SetActiveRecursively(false);
		Zigfrak.Bloom();
		current.fader.alpha = 1;
		current.fader.color = Color.white;
		current.StartCoroutine(JumpToGalaxy(galaxyName, targetName));
	}
	
	/// <summary>
	/// For the current galaxy it jumps straight away. Otherwise it tears down the old galaxy, area
	/// index and spawners, additively loads "_Galaxy", stores the galaxy in PlayerPrefs for the
	/// save slot, flags refreshMap and then jumps.
	/// </summary>
	static IEnumerator JumpToGalaxy(GalaxyName galaxyName, string targetName) {
		if(Zigfrak.currentGalaxy == galaxyName) {
			JumpToPoint(targetName);
			yield break;
		}

		loadingMap = true;
		
		if(!galaxy) galaxy = GameObject.Find("Galaxy");

		areaIndex.Clear();		
		if(galaxy) {
			galaxy.name = "Old Galaxy";
			Object.Destroy(galaxy);
			galaxy.SetActiveRecursively(false);
		}
		
		if(current.scene != null && current.scene.active) current.scene.SetActiveRecursively(false);
		
		SplatUnitSpawner.allSpawners.Clear();
		
		PlaceboLoadingBar.Show();
		
		Zigfrak.currentGalaxy = galaxyName;
		
		async = Application.LoadLevelAdditiveAsync("_Galaxy");
		yield return async;
		updateWaypoints = true;
		
		string galaxyPref = "player." + Zigfrak.currentSlot + ".galaxy";
		PlayerPrefs.SetInt(galaxyPref, (int) galaxyName);
		
		PlaceboLoadingBar.Hide();
		current.refreshMap = true;
		loadingMap = false;

		yield return null;
		JumpToPoint(targetName);
	}
	
	
	/// <summary>
	/// An unknown name falls back to a random indexed area, and an empty index aborts. The jump is
	/// marked free and left for LateUpdate to start.
	/// </summary>
	static void JumpToPoint(string targetName) {
		// Just in case traditional lookup failed:
		if(!galaxy) galaxy = GameObject.Find("Galaxy");
		
		Transform target = current.LookupJumpTarget(targetName);
		if(!target) {
			if(areaIndex == null || areaIndex.Count == 0) {
				Debug.LogError("BUG: Area index is completely empty, can't jump. Well that sucks.");
				return;
			}
			
			Debug.LogWarning("Jump target " + targetName + " not found, falling back to random location");
			List<string> possibleTargets = new List<string>(areaIndex.Keys);
			targetName = possibleTargets[Random.Range(0, possibleTargets.Count)];
			
			target = current.LookupJumpTarget(targetName);
		}
		
		// Jump!
		current.SetJumpTarget(target);
		current.plate = target.GetComponent<Nameplate>();
		current.skipConsumption = true;
		current.doJump = true;
		
		Zigfrak.player.gameObject.SetActiveRecursively(true);
		Zigfrak.Throw(ZigEvent.UsedJumpDrive, Zigfrak.player.gameObject, null);
	}

	/// <summary>
	/// Waits three frames before requesting a jump-target refresh.
	/// </summary>
	static IEnumerator DelayedRefresh() {
		if(!current) yield break;
		yield return null;
		yield return null;
		yield return null;
		current.doRefreshTargets = true;
	}
	
	/// <summary>
	/// Creates a temporary camera at the system camera's position, renders it into
	/// reflectionCubemap, then destroys it at once.
	/// </summary>
	public virtual IEnumerator UpdateCubemap() {
		yield return null;
		GameObject go = new GameObject("CubemapCamera", typeof(Camera));
		go.camera.farClipPlane = 100000;
		go.transform.rotation = Quaternion.identity;
		go.camera.clearFlags = CameraClearFlags.Skybox;
		yield return null;
		go.camera.cullingMask = 16896;
		go.transform.position = systemCamera.position;
		go.camera.RenderToCubemap(reflectionCubemap);
		Object.DestroyImmediate(go);
	}
	
	/// <summary>
	/// Returns (dist/1000)² with a minimum of 1, truncated to int. For example, 5000 gives 25 and
	/// 500 gives 1. A dist of exactly 0 returns (int)0.125, which is 0.
	/// </summary>
	public static int TravelTimeForDistance(float dist) {
		float minJump = 0.125f;
		int returnValue;
		
		if(dist == 0) returnValue = (int) minJump;
		else {
			float jump = dist / 1000.0f;
			jump *= jump;
			if(jump < 1) jump = 1;
			returnValue = (int) jump;
		}
		return returnValue;
	}

	/// <summary>
	/// Choosing the same target again does nothing, so the event and beep fire only on a change.
	/// Null clears the selection silently.
	/// </summary>
	public virtual void SetJumpTarget(Transform t) {
		if(t == jumpTarget) return;
		jumpTarget = t;
		if(t) {
			Zigfrak.Throw(ZigEvent.SetJumpTarget, t.gameObject, null);
			if(Zigfrak.game) {
				SubtitleConsole.Clear();
				SubtitleConsole.Write("Jump target set to " + t.name);
				if(controller) controller.audio.PlayOneShot(Zigfrak.game.mouseDownBeep);
			}
		}
	}
	
	public virtual Transform JumpTarget() {
		return jumpTarget;
	}
	
	/// <summary>
	/// Colours are indexed by the Faction enum's integer value. Values past the end of the array
	/// get black, and every result has its alpha set to 0.5.
	/// </summary>
	public Color[] factionColors = new Color[] { Color.red, Color.blue, Color.magenta, Color.yellow, Color.green, Color.black, Color.cyan, Color.white };
	public virtual Color FactionColor(Faction faction) {
		Color returnValue = new Color();
		if((int) faction < factionColors.Length) returnValue = factionColors[(int) faction];
		else returnValue = Color.black;
		
		returnValue.a = 0.5f;
		return returnValue;
	}
	
	public virtual void Main () {}
}
