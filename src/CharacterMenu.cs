/*
 * Runs the shipyard screen where the player picks a saved ship before entering a galaxy. Awake
 * reads the save slot from PlayerPrefs, writes a starter ship and inventory if the slot's first
 * shipyard entry is empty, spawns every ship and arranges them in a circle under a child pivot.
 * OnGUI draws the pilot, shipyard and customise panels and only sets request flags. LateUpdate
 * turns the pivot toward the selection, reads keys and acts on those flags. LoadGalaxy either
 * swaps the player's ship in a running game or loads the galaxy scenes and sets loadPlayer, so
 * that LateUpdate restores the save once the scene's objects exist.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;

[Serializable]
public class CharacterMenu : MonoBehaviour {
	/// <summary>
	/// Ship written into an empty save slot as shipyard.0, along with its item sets, by
	/// AddFallbackToShipyard.
	/// </summary>
	public UnitProfile fallbackUnit;
	/// <summary>
	/// Index into both units and unitNames, which share one order after Awake; the carousel turns
	/// to rot * selectedIndex.
	/// </summary>
	public int selectedIndex = 0;
	/// <summary>
	/// Last index heard; LateUpdate plays mouseOverBeep once whenever selectedIndex moves away from
	/// it.
	/// </summary>
	private int prevIndex = 0;
	/// <summary>
	/// Ship names read from shipyard.0 upward and then reversed, so index 0 holds the
	/// highest-numbered saved ship.
	/// </summary>
	public List<string> unitNames = new List<string>();
	public GUISkin mySkin;
	private List<CombatUnit> units = new List<CombatUnit>();
	/// <summary>
	/// Time.time when the current turn began; LateUpdate passes Time.time - lerpTime as the lerp
	/// factor, so a turn finishes within one second.
	/// </summary>
	private float lerpTime = 0;
	/// <summary>
	/// Request flag set by buttons or keys; LateUpdate starts LoadGalaxy, which clears it on its
	/// first step.
	/// </summary>
	private bool loadGalaxy = false;
	/// <summary>
	/// Set at the end of a scene load; LateUpdate restores the save once the galaxy scene has made
	/// a game, toolbar and registrar.
	/// </summary>
	private bool loadPlayer = false;
	private FadeInOut fader;
	private GalaxyName galaxyName;
	/// <summary>
	/// While true, OnGUI shows only the loading bar and LateUpdate ignores carousel input.
	/// </summary>
	private bool loading = false;
	public static string defaultJumpTarget = "Deep Forward A";
	public AudioClip mouseOverBeep;
	public AudioClip mouseDownBeep;
	private string playerName;
	private int playerLevel;
	private string playerLocation;
	private AsyncOperation async;
	private bool escapeToMain = false;
	private bool allowQuitting = false;
	public Texture2D infoTexture;
	/// <summary>
	/// Non-null while the rename dialog is open; the dialog closes itself if the selection moves to
	/// another ship.
	/// </summary>
	private CombatUnit renameUnit;
	private string renameName = String.Empty;
	/// <summary>
	/// Pivot for the carousel: every spawned ship is parented here, so turning it turns all of
	/// them.
	/// </summary>
	private Transform childContainer;
	public Item[] startingItems;
	public Item[] thankYouItems;
	private bool populateThankYouItems = false;
	/// <summary>
	/// Rebuilt in every Awake from the saved shipyard keys, mapping each present ship name to true;
	/// being static, it outlives this menu.
	/// </summary>
	public static Dictionary<string, bool> shipyardMembers;

	/// <summary>
	/// Draws three panels down the right edge, each 350 pixels wide and 365 in from the right:
	/// pilot info, the ship list and skin customisation, plus two bottom buttons. Buttons only set
	/// flags or start coroutines; loading work happens in LateUpdate and LoadGalaxy.
	/// </summary>
	public virtual void OnGUI () {
		if (escapeToMain || loading || loadGalaxy || loadPlayer) {
			PlaceboLoadingBar.Show();
		} else {
			GUI.skin = mySkin;
			Rect rect = new Rect(Screen.width - 365, 15, 350, 92);

			GUI.Box(new Rect(rect.x, rect.y, 32, 32), infoTexture, "TitlebarButton");
			GUI.Box(new Rect(rect.x + 32, rect.y, rect.width - 32, 32), playerName, "Titlebar");
			rect.width -= 12;
			rect.height -= 32;
			rect.y += 32;

			// Each panel body is drawn at half alpha, then alpha goes back to full before its
			// contents are drawn.
			float orig = 0.5f;
			var color = GUI.color;
			color.a = orig;
			GUI.color = color;
			GUI.Box(rect, String.Empty);
			orig = 1.0f;
			color = GUI.color;
			color.a = orig;
			GUI.color = color;
			rect.y += 4;
			rect.height -= 4;
			rect.x += 8;
			rect.width -= 12;

			GUILayout.BeginArea(rect);
			GUILayout.Label("Level " + playerLevel + " Pilot", "Document", GUILayout.Height(12));
			GUILayout.Label("Location: " + playerLocation, "Document", GUILayout.Height(12));
			GUILayout.Label("Galaxy: " + galaxyName, "Document", GUILayout.Height(12));
			GUILayout.EndArea();

			int num = units.Count;
			// With one ship or none, Awake spawned nothing, so only the pilot panel is drawn;
			// LateUpdate loads a single ship on its own.
			if (num <= 1) return;

			var unit = units[selectedIndex];
			if (!unit) return;
			var unitProfile = unit.profile;
			if (unitProfile == null) Debug.LogError(unit.name + " has no profile");
			
			rect = new Rect(Screen.width - 365, 122, 350, Screen.height - 312);

			GUI.Box(new Rect(rect.x, rect.y, 32, 32), infoTexture, "TitlebarButton");
			GUI.Label(new Rect(rect.x + 32, rect.y, rect.width - 32, 32), "Shipyard", "Titlebar");
			rect.width -= 12;
			rect.height -= 32;
			rect.y += 32;

			orig = 0.5f;
			color = GUI.color;
			color.a = orig;
			GUI.color = color;
			GUI.Box(rect, String.Empty);
			orig = 1.0f;
			color = GUI.color;
			color.a = orig;
			GUI.color = color;
			rect.x += 8;
			rect.width -= 16;
			rect.y += 8;
			rect.height -= 16;

			GUILayout.BeginArea(rect);
			// The list starts at the selection and wraps: with 4 ships and selectedIndex 2, the
			// rows show ships 2, 3, 0 and 1.
			for (int i = 0; i < unitNames.Count; i++) {
				var offset = ((i + selectedIndex) % unitNames.Count);
				if (offset == selectedIndex) {
					GUI.backgroundColor = Color.white;
					GUI.contentColor = Color.white;
				} else {
					color = GUI.backgroundColor;
					color.a = 0.25f;
					GUI.backgroundColor = color;
					GUI.contentColor = Color.gray;
				}
				var unitDisplayName = offset != selectedIndex ? units[offset].name : ">> " + units[offset].name + " <<";
				// Clicking the highlighted row enters the galaxy; clicking any other row selects
				// it and restarts the carousel turn.
				if (GUILayout.Button(unitDisplayName, "Header", GUILayout.Width(rect.width), GUILayout.Height(32))) {
					if (offset == selectedIndex) {
						loadGalaxy = true;
					} else {
						selectedIndex = offset;
						lerpTime = Time.time;
					}
				}
				if (offset == selectedIndex) {
					orig = 0.625f;
					color = GUI.color;
					color.a = orig;
					GUI.color = color;
					GUILayout.Box(String.Empty, GUILayout.Width(rect.width - 12), GUILayout.Height(102));
					orig = 1.0f;
					color = GUI.color;
					color.a = orig;
					GUI.color = color;
					// Negative space pulls the thumbnail and stats back up so they overlay the
					// 102-pixel box just drawn.
					GUILayout.Space(-116);
					GUILayout.BeginHorizontal();
						GUILayout.BeginVertical();
							GUILayout.Label(unitProfile.thumbnail, GUILayout.Width(102), GUILayout.Height(102));
							// Pulls the Rename button up over the bottom of the thumbnail.
							GUILayout.Space(-18);
							// A greyed label replaces the button while this ship's rename dialog
							// is open.
							if (unit == renameUnit) {
								orig = 0.5f;
								color = GUI.color;
								color.a = orig;
								GUI.color = color;
								GUILayout.Label("Rename", "Button", GUILayout.Width(102), GUILayout.Height(24));
								orig = 1;
								color = GUI.color;
								color.a = orig;
								GUI.color = color;
							} else if (GUILayout.Button("Rename", GUILayout.Width(102), GUILayout.Height(24))) {
								renameUnit = unit;
								renameName = unit.name;
							}
						GUILayout.EndVertical();
						GUILayout.Space(-75);
						GUILayout.BeginVertical();
							GUILayout.Space(14);
							GUILayout.Label("Mass: " + String.Format(InventoryUI.numberFormat, unitProfile.mass * 1000), "Document", GUILayout.Height(12));
							// Health and shield are shown scaled to the pilot's level rather than
							// as the profile's base values.
							GUILayout.Label("Health: " + String.Format(InventoryUI.numberFormat, KillCount.HealthForLevel(unitProfile.baseHealth, playerLevel, true)), "Document", GUILayout.Height(12));
							GUILayout.Label("Shield: " + String.Format(InventoryUI.numberFormat, KillCount.HealthForLevel(unitProfile.baseShield, playerLevel, true)), "Document", GUILayout.Height(12));
							GUILayout.Label("Weapon Ports: " + unitProfile.weaponPositions.Length, "Document", GUILayout.Height(12));
							GUILayout.Label("Engine Ports: " + unitProfile.thrusterPositions.Length, "Document", GUILayout.Height(12));
							GUILayout.Label(unitProfile.type + " " + unitProfile.techType + " Ship", "Document", GUILayout.Height(12));
						GUILayout.EndVertical();
					GUILayout.EndHorizontal();
				}
				GUILayout.Space(6);
			}
			GUI.backgroundColor = Color.white;
			GUI.contentColor = Color.white;
			GUILayout.EndArea();
			
			rect = new Rect(Screen.width - 365, Screen.height - 175, 350, 160);

			GUI.Box(new Rect(rect.x, rect.y, 32, 32), infoTexture, "TitlebarButton");
			GUI.Box(new Rect(rect.x + 32, rect.y, rect.width - 32, 32), "Customize", "Titlebar");
			rect.width -= 12;
			rect.height -= 32;
			rect.y += 32;

			orig = 0.5f;
			color = GUI.color;
			color.a = orig;
			GUI.color = color;
			GUI.Box(rect, String.Empty);
			orig = 1.0f;
			color = GUI.color;
			color.a = orig;
			GUI.color = color;

			GUILayout.BeginArea(rect);
			// The Customize panel shows the selected ship's Skinnable controls, if it has that
			// component.
			Skinnable skinnable = unit.GetComponent<Skinnable>();
			if (skinnable) skinnable.Draw();
			GUILayout.EndArea();

			if (GUI.Button(new Rect(Screen.width / 2 - 150, Screen.height - 53, 300, 38), "Enter Galaxy", "Menu")) {
				loadGalaxy = true;
			}

			if (GUI.Button(new Rect(15, Screen.height - 53, 125, 38), "<< Exit", "Menu")) {
				StartCoroutine(EscapeToMain());
			}

			// Drawn after the panels so the dialog lies on top of them.
			if (renameUnit != null) DrawRenameUnit();

			GUI.depth = -51;
		}
	}

	/// <summary>
	/// Builds the lists and pivot that OnGUI and LateUpdate read, so it must finish before either
	/// runs.
	/// </summary>
	public virtual void Awake() {
		if (PlayerPrefs.HasKey(MasterMenu.thankYouKey)) populateThankYouItems = true;
		// An empty GameObject under this menu, at zero local position and rotation, serves as the
		// carousel pivot.
		GameObject g = new GameObject();
		childContainer = g.transform;
		childContainer.parent = transform;
		childContainer.localPosition = Vector3.zero;
		childContainer.localRotation = Quaternion.identity;

		Screen.showCursor = true;
		Time.timeScale = 1.0f;

		if (Zigfrak.game && Zigfrak.game.mainCamera) {
			BlurEffect blur = Zigfrak.game.mainCamera.GetComponent<BlurEffect>();
			if (blur) blur.enabled = true;
		}
		
		// The slot's galaxy defaults to Nautilus and is saved back when absent, so later reads of
		// the key find a value.
		galaxyName = GalaxyName.Nautilus;
		string key = "player." + Zigfrak.currentSlot + ".galaxy";
		if (PlayerPrefs.HasKey(key)) {
			galaxyName = (GalaxyName)PlayerPrefs.GetInt(key);
		} else {
			PlayerPrefs.SetInt(key, (int)galaxyName);
		}
		Zigfrak.currentGalaxy = galaxyName;
		
		fader = (FadeInOut)Camera.main.GetComponent(typeof(FadeInOut));

		// An empty slot gets its starter ship before the loop below reads the shipyard keys.
		if (String.IsNullOrEmpty(PlayerPrefs.GetString("player." + Zigfrak.currentSlot + ".shipyard.0"))) AddFallbackToShipyard();
		shipyardMembers = new Dictionary<string, bool>();
		// Four shipyard slots are read when MasterMenu.hash is empty, ten otherwise; keys beyond
		// that range are ignored.
		var shipyardSize = MasterMenu.hash == String.Empty ? 4 : 10;
		for (int i = 0; i < shipyardSize; i++) {
			key = "player." + Zigfrak.currentSlot + ".shipyard." + i;
			// Missing keys are skipped, so unitNames is compacted and can hold fewer names than
			// shipyardSize.
			if (PlayerPrefs.HasKey(key)) {
				var shipName = PlayerPrefs.GetString(key);
				unitNames.Add(shipName);
				shipyardMembers[shipName] = true;
			}
		}
		// LateUpdate undoes this reversal with unitNames.Count - currentShipIndex - 1 when it
		// loads the save.
		unitNames.Reverse();
		playerName = PlayerPrefs.GetString("player." + Zigfrak.currentSlot + ".name");
		Zigfrak.playerName = playerName;
		playerLevel = PlayerPrefs.GetInt("player." + Zigfrak.currentSlot + ".metric.Level");
		playerLocation = PlayerPrefs.GetString("player." + Zigfrak.currentSlot + ".location");

		int count = unitNames.Count;
		// A single ship is never spawned here; units stays empty and LateUpdate loads it directly.
		if (count == 1) return;

		// Each ship is positioned using the pivot's current rotation, then the pivot turns by rot.
		// With 4 ships rot is 90, ship yaws are 180, 90, 0 and -90, and after the loop the pivot
		// has turned a full 360 degrees.
		float rot = 360.0f / count;
		for (int i = 0; i < count; i++) {
			CombatUnit unit = CombatUnit.Spawn(unitNames[i], true, 1, false);
			// InverseTransformPoint uses the pivot's rotation at this step, which differs for each
			// ship because the pivot turns at the end of every pass.
			unit.transform.position = childContainer.InverseTransformPoint(new Vector3(0, 0, 1500));
			var unitAngle = 180 - rot * i;
			var unitRotation = unit.transform.rotation;
			var unitEulerAngles = unitRotation.eulerAngles;
			unitEulerAngles.y = unitAngle;
			unitRotation.eulerAngles = unitEulerAngles;
			unit.transform.rotation = unitRotation;
			units.Add(unit);
			var childContainerAngle = childContainer.rotation.eulerAngles.y + rot;
			var childContainerRotation = childContainer.rotation;
			var childContainerEulerAngles = childContainerRotation.eulerAngles;
			childContainerEulerAngles.y = childContainerAngle;
			childContainerRotation.eulerAngles = childContainerEulerAngles;
			childContainer.rotation = childContainerRotation;
		}

		// Parenting happens after placement so the pivot's turns in the loop do not carry earlier
		// ships along; setting the parent keeps their world poses.
		foreach (CombatUnit unit in units) {
			unit.transform.parent = childContainer;
		}

		PlaceboLoadingBar.Hide();
		InventoryUI.drawingAlternateToolbar = false;
	}

	/// <summary>
	/// Clears its flag before its first yield, so LateUpdate does not start it twice. Saves every
	/// ship's skin and records the chosen carousel index in Zigfrak.currentShipIndex.
	/// </summary>
	public virtual IEnumerator LoadGalaxy() {
		loadGalaxy = false;

		foreach (CombatUnit unit in units) {
			var skinnable = unit.GetComponent<Skinnable>();
			skinnable.SaveTextureToPrefs();
		}
		Zigfrak.currentShipIndex = selectedIndex;
		
		if (Zigfrak.game) { // during gameplay...
			Zigfrak.hideGUI = false;
			// Each carousel unit was spawned from the name at its index, so unitNames holds its
			// originalName even when a single ship left the carousel empty.
			string captureName = unitNames[selectedIndex];
			SubtitleConsole.Write("Switching to " + (units.Count > 0 ? units[selectedIndex].name : captureName) + "...");
			yield return null;
			// The new ship is spawned at the player's current level metric, then control moves
			// from the current player unit to it.
			CombatUnit newUnit = CombatUnit.Spawn(captureName, Zigfrak.playerKC.GetMetric(Metric.Level), false);
			Zigfrak.playerUnit.TransferControlTo(newUnit);

			BlurEffect blur = Zigfrak.game.mainCamera .GetComponent<BlurEffect>();
			if (blur) blur.enabled = false;
			Destroy(gameObject);
			PlaceboLoadingBar.Hide();
			yield break;
		}
		// Otherwise this menu must survive the scene change to finish the coroutine and hand off
		// to LateUpdate.
		DontDestroyOnLoad(gameObject);
		DontDestroyOnLoad(this);

		// Clearing these makes LateUpdate wait until the new scene sets a fresh game and
		// registrar.
		Registrar.current = null;
		Zigfrak.game = null;
		Zigfrak.hideGUI = false;
		PositionManager.loadingMap = false;

		yield return null;
		// The empty scene loads first and the galaxy scene is then added on top; currentGalaxy is
		// set again before the galaxy scene loads.
		async = Application.LoadLevelAsync("_Empty");
		yield return async;

		Zigfrak.currentGalaxy = galaxyName;
		async = Application.LoadLevelAdditiveAsync("_Galaxy");
		yield return async;

		// Hands off to LateUpdate, which waits for the galaxy scene's objects before restoring the
		// save.
		loadPlayer = true;
	}

	/// <summary>
	/// The flag is set first so OnGUI shows the loading bar and LateUpdate stops at once; a frame
	/// later scene 0 loads.
	/// </summary>
	public virtual IEnumerator EscapeToMain() {
		escapeToMain = true;
		yield return null;
		async = Application.LoadLevelAsync(0);
		yield return async;
	}

	/// <summary>
	/// Acts on the flags OnGUI sets, in priority order: a load request, then a pending save
	/// restore, then carousel motion and keys.
	/// </summary>
	public virtual void LateUpdate() {
		float direction = -1.0f;
		if (escapeToMain) return;

		if (selectedIndex != prevIndex) {
			audio.PlayOneShot(mouseOverBeep);
			prevIndex = selectedIndex;
		}
		if (loadGalaxy) {
			audio.PlayOneShot(mouseDownBeep);
			loading = true;
			StartCoroutine(LoadGalaxy());
		} else if (loadPlayer && Zigfrak.game && CommandToolbar.current && Registrar.current) {
			loadPlayer = false;
			loading = true;
			StatusConsole.Clear();
			SubtitleConsole.Clear();
			Zigfrak.hideGUI = true;
			// Maps the carousel index back to the order the names were read in before Awake
			// reversed them: with 3 ships, index 0 gives 3 - 0 - 1 = 2.
			SaveGame.LoadFromSlotWithShipIndex(Zigfrak.currentSlot, unitNames.Count - Zigfrak.currentShipIndex - 1);
			Zigfrak.Throw(ZigEvent.ChangedGalaxy, gameObject, null);
			gameObject.active = false; // ensure that this is removed before other object spawns are run
			Destroy(gameObject);
		} else {
			if (loading) return;
			int count = unitNames.Count;
			if (count == 0) return;
			// A single ship skips the carousel and loads at once.
			if (count == 1) {
				loading = true;
				loadGalaxy = true;
				return;
			}
			if (fader && fader.fadeDir != -1.0f) fader.fadeDir = (int)direction;

			float rot = 360.0f / count;
			// LerpAngle takes the shortest way round and clamps its factor at 1; because it starts
			// from the current angle each frame, the turn eases toward rot * selectedIndex and
			// lands on it once a second has passed since lerpTime.
			float rotateTo = Mathf.LerpAngle(childContainer.localRotation.eulerAngles.y, rot * selectedIndex, Time.time - lerpTime);
			
			var childContainerRotation = childContainer.localRotation;
			var childContainerEulerAngles = childContainerRotation.eulerAngles;
			childContainerEulerAngles.y = rotateTo;
			childContainerRotation.eulerAngles = childContainerEulerAngles;
			childContainer.localRotation = childContainerRotation;
			
			if (Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKeyDown(KeyCode.DownArrow)) {
				selectedIndex = (selectedIndex + 1) % (count);
				lerpTime = Time.time;
			} else if (Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKeyDown(KeyCode.UpArrow)) {
				// The C# remainder keeps the sign, so 0 - 1 gives -1 and adding count wraps it to
				// the last ship.
				selectedIndex = (selectedIndex - 1) % (count);
				if (selectedIndex < 0) selectedIndex += count;
				lerpTime = Time.time;
			} else if (Input.GetKeyDown(KeyCode.Return)) {
				loadGalaxy = true;
			} else if (Input.GetKeyDown(KeyCode.Escape)) {
				StartCoroutine(EscapeToMain());
			}
		}
	}

	/// <summary>
	/// Fills an empty slot with a starter profile: the fallback ship, default location, save time
	/// in Unix seconds, faction, level 1, items and default toolbar actions.
	/// </summary>
	public virtual void AddFallbackToShipyard() {
		var slot = Zigfrak.currentSlot;
		PlayerPrefs.SetString("player." + slot + ".shipyard.0", fallbackUnit.name);
		PlayerPrefs.SetString("player." + slot + ".location", defaultJumpTarget);
		PlayerPrefs.SetInt("player." + slot + ".savetime", (int)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0)).TotalSeconds);
		PlayerPrefs.SetInt("player." + slot + ".faction", (int)fallbackUnit.defaultFaction);
		PlayerPrefs.SetInt("player." + slot + ".metric.Level", 1);
		// One counter runs across every item source, so inventory keys follow on from each other;
		// a null item is skipped in SaveFallbackItem but still uses up its number.
		var i = 0;
		foreach (var itemSet in fallbackUnit.inventoryItemSets) {
			foreach (var item in itemSet.items) {
				SaveFallbackItem(item, i, slot);
				i++;
			}
		}
		if (fallbackUnit.weaponItemSet) {
			foreach (var item in fallbackUnit.weaponItemSet.items) {
				SaveFallbackItem(item, i, slot);
				i++;
			}
		}
		if (fallbackUnit.thrusterItemSet) {
			foreach (var item in fallbackUnit.thrusterItemSet.items) {
				SaveFallbackItem(item, i, slot);
				i++;
			}
		}
		foreach (var item in startingItems) {
			SaveFallbackItem(item, i, slot);
			i++;
		}
		// Thank-you items go to the bank and are numbered from 0 on their own.
		if (populateThankYouItems) {
			i = 0;
			foreach (var item in thankYouItems) {
				SaveThankYouItem(item, i, slot);
				i++;
			}
		}
		// Only these toolbar slots are filled; the others are left unset.
		PlayerPrefs.SetString("player." + slot + ".toolbar.7", "Toggle Mouse Mode");
		PlayerPrefs.SetString("player." + slot + ".toolbar.8", "Cruise");
		PlayerPrefs.SetString("player." + slot + ".toolbar.9", "Docking Control");
		PlayerPrefs.SetString("player." + slot + ".toolbar.10", "Show Inventory");
		PlayerPrefs.SetString("player." + slot + ".toolbar.11", "Mission List");
		PlayerPrefs.SetString("player." + slot + ".toolbar.12", "Fire Primary");
		PlayerPrefs.SetString("player." + slot + ".toolbar.13", "Fire Secondary");
		PlayerPrefs.SetString("player." + slot + ".toolbar.14", "Fire Tertiary");
		PlayerPrefs.SetString("player." + slot + ".toolbar.15", "Launch Drones");
		PlayerPrefs.SetString("player." + slot + ".toolbar.20", "Jump");
		PlayerPrefs.SetString("player." + slot + ".toolbar.21", "Map");
		PlayerPrefs.SetString("player." + slot + ".toolbar.22", "Zoom Out");
		PlayerPrefs.SetString("player." + slot + ".toolbar.23", "Zoom In");
	}

	/// <summary>
	/// Writes one item under inventory.&lt;i&gt; at full durability; nothing is written for a null
	/// item.
	/// </summary>
	public virtual void SaveFallbackItem(Item item, int i, int slot) {
		if (!item) return;
		var key = "player." + slot + ".inventory." + i;
		PlayerPrefs.SetString(key + ".name", item.name);
		PlayerPrefs.SetInt(key + ".index", item.stackIndex);
		PlayerPrefs.SetFloat(key + ".durability", item.maxDurability);
		PlayerPrefs.SetString(key + ".id", item.id);
		PlayerPrefs.SetString(key + ".ctime", Convert.ToString(item.CTime()));
	}

	/// <summary>
	/// Writes the same fields as SaveFallbackItem, but under bank.&lt;i&gt;.
	/// </summary>
	public virtual void SaveThankYouItem(Item item, int i, int slot) {
		if (!item) return;
		var key = "player." + slot + ".bank." + i;
		PlayerPrefs.SetString(key + ".name", item.name);
		PlayerPrefs.SetInt(key + ".index", item.stackIndex);
		PlayerPrefs.SetFloat(key + ".durability", item.maxDurability);
		PlayerPrefs.SetString(key + ".id", item.id);
		PlayerPrefs.SetString(key + ".ctime", Convert.ToString(item.CTime()));
	}

	/// <summary>
	/// The first quit request is cancelled so cleanup can run; CleanupAndQuit sets allowQuitting
	/// before quitting again, so the second request goes through.
	/// </summary>
	public virtual void OnApplicationQuit() {
		if (!allowQuitting) {
			Application.CancelQuit();
			StartCoroutine(CleanupAndQuit());
		}
	}

	/// <summary>
	/// Fullscreen state is read before switching to windowed mode, then stored under
	/// fullscreenModeKey as 1 or 0 a frame after the switch.
	/// </summary>
	public virtual IEnumerator CleanupAndQuit() {
		var wasFullScreen = Screen.fullScreen;
		Zigfrak.SetWindowedMode();
		yield return null;
		if (wasFullScreen) {
			PlayerPrefs.SetInt(Zigfrak.fullscreenModeKey, 1);
		} else {
			PlayerPrefs.SetInt(Zigfrak.fullscreenModeKey, 0);
		}
		
		allowQuitting = true;
		Application.Quit();
	}

	/// <summary>
	/// Draws the rename dialog each frame from OnGUI, but only while renameUnit is still the
	/// selected ship.
	/// </summary>
	public virtual void DrawRenameUnit() {
		if (renameUnit == null) return;
		var unit = units[selectedIndex];
		if (!unit) return;
		
		if (renameUnit != unit) {
			renameUnit = null;
			return;
		}

		BeginDialog("Rename " + renameUnit.name + "?", Color.white);
		GUILayout.Label("Give this unit in your shipyard a different name? This does not effect your character's name.");
		GUILayout.FlexibleSpace();
		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();
		// Input is capped at 16 characters, and whitespace is stripped on every frame.
		renameName = MasterMenu.PurgeWhitespace(GUILayout.TextField(renameName, 16, "UserText", GUILayout.Width(150)));
		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();
		GUILayout.FlexibleSpace();
		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();
		if (GUILayout.Button("Cancel", GUILayout.Width(75), GUILayout.Height(32))) {
			renameUnit = null;
			renameName = String.Empty;
		}
		if (GUILayout.Button("Done", GUILayout.Width(75), GUILayout.Height(32))) {
			// An empty name keeps the old one. The new name changes only the spawned unit's name,
			// which the list and subtitle show; unitNames is left unchanged.
			if (renameName != String.Empty) renameUnit.name = renameName;
			renameUnit = null;
			renameName = String.Empty;
		}
		GUILayout.EndHorizontal();
		EndDialog();
	}

	/// <summary>
	/// Draws a centred 400 by 180 frame with a title bar in the given colour and opens a GUILayout
	/// area below the title; each call must be paired with EndDialog, which closes that area.
	/// </summary>
	public virtual void BeginDialog(string title, Color color) {
		Rect rect = new Rect(Screen.width / 2 - 200, Screen.height / 2 - 90, 400, 180);
		
		GUI.Box(rect, String.Empty, "Window");
		GUI.Box(rect, String.Empty, "Window");
		// The ScrollView box is drawn 24 pixels wider, then the width is restored for the title
		// and area.
		rect.width += 24;
		GUI.Box(rect, String.Empty, "ScrollView");
		rect.width -= 24;
		
		GUI.contentColor = color;
		GUI.Box(new Rect(rect.x, rect.y, rect.width, 32), title, "Window");
		GUI.contentColor = Color.white;
		
		rect.y += 32;
		rect.height -= 32;
		GUILayout.BeginArea(rect);
	}

	public virtual void EndDialog() {
		GUILayout.Space(4);
		GUILayout.EndArea();
	}
}
