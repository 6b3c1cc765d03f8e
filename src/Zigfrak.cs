/*
 * Serves as the game's static hub, holding inspector-assigned colours, textures, sounds and
 * prefabs plus static references to the player's components, all reached through the instance
 * stored in game by Start. Throw and Sub forward events and subscriptions to Registrar.current
 * when they can and otherwise queue them for LateUpdate to drain. Flash, Ring, Bloom and Shake
 * drive camera and audio components cached in Start, with Ring and Shake rate-limited by static
 * timestamps. The quit path cancels the first quit request, cleans up in a coroutine, then quits
 * for real.
 */
using System;
using UnityEngine;
using System.Collections; 
using System.Collections.Generic;
using ThinksquirrelSoftware.Utilities;

[Serializable] 
public class Zigfrak : MonoBehaviour
{
	private static GameObject gameObj;
	public static Zigfrak game;
	public Camera mainCamera;
	public Camera systemCamera;
	public Camera transitionCamera;
	public Camera galaxyCamera;
	public Camera dockingCamera;
	public CameraController cameraController;
	public PositionManager positionManager;
	public Color red;
	public Color orange;
	public Color yellow;
	public Color green;
	public Color cyan;
	public Color blue;
	public Color indigo;
	public Color magenta;
	public Texture2D commandButtonTexture;
	public Texture2D cancelButtonTexture;
	public Texture2D inventoryTexture;
	public Texture2D equippedTexture;
	public Texture2D vendorTexture;
	public Texture2D lootTexture;
	public Texture2D dockTexture;
	public Texture2D undockTexture;
	public Texture2D refuelTexture;
	public Texture2D repairTexture;
	public Texture2D templateTexture;
	public Texture2D waypointTexture;
	public Texture2D missionTexture;
	public Texture2D warningTexture;
	public Texture2D warningIcon;
	public Texture2D dialogIcon;
	public Texture2D[] loadingTexture;
	public Texture2D[] leftHealthTexture;
	public Texture2D[] leftShieldTexture;
	public Texture2D[] rightHealthTexture;
	public Texture2D[] rightShieldTexture;
	public Texture2D expandedTexture;
	public Texture2D collapsedTexture;
	public Texture2D rightClueArrow;
	public Texture2D leftClueArrow;
	public Texture2D boxTexture;
	public Texture2D jumpTargetTexture;
	public Texture2D missionCompleteTexture;
	public Texture2D missionPendingTexture;
	public Texture2D missionRepeatTexture;
	public Texture2D pauseTexture;
	public Texture2D resumeTexture;
	public Texture2D directionArrow;
	public Texture2D mapArrow;
	public Texture2D searchArrow;
	public Texture2D targetMarker;
	public Texture2D pickupMarker;
	public Texture2D interactMarker;
	public Texture2D xMarker;
	public Texture2D tradeCurrencyTexture;
	public Texture2D federatedCurrencyTexture;
	public Texture2D insigniaCurrencyTexture;
	public Texture2D relicCurrencyTexture;
	public Texture2D artifactCurrencyTexture;
	public Texture2D icosphereCurrencyTexture;
	public Texture2D darkMatterTexture;
	public Texture2D mineralResourceTexture;
	public Texture2D energyResourceTexture;
	public Texture2D exoticResourceTexture;
	public Texture2D nuclearResourceTexture;
	public Texture2D xenoidResearchTexture;
	public Texture2D guardianResearchTexture;
	public Texture2D skullTexture;
	public Texture2D toolbarBackground;
	public Item genericEffect;
	public Item lastChanceEffect;
	public static Transform player;
	public static CombatUnit playerUnit;
	public static TargetAcquire playerTA;
	public static TakeDamage playerTD;
	public static KillCount playerKC;
	public static Inventory playerInventory;
	public static Autopilot playerAutopilot;
	public static Dock playerDock;
	public static string playerName = String.Empty;
	public Inventory playerBank;
	public Inventory playerStarterItems;
	public Inventory playerTemplates;
	public Transform jumpEffect;
	public Transform jumpEffectTrail;
	public Transform jumpOutEffect;
	public Transform jumpOutEffectTrail;
	public Transform thrustEffect;
	public AudioClip mouseOverBeep;
	public AudioClip mouseDownBeep;
	public AudioClip dockSound;
	public AudioClip undockSound;
	public AudioClip errorSound;
	public AudioClip actionSound;
	public AudioClip missionCompleteSound;
	public AudioClip[] tinnitusTones;
	public AudioClip engineSound;
	
	// Accessory prefabs.
	public Transform wormholePrefab;
	
	public AudioListener listener;
	
	public ItemSet startingCurrencySet;
	public Item healthPack;
	public Item shieldPack;
	
	// Engine related
	public static bool hideGUI;
	public static GalaxyName currentGalaxy;
	public static int currentSlot;
	public static int currentShipIndex;
	/// <summary>
	/// PlayerPrefs key holding 1 for fullscreen and 0 for windowed, written by SetWindowedMode,
	/// SetFullscreenMode and CleanupAndQuit.
	/// </summary>
	public static string fullscreenModeKey = "zigfrak.launchInFullscreen";
	public static string fullscreenWidthKey = "zigfrak.fullscreenRes.width";
	public static string fullscreenHeightKey = "zigfrak.fullscreenRes.height";
	public static string windowedWidthKey = "zigfrak.windowedRes.width";
	public static string windowedHeightKey = "zigfrak.windowedRes.height";
	/// <summary>
	/// While false, Throw and Sub queue every event and subscription except instant events that
	/// find a registrar.
	/// </summary>
	public static bool started;
	/// <summary>
	/// Unix seconds captured in Start; RealTime measures elapsed time from this value.
	/// </summary>
	public static double startTime;
	
	/// <summary>
	/// Cached Registrar.current; LateUpdate retries the lookup each frame until one exists.
	/// </summary>
	private Registrar reg;
	
	// Screen settings
	public static Resolution fullscreenRes;
	public static Resolution windowedRes;
	/// <summary>
	/// Stays false until CleanupAndQuit finishes, so OnApplicationQuit cancels every quit request
	/// before that point.
	/// </summary>
	private bool allowQuitting;
	/// <summary>
	/// Set on the first quit request and never cleared here; PauseGame returns early once it is
	/// true.
	/// </summary>
	public static bool isQuitting;
	public static bool switchingScreenMode;
	
	// Events that are instant for certain tasks, but not all.
	public static Dictionary<ZigEvent, bool> instantEvents = new Dictionary<ZigEvent, bool>();
	
	// Queued event and subscription lists
	public static List<RegistrarEvent> throwQueue = new List<RegistrarEvent>();
	/// <summary>
	/// Subscriptions waiting for LateUpdate; while any remain, Throw queues new events and
	/// LateUpdate throws none of the queued ones.
	/// </summary>
	public static List<RegistrarSubscription> subQueue = new List<RegistrarSubscription>();

	// Post-processing effects
	public static float nextHeartbeat;
	private static oatHDR hdr;
	private static CameraShake mainShake;
	private static CameraShake systemShake;
	private static CameraShake galaxyShake;
	public static AudioHighPassFilter highPass;
	/// <summary>
	/// Earliest Time.time at which Ring may fire again; Ring pushes it 60 seconds ahead.
	/// </summary>
	private static float nextRing;
	/// <summary>
	/// Earliest Time.time at which Shake may run again; Shake pushes it 30 seconds ahead.
	/// </summary>
	private static float nextShake;
	private static MotionBlur motionBlur;

	// For hashing names
	public static Dictionary<string, bool> shipyardShipNames;
	
	public void Start() 
	{
		if (game) // If a previous instance exists...
		{
			Destroy(game.gameObject); // Get rid of it,
			System.GC.Collect (); // and collect garbage.
		}
		game = this;
		// Wall-clock reference point, so RealTime keeps counting while Time.timeScale is 0.
		startTime = UnixTime();
		// Set up the player's audio options.
		AudioListener.volume = Options.masterVolume * 0.01f;
		// Set up post-processing effect references.
		hdr = mainCamera.GetComponent<oatHDR>();
		mainShake = mainCamera.GetComponent<CameraShake>();
		systemShake = systemCamera.GetComponent<CameraShake>();
		galaxyShake = galaxyCamera.GetComponent<CameraShake>();
		highPass = listener.GetComponent<AudioHighPassFilter>();
		motionBlur = mainCamera.GetComponent<MotionBlur>();
		// Loads up to ten saved shipyard names for the current slot, e.g. slot 2 reads keys
		// "player.2.shipyard.0" through "player.2.shipyard.9"; the dictionary acts as a set, so a
		// repeated name collapses into one entry and missing keys are skipped.
		shipyardShipNames = new Dictionary<string, bool>();
		for (int i = 0; i < 10; i++) 
		{
			string key = "player." + currentSlot + ".shipyard." + i;
			if (PlayerPrefs.HasKey(key)) shipyardShipNames[PlayerPrefs.GetString(key)] = true;
		}
	}
	
	// Flashes the screen briefly in white.
	public static void Flash()
	{
		// Silently does nothing when there is no instance or the player disabled full-screen
		// flashes.
		if (!game || !Options.fullScreenFlash) return;
		FadeInOut fadeInOut = game.positionManager.fader;
		// This only makes the fader opaque white; nothing here lowers the alpha again.
		if (fadeInOut) 
		{
			fadeInOut.color = Color.white;
			fadeInOut.alpha = 1;
		}
	}
	
	public static void Ring()
	{
		if (!game) return;
		// Time.time is scaled game time, so the 60-second cooldown does not elapse while the game
		// is paused.
		if (Time.time < nextRing) return;
		nextRing = Time.time + 60;
		// A high-pass cutoff at the top of the audible range strips almost all other sound,
		// leaving the tone below to stand out.
		highPass.cutoffFrequency = 20000;
		// Requires at least one clip in tinnitusTones; the integer Random.Range excludes its upper
		// bound, so indexes run from 0 to Length - 1.
		AudioClip randomTone = game.tinnitusTones[UnityEngine.Random.Range(0, game.tinnitusTones.Length)];
		game.systemCamera.audio.PlayOneShot(randomTone); 
	}
	
	public static void Bloom()
	{
		// Has no cooldown or instance check, unlike Ring and Shake; it only sets fixed values on
		// the cached components.
		hdr.exposure = 7.5f;
		hdr.tone = 1.0f;
		motionBlur.blurAmount = 0.625f;
	}
	
	public static void Shake(int numberOfShakes, Vector3 shakeAmount, Vector3 rotationAmount, float distance, float speed, float decay)
	{	
		// Calls within 30 seconds of the last accepted shake are dropped entirely, not deferred.
		if (Time.time < nextShake) return;
		nextShake = Time.time + 30;
		CameraShake.SetSeed();
		mainShake.DoShake(numberOfShakes, shakeAmount, rotationAmount, distance, speed, decay);  
		// Each camera gets a scaled-down copy of the shake; with shakeAmount (10,10,10) and
		// distance 100, the system camera gets (1,1,1) and 5, and the galaxy camera (0.1,0.1,0.1)
		// and 0.05, while rotation, speed and decay stay unchanged.
		systemShake.DoShake(numberOfShakes, shakeAmount*0.1f, rotationAmount, distance*0.05f, speed, decay);
		galaxyShake.DoShake(numberOfShakes, shakeAmount*0.01f, rotationAmount, distance*0.0005f, speed, decay);
		motionBlur.blurAmount = 0.625f;
	}
	
	public void LateUpdate()
	{
		// Convenience method to get the object we need to throw our
		// events at, and to buffer events when they're thrown early on.
		if (!reg) reg = Registrar.current;
		if (!reg) return; // Do nothing if the registrar doesn't exist yet.
		float timeNow = Time.realtimeSinceStartup;

		// Process event queue to Throw the actual events...
		if (subQueue.Count > 0)
		{
			// Count is read once before the loop, so entries appended while processing wait for
			// the next frame instead of extending this loop.
			for (int i = 0, count = subQueue.Count; i < count; i++)
			{
				RegistrarSubscription sub;
				sub = subQueue[0];
				subQueue.RemoveAt(0);
				reg.Sub(sub);
			}
		} else
		{
			if (throwQueue.Count > 0)
			{
				// Events wait while any subscription is still queued, so subscribers are
				// registered before events reach them.
				for (int j = 0, count = throwQueue.Count; j < count; j++)
				{
					RegistrarEvent e;
					e = throwQueue[0];
					throwQueue.RemoveAt(0);
					// The registrar's return value is not checked here, so a dequeued event is not
					// put back on the queue by this loop.
					reg.Throw(e);
				}
			}
		}
	}
	
	public static void ThrowDelayed(ZigEvent eventName, GameObject obj1, GameObject obj2)
	{
		// Always queues, skipping the instant-event and started checks; the event reaches the
		// registrar only when LateUpdate drains the queue.
		RegistrarEvent newEvent = new RegistrarEvent(eventName, obj1, obj2);
		throwQueue.Add(newEvent);
	}
	
	public static void Throw(ZigEvent eventName, GameObject obj1, GameObject obj2)
	{
		// Events queue whenever there is no registrar, started is false, either queue holds items,
		// or the registrar's Throw returns false; because of short-circuiting, the direct Throw is
		// only tried when none of the earlier conditions applies, which keeps new events behind
		// older queued ones.
		Registrar r = Registrar.current;
		// Instant events skip the started and queue checks, and their result is ignored; without a
		// registrar they fall through to the queue.
		if (r && instantEvents.ContainsKey(eventName)) r.Throw(eventName, obj1, obj2);
		else if (!r || !started || subQueue.Count > 0 || throwQueue.Count > 0 || !r.Throw(eventName, obj1, obj2)) ThrowDelayed(eventName, obj1, obj2);
	}
	
	public static void Sub(ZigEvent eventName, GameObject target)
	{
		Registrar r = Registrar.current;
		// Unlike Throw, Sub ignores existing queues: once started is true and a registrar exists,
		// the subscription is tried directly and queued only if Sub returns false.
		if (r && instantEvents.ContainsKey(eventName)) r.Sub(eventName, target);
		else if (!started || !r || !r.Sub(eventName, target))
		{
			RegistrarSubscription newSub = new RegistrarSubscription(eventName, target);
			subQueue.Add(newSub);
		}
	}
	
	// Called when asked to pause the game.
	public static void PauseGame()
	{
		// Once quitting has begun, pausing is ignored so it cannot save or change the screen
		// during cleanup.
		if (isQuitting) return;
		System.GC.Collect();
		// Pausing not allowed while docked with the inventory open.
		if (playerInventory && playerInventory.drawInventory 
		&& playerDock && playerDock.dockingState == DockingState.Docked) return;
		// The GUI stays visible when the inventory is open, so a paused inventory can still be
		// drawn.
		if (!playerInventory || !playerInventory.drawInventory) hideGUI = true;
		// Guarding on timeScale keeps a repeated pause request from rewriting the subtitle.
		if (Time.timeScale != 0)
		{
			Time.timeScale = 0;
			SubtitleConsole.Clear();
			SubtitleConsole.Write("Game Paused", game.orange);
		}
		// Set the screen to dark gray, with a background blur.
		if (game)
		{
			game.positionManager.showMap = false;
			BlurEffect blur = game.mainCamera.GetComponent<BlurEffect>();
			blur.enabled = true;
			FadeInOut screenFadeEffect = game.mainCamera.GetComponent<FadeInOut>();
			screenFadeEffect.color = Color.black;
			screenFadeEffect.alpha = 0.5f;
		}
		// Every accepted pause saves the current slot and flushes PlayerPrefs to disk.
		SaveGame.SaveInSlot(currentSlot);
		PlayerPrefs.Save();
	}
	
	// Called when asked to un-pause the game.
	public static void ResumeGame()
	{
		System.GC.Collect();
		// As in PauseGame, the guard keeps a repeated resume from rewriting the subtitle.
		if (Time.timeScale != 1)
		{
			Time.timeScale = 1;
			SubtitleConsole.Clear();
			SubtitleConsole.Write("Game Resumed", game.green);
		}
		// Set the screen back to normal, with no background blur.
		if (game && game.mainCamera)
		{
			BlurEffect blur = game.mainCamera.GetComponent<BlurEffect>();
			blur.enabled = false;
		}
		// Show GUI as necessary
		if (game && game.cameraController.cameraMode == CameraMode.Player) hideGUI = false;
	}
	
	// Function for getting the current unix time in double format.
	public static double UnixTime()
	{
		// Seconds since the Unix epoch as a double, fraction included; e.g. half a second past a
		// whole second yields a value ending in .5.
		return (System.DateTime.UtcNow - new System.DateTime(1970, 1, 1, 0, 0, 0)).TotalSeconds;
	}
	
	// Function for getting how long the game has been running in double format.
	public static double RealTime()
	{
		// With startTime 1000.0 and UnixTime() returning 1090.5, the result is 90.5 seconds,
		// pauses included.
		return (UnixTime() - startTime);
	}
	
	public static void DestroyWithMethod(GameObject @object, DestroyMethod method)
	{
		// Destroy and RecycleObject map to Unity destruction and Recycler.Deactivate; any other
		// value activates the object and asks its scripts to recycle themselves.
		switch (method)
		{
			case DestroyMethod.Destroy : 
				GameObject.Destroy(@object);
				break;
			case DestroyMethod.RecycleObject :
				Recycler.Deactivate(@object);
				break;
			default :
				@object.active = true;
				// DontRequireReceiver means an object with no Recycle method is left untouched
				// instead of logging an error.
				@object.SendMessage("Recycle", SendMessageOptions.DontRequireReceiver); 
				break;
		}
	}
	
	public static void DestroyWithMethod(GameObject @object, DestroyMethod method, float time)
	{
		// An existing timer is reused, so a later call replaces the method and time of an earlier
		// one on the same object.
		DeactivationTimer deactivationTimer = @object.GetComponent<DeactivationTimer>();
		if(!deactivationTimer) deactivationTimer = @object.AddComponent<DeactivationTimer>();
		deactivationTimer.destroyMethod = method;
		deactivationTimer.SetTime(time);
	}
	
	public static bool ObjectIsNull(object o)
	{
		// Unity objects use Unity's overloaded truth test, which also reports destroyed objects as
		// null; a plain reference comparison would miss those.
		if (o is UnityEngine.Object) return !(UnityEngine.Object)o;
		return o == null;
	}
	
	public static bool ItemIsNullOrInactive(object o)
	{
		if (ObjectIsNull(o)) return true;
		// The argument must be null, destroyed, or an Item; any other type makes this cast throw
		// InvalidCastException.
		Item i = (Item)o;
		return !i.gameObject.active;
	}
	
	public static void SetWindowedMode()
	{
		Options.fullScreenMode = false;
		// SetResolution is only called when the mode or size differs, so an already matching
		// window is not reset.
		if (Screen.fullScreen || windowedRes.width != Screen.width || windowedRes.height != Screen.height)
			Screen.SetResolution(windowedRes.width, windowedRes.height, false);
		PlayerPrefs.SetInt(fullscreenModeKey, 0);
	}
	
	public static void SetFullscreenMode()
	{
		Options.fullScreenMode = true;
		// Same check as SetWindowedMode, but against fullscreenRes and requiring fullscreen.
		if (!Screen.fullScreen || fullscreenRes.width != Screen.width || fullscreenRes.height != Screen.height)
			Screen.SetResolution(fullscreenRes.width, fullscreenRes.height, true);
		PlayerPrefs.SetInt(fullscreenModeKey, 1);
	}
	
	public void OnApplicationQuit() 
	{
		// Setting isQuitting even on a cancelled attempt stops PauseGame from acting during
		// cleanup.
		isQuitting = true;
		if (!allowQuitting)
		{
			// The first quit is cancelled so CleanupAndQuit can save and tear down first; it sets
			// allowQuitting before calling Quit again, so that second request passes.
			Application.CancelQuit();
			StartCoroutine(CleanupAndQuit());
		}
	}
	
	public IEnumerator CleanupAndQuit()
	{
		// Save game and be ready to quit.
		SaveGame.SaveInSlot(currentSlot);
		// Actually make sure that we destroy everything before we quit.
		bool wasFullScreen = Screen.fullScreen;
		// Restores timeScale to 1 first, because WaitForSeconds uses scaled time and would never
		// finish while paused.
		ResumeGame();
		SetWindowedMode();
		// Give the game some time to destroy everything.
		yield return new WaitForSeconds(0.25f);
		// Only root transforms are destroyed; their children go with them.
		Transform[] objects = (FindObjectsOfType(typeof(Transform)) as Transform[]);
		for (int i = 0; i < objects.Length; i++)
		{
			// The always-on camera and this hub survive, so the coroutine keeps running until
			// Application.Quit.
			if (objects[i].name == "Always-On Camera") continue;
			if (objects[i].parent != null) continue;
			if (objects[i].gameObject == gameObject) continue;
			GameObject.Destroy(objects[i].gameObject);
		}
		// Waits one frame because Destroy takes effect at the end of the frame.
		yield return null;
		// SetWindowedMode above wrote 0, so the mode saved before cleanup is restored here and the
		// next launch uses it.
		if (wasFullScreen) PlayerPrefs.SetInt(fullscreenModeKey, 1);
		else PlayerPrefs.SetInt(fullscreenModeKey, 0);
		allowQuitting = true;
		// And finally...
		Application.Quit();
	}

	public void Main()
	{
		// Cleared first because Dictionary.Add throws on a duplicate key if this runs again; only
		// the keys are consulted by Throw and Sub, never the bool values.
		instantEvents.Clear();
		instantEvents.Add(ZigEvent.SetJumpTarget, true);
		instantEvents.Add(ZigEvent.UsedJumpDrive, true);
		instantEvents.Add(ZigEvent.UsedPrefab, true);
		instantEvents.Add(ZigEvent.EnteredSystem, true);
		instantEvents.Add(ZigEvent.EnteredArea, true);
		instantEvents.Add(ZigEvent.ExitedSystem, true);
		instantEvents.Add(ZigEvent.ExitedArea, true);
		instantEvents.Add(ZigEvent.EquippedItem, true);
		instantEvents.Add(ZigEvent.UnequippedItem, true);
		instantEvents.Add(ZigEvent.CompletedMissionObjectives, true);
		instantEvents.Add(ZigEvent.AbortedMission, true);
		instantEvents.Add(ZigEvent.HandedInMission, true);
		instantEvents.Add(ZigEvent.AcceptedMission, true);
		instantEvents.Add(ZigEvent.FailedMission, true);
		instantEvents.Add(ZigEvent.ShouldUpdateWaypoints, true);
		instantEvents.Add(ZigEvent.DestroyedTarget, true);
	}
}
