/*
 * Keeps the game's user settings in static fields, loads them from PlayerPrefs, pushes them into
 * engine and game systems, and draws an IMGUI options window with a General tab and a Key Bindings
 * tab. One component instance is kept alive across scene loads. Awake calls Restore to read the
 * saved values, each clamped to its range, and then Commit to apply them. OnGUI draws nothing
 * until drawGUI is set. The General tab edits the statics directly, Cancel re-reads them with
 * Restore, and Apply writes them to PlayerPrefs before calling Commit. Rebinding is a modal flow
 * shared with InputManager's pending and undefine fields: a binding button records the slot,
 * DrawPendingKey captures a key, CheckForDuplicateKey finds one clashing slot, and the prompt's
 * Apply writes the key and clears the clash.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Boo.Lang.Runtime;
using UnityEngine;
using UnityScript.Lang;

[Serializable]
public class Options : MonoBehaviour
{

	/// <summary>
	/// Assigned to GUI.skin at the start of each drawn OnGUI pass, so the custom style names passed
	/// as strings below (TitlebarButton, Titlebar, OptionLabel, Header, Scrolling and the rest) are
	/// looked up in this skin.
	/// </summary>
	public GUISkin mySkin;

	/// <summary>
	/// Gates the whole window: while it is false, OnGUI draws nothing and drops any pending rebind.
	/// The Close, Cancel, Apply and Done buttons set it back to false, and nothing in this class
	/// sets it to true.
	/// </summary>
	public static bool drawGUI;

	public Font smallFont;

	public Font mediumFont;

	public Font largeFont;

	/// <summary>
	/// The live instance; Awake destroys any earlier one, so only the newest Options component
	/// keeps running after a scene load.
	/// </summary>
	public static Options current;

	/// <summary>
	/// Never assigned in the static constructor, so it keeps the default 0, as do the three volume
	/// minimums below. That gives difficulty a 0 to 2 range and each volume a 0 to 100 range.
	/// </summary>
	public static int minDifficulty;

	public static int minAmbientVolume;

	public static int minMusicVolume;

	public static int minMasterVolume;

	public static int fontSize;

	public static int defaultFontSize;

	public static int minFontSize;

	/// <summary>
	/// Commit writes this to PlayerPrefs under Zigfrak.fullscreenModeKey and chooses full-screen or
	/// windowed mode from it on every call.
	/// </summary>
	public static bool fullScreenMode;

	public static bool enableDebugMenu;

	public static bool trackHorizon;

	public static bool announceMusicTracks;

	public static bool showPlayerPortrait;

	public static bool showTargetPortrait;

	public static bool useBloom;

	public static bool showHeading;

	public static bool drawResolutions;

	/// <summary>
	/// Layout constants in pixels shared by every row. labelWidth also serves as the left indent
	/// for toggles, so they line up under the slider columns.
	/// </summary>
	public static int lineHeight;

	public static int labelWidth;

	public static int valueWidth;

	/// <summary>
	/// Names of GUIStyles in mySkin, passed as strings to the GUILayout calls.
	/// </summary>
	public static string labelStyle;

	public static string valueStyle;

	public static string headerStyle;

	public static int headerWidth;

	public static int headerHeight;

	public static int spacerWidth;

	/// <summary>
	/// Each numeric setting follows one pattern: a current value edited by the UI, a default for
	/// first run and for the Defaults button, min and max bounds used both by Restore's clamp and
	/// by the slider, and a PlayerPrefs key.
	/// </summary>
	public static int difficulty;

	public static int defaultDifficulty;

	public static int maxDifficulty;

	public static string difficultyKey;

	public static int sensitivity;

	public static int defaultSensitivity;

	public static int minSensitivity;

	public static int maxSensitivity;

	public static string sensitivityKey;

	/// <summary>
	/// Stored as a percent and passed to ControlTarget.sensitivity by Commit as a factor, so 100
	/// becomes 1.0 and 150 becomes 1.5.
	/// </summary>
	public static int keyboardSensitivity;

	public static int defaultKeyboardSensitivity;

	public static int minKeyboardSensitivity;

	public static int maxKeyboardSensitivity;

	public static string keyboardSensitivityKey;

	/// <summary>
	/// Volumes are percents that Commit scales by 0.01, so the default ambient value of 20 becomes
	/// an AudioSource volume of 0.2.
	/// </summary>
	public static int ambientVolume;

	public static int defaultAmbientVolume;

	public static int maxAmbientVolume;

	public static string ambientVolumeKey;

	public static int musicVolume;

	public static int defaultMusicVolume;

	public static int maxMusicVolume;

	public static string musicVolumeKey;

	public static int masterVolume;

	public static int defaultMasterVolume;

	public static int maxMasterVolume;

	public static string masterVolumeKey;

	/// <summary>
	/// Cast straight to Unity's QualityLevel enum in Commit and in the slider label, so the 3 to 5
	/// range selects the top three of that enum's six levels.
	/// </summary>
	public static int qualityLevel;

	public static int defaultQualityLevel;

	public static int minQualityLevel;

	public static int maxQualityLevel;

	public static string qualityLevelKey;

	public static int fov;

	public static int defaultFOV;

	public static int minFOV;

	public static int maxFOV;

	public static string fovKey;

	public static int exposure;

	public static int defaultExposure;

	public static int minExposure;

	public static int maxExposure;

	public static string exposureKey;

	/// <summary>
	/// Physics step in units of 1e-5 seconds: 1666 is 0.01666 s, about 60 steps a second. The 833
	/// to 5000 range spans roughly 120 down to 20 steps a second.
	/// </summary>
	public static int timeStep;

	public static int defaultTimeStep;

	public static int minTimeStep;

	public static int maxTimeStep;

	public static string timeStepKey;

	/// <summary>
	/// Derived from the time step rather than stored. Each raw field holds the unrounded slider
	/// position, and the plain field next to it holds the value that is applied.
	/// </summary>
	public static int rawPhysicsFrameRate;

	public static int physicsFrameRate;

	/// <summary>
	/// Slider position for the frame-rate cap. targetFrameRate is this value rounded down to a
	/// multiple of 10, and only the rounded value is saved and applied.
	/// </summary>
	public static int rawTargetFrameRate;

	public static int targetFrameRate;

	public static int defaultTargetFrameRate;

	public static int minTargetFrameRate;

	public static int maxTargetFrameRate;

	public static string targetFrameRateKey;

	/// <summary>
	/// DrawExpando swaps these icons: a closed section shows expandedTexture and an open one shows
	/// collapsedTexture.
	/// </summary>
	public Texture2D collapsedTexture;

	public Texture2D expandedTexture;

	/// <summary>
	/// Drawn on the window's top-left button, which saves the key bindings and hides the window.
	/// </summary>
	public Texture2D closeTexture;

	public Texture2D arrowTexture;

	public static int maxFontSize;

	public static string fontSizeKey;

	/// <summary>
	/// Bool settings are stored in PlayerPrefs as 1 or 0. Restore treats only 1 as true, and when
	/// the key is absent the value set in the static constructor is kept.
	/// </summary>
	public static bool effectDetails;

	public static string effectDetailsKey;

	public static bool showDrones;

	public static string showDronesKey;

	public static string enableDebugMenuKey;

	public static string trackHorizonKey;

	public static string announceMusicTracksKey;

	public static bool autoHideXHairs;

	public static string xHairsKey;

	public static bool showBarDividers;

	public static string showBarDividersKey;

	public static bool autoHideToolbar;

	public static string autoHideToolbarKey;

	public static bool drawToolbarBg;

	public static string drawToolbarBgKey;

	public static string showPlayerPortraitKey;

	public static string showTargetPortraitKey;

	public static bool showXPWithStats;

	public static string showXPWithStatsKey;

	public static bool showStatsWithXHairs;

	public static string showStatsWithXHairsKey;

	public static bool showStatsWithTargetMarker;

	public static string showStatsWithTargetMarkerKey;

	public static string useBloomKey;

	public static string showHeadingKey;

	/// <summary>
	/// These two keys persist inversion flags that live on ControlTarget and CameraController, not
	/// on this class. invertYKey goes with keyboard steering and invertYMouseKey with mouse
	/// steering.
	/// </summary>
	public static string invertYKey;

	public static string invertYMouseKey;

	public static bool fullScreenFlash;

	public static string fullScreenFlashKey;

	/// <summary>
	/// Scroll offset of the window body, kept between frames so the view stays where it was. Both
	/// tabs share it.
	/// </summary>
	private Vector2 scrollPos;

	/// <summary>
	/// True once the rebind prompt has its starting key. It stops DrawPendingKey from reloading
	/// currentKey from the old binding on every event, and only the prompt's Cancel and Apply clear
	/// it.
	/// </summary>
	private bool gotKey;

	/// <summary>
	/// Key shown in the rebind prompt and written by its Apply; the binding buttons reset it to
	/// None.
	/// </summary>
	private KeyCode currentKey;

	/// <summary>
	/// The slot's binding at the moment its button was clicked. The prompt shows the "not in use"
	/// note only when currentKey differs from it.
	/// </summary>
	private KeyCode replaceKey;

	/// <summary>
	/// Selects the tab: true draws DrawKeybinds and false draws DrawGeneralOptions.
	/// </summary>
	private bool drawKeybinds;

	/// <summary>
	/// Open or closed state of every collapsible section, keyed by the key passed to DrawExpando.
	/// Being static, it is shared by both tabs and keeps its state while the window is hidden.
	/// </summary>
	private static Dictionary<string, bool> expandoSections;

	/// <summary>
	/// Seeds every current value equal to its default, so the statics hold usable values even
	/// before Restore runs. Any field not listed here keeps 0, false or null.
	/// </summary>
	static Options()
	{
		lineHeight = 16;
		labelWidth = 150;
		valueWidth = 85;
		labelStyle = "OptionLabel";
		valueStyle = "OptionValue";
		headerStyle = "Header";
		headerWidth = 120;
		headerHeight = 32;
		spacerWidth = 8;
		difficulty = 1;
		defaultDifficulty = 1;
		maxDifficulty = 2;
		// PlayerPrefs key names. Renaming one leaves values saved under the old name unread, and
		// Restore then falls back to the default.
		difficultyKey = "zigfrak.options.difficulty";
		sensitivity = 63;
		defaultSensitivity = 63;
		minSensitivity = 25;
		maxSensitivity = 400;
		sensitivityKey = "zigfrak.options.sensitivity";
		keyboardSensitivity = 100;
		defaultKeyboardSensitivity = 100;
		minKeyboardSensitivity = 50;
		maxKeyboardSensitivity = 200;
		keyboardSensitivityKey = "zigfrak.options.keyboardSensitivity";
		ambientVolume = 20;
		defaultAmbientVolume = 20;
		maxAmbientVolume = 100;
		ambientVolumeKey = "zigfrak.options.ambientVolume";
		musicVolume = 50;
		defaultMusicVolume = 50;
		maxMusicVolume = 100;
		musicVolumeKey = "zigfrak.options.musicVolume";
		masterVolume = 100;
		defaultMasterVolume = 100;
		maxMasterVolume = 100;
		masterVolumeKey = "zigfrak.options.masterVolume";
		qualityLevel = 3;
		defaultQualityLevel = 3;
		minQualityLevel = 3;
		maxQualityLevel = 5;
		qualityLevelKey = "zigfrak.options.qualityLevel";
		fov = 75;
		defaultFOV = 75;
		minFOV = 45;
		maxFOV = 120;
		fovKey = "zigfrak.options.fieldOfView";
		exposure = 125;
		defaultExposure = 125;
		minExposure = 75;
		maxExposure = 250;
		exposureKey = "zigfrak.options.exposure";
		timeStep = 1666;
		defaultTimeStep = 1666;
		minTimeStep = 833;
		maxTimeStep = 5000;
		timeStepKey = "zigfrak.options.timeStep";
		// Both frame-rate pairs start at 60 to match the 1666 time step; Restore recomputes the
		// physics pair from the time step anyway.
		rawPhysicsFrameRate = 60;
		physicsFrameRate = 60;
		rawTargetFrameRate = 60;
		targetFrameRate = 60;
		defaultTargetFrameRate = 60;
		minTargetFrameRate = 30;
		maxTargetFrameRate = 120;
		targetFrameRateKey = "zigfrak.options.targetFrameRate";
		maxFontSize = 2;
		fontSizeKey = "zigfrak.options.fontSize";
		effectDetails = true;
		effectDetailsKey = "zigfrak.options.effectDetails";
		showDrones = true;
		showDronesKey = "zigfrak.options.showDrones";
		enableDebugMenuKey = "zigfrak.options.enableDebugMenu";
		trackHorizonKey = "zigfrak.options.trackHorizon";
		announceMusicTracksKey = "zigfrak.options.announceMusicTracks";
		autoHideXHairs = true;
		xHairsKey = "zigfrak.options.autoHideXHairs";
		showBarDividers = true;
		showBarDividersKey = "zigfrak.options.fancyBarsEnabled";
		autoHideToolbar = true;
		autoHideToolbarKey = "zigfrak.options.autoHideToolbar";
		drawToolbarBg = true;
		drawToolbarBgKey = "zigfrak.options.drawToolbarBg";
		showPlayerPortraitKey = "zigfrak.options.showPlayerPortrait";
		showTargetPortraitKey = "zigfrak.options.showTargetPortrait";
		showXPWithStats = true;
		showXPWithStatsKey = "zigfrak.options.showXPWithStats";
		showStatsWithXHairs = true;
		showStatsWithXHairsKey = "zigfrak.options.showStatsWithXHairs";
		showStatsWithTargetMarker = true;
		showStatsWithTargetMarkerKey = "zigfrak.options.showStatsWithTargetMarker";
		useBloomKey = "zigfrak.options.bloomEnabled";
		showHeadingKey = "zigfrak.options.showHeading";
		invertYKey = "zigfrak.options.invertYKey";
		invertYMouseKey = "zigfrak.options.invertYMouse";
		fullScreenFlash = true;
		fullScreenFlashKey = "zigfrak.options.fullScreenFlash";
		expandoSections = new Dictionary<string, bool>();
	}

	/// <summary>
	/// Singleton setup: an earlier instance's whole GameObject is destroyed, and this one is marked
	/// to survive scene loads.
	/// </summary>
	public virtual void Awake()
	{
		if (Options.current) Destroy(Options.current.gameObject);
		Options.current = this;
		DontDestroyOnLoad(gameObject);
		DontDestroyOnLoad(this);
		// Restore must run before Commit, so that the first Commit pushes the saved values, not
		// the static defaults, into audio, quality, physics timing and display mode.
		Restore();
		Commit();
	}

	/// <summary>
	/// Reads every saved setting back into the statics. An integer setting falls back to its
	/// default when its key is absent and is clamped to its range otherwise, so a stored
	/// sensitivity of 500 comes back as 400. Nothing is applied to the engine here; Commit does
	/// that. The General tab's Cancel calls Restore alone to discard unsaved edits.
	/// </summary>
	public virtual void Restore()
	{
		Options.difficulty = (!PlayerPrefs.HasKey(Options.difficultyKey) ? Options.defaultDifficulty : Mathf.Clamp(PlayerPrefs.GetInt(Options.difficultyKey), Options.minDifficulty, Options.maxDifficulty));
		Options.sensitivity = ((!PlayerPrefs.HasKey(Options.sensitivityKey) ? Options.defaultSensitivity : Mathf.Clamp(PlayerPrefs.GetInt(Options.sensitivityKey), Options.minSensitivity, Options.maxSensitivity)));
		Options.keyboardSensitivity = ((!PlayerPrefs.HasKey(Options.keyboardSensitivityKey) ? Options.defaultKeyboardSensitivity : Mathf.Clamp(PlayerPrefs.GetInt(Options.keyboardSensitivityKey), Options.minKeyboardSensitivity, Options.maxKeyboardSensitivity)));
		Options.ambientVolume = ((!PlayerPrefs.HasKey(Options.ambientVolumeKey) ? Options.defaultAmbientVolume : Mathf.Clamp(PlayerPrefs.GetInt(Options.ambientVolumeKey), Options.minAmbientVolume, Options.maxAmbientVolume)));
		Options.musicVolume = ((!PlayerPrefs.HasKey(Options.musicVolumeKey) ? Options.defaultMusicVolume : Mathf.Clamp(PlayerPrefs.GetInt(Options.musicVolumeKey), Options.minMusicVolume, Options.maxMusicVolume)));
		Options.masterVolume = ((!PlayerPrefs.HasKey(Options.masterVolumeKey) ? Options.defaultMasterVolume : Mathf.Clamp(PlayerPrefs.GetInt(Options.masterVolumeKey), Options.minMasterVolume, Options.maxMasterVolume)));
		Options.qualityLevel = ((!PlayerPrefs.HasKey(Options.qualityLevelKey) ? Options.defaultQualityLevel : Mathf.Clamp(PlayerPrefs.GetInt(Options.qualityLevelKey), Options.minQualityLevel, Options.maxQualityLevel)));
		Options.fov = ((!PlayerPrefs.HasKey(Options.fovKey) ? Options.defaultFOV : Mathf.Clamp(PlayerPrefs.GetInt(Options.fovKey), Options.minFOV, Options.maxFOV)));
		Options.exposure = ((!PlayerPrefs.HasKey(Options.exposureKey) ? Options.defaultExposure : Mathf.Clamp(PlayerPrefs.GetInt(Options.exposureKey), Options.minExposure, Options.maxExposure)));
		Options.timeStep = ((!PlayerPrefs.HasKey(Options.timeStepKey) ? Options.defaultTimeStep : Mathf.Clamp(PlayerPrefs.GetInt(Options.timeStepKey), Options.minTimeStep, Options.maxTimeStep)));
		// The physics rate is derived, not stored: 1 / (1666 * 1e-5) is about 60.02, which
		// truncates to 60, and a saved 833 gives 120.
		Options.physicsFrameRate = (int)(1f / (Options.timeStep * 1E-05f));
		Options.rawPhysicsFrameRate = Options.physicsFrameRate;
		// The saved rate is clamped to 30 to 120 but not rounded here; rounding to a multiple of
		// 10 happens only when the Advanced slider is drawn.
		Options.targetFrameRate = ((!PlayerPrefs.HasKey(Options.targetFrameRateKey) ? Options.defaultTargetFrameRate : Mathf.Clamp(PlayerPrefs.GetInt(Options.targetFrameRateKey), Options.minTargetFrameRate, Options.maxTargetFrameRate)));
		Options.rawTargetFrameRate = Options.targetFrameRate;
		// Each bool is read only if its key exists. Otherwise the current value stays, which is
		// the constructor default on first run or the last edited value on later calls.
		if (PlayerPrefs.HasKey(Options.useBloomKey))
		{
			int bloomValue = PlayerPrefs.GetInt(Options.useBloomKey);
			Options.useBloom = bloomValue == 1;
		}
		if (PlayerPrefs.HasKey(Options.effectDetailsKey))
		{
			Options.effectDetails = PlayerPrefs.GetInt(Options.effectDetailsKey) == 1;
		}
		if (PlayerPrefs.HasKey(Options.showDronesKey))
		{
			Options.showDrones = PlayerPrefs.GetInt(Options.showDronesKey) == 1;
		}
		if (PlayerPrefs.HasKey(Options.enableDebugMenuKey))
		{
			Options.enableDebugMenu = PlayerPrefs.GetInt(Options.enableDebugMenuKey) == 1;
		}
		if (PlayerPrefs.HasKey(Options.trackHorizonKey))
		{
			Options.trackHorizon = PlayerPrefs.GetInt(Options.trackHorizonKey) == 1;
		}
		if (PlayerPrefs.HasKey(Options.announceMusicTracksKey))
		{
			Options.announceMusicTracks = PlayerPrefs.GetInt(Options.announceMusicTracksKey) == 1;
		}
		if (PlayerPrefs.HasKey(Options.autoHideToolbarKey))
		{
			Options.autoHideToolbar = PlayerPrefs.GetInt(Options.autoHideToolbarKey) == 1;
		}
		if (PlayerPrefs.HasKey(Options.drawToolbarBgKey))
		{
			Options.drawToolbarBg = PlayerPrefs.GetInt(Options.drawToolbarBgKey) == 1;
		}
		if (PlayerPrefs.HasKey(Options.showPlayerPortraitKey))
		{
			Options.showPlayerPortrait = PlayerPrefs.GetInt(Options.showPlayerPortraitKey) == 1;
		}
		if (PlayerPrefs.HasKey(Options.showTargetPortraitKey))
		{
			Options.showTargetPortrait = PlayerPrefs.GetInt(Options.showTargetPortraitKey) == 1;
		}
		if (PlayerPrefs.HasKey(Options.showXPWithStatsKey))
		{
			Options.showXPWithStats = PlayerPrefs.GetInt(Options.showXPWithStatsKey) == 1;
		}
		if (PlayerPrefs.HasKey(Options.showStatsWithXHairsKey))
		{
			Options.showStatsWithXHairs = PlayerPrefs.GetInt(Options.showStatsWithXHairsKey) == 1;
		}
		if (PlayerPrefs.HasKey(Options.showStatsWithTargetMarkerKey))
		{
			Options.showStatsWithTargetMarker = PlayerPrefs.GetInt(Options.showStatsWithTargetMarkerKey) == 1;
		}
		if (PlayerPrefs.HasKey(Options.showHeadingKey))
		{
			int headingValue = PlayerPrefs.GetInt(Options.showHeadingKey);
			Options.showHeading = headingValue == 1;
		}
		// These two flags are read into other classes' statics, the same fields that the Input
		// section's toggles edit in place.
		if (PlayerPrefs.HasKey(Options.invertYKey))
		{
			int invertYValue = PlayerPrefs.GetInt(Options.invertYKey);
			ControlTarget.invertY = invertYValue == 1;
		}
		if (PlayerPrefs.HasKey(Options.invertYMouseKey))
		{
			int invertYMouseValue = PlayerPrefs.GetInt(Options.invertYMouseKey);
			CameraController.invertY = invertYMouseValue == 1;
		}
		if (PlayerPrefs.HasKey(Options.fullScreenFlashKey))
		{
			Options.fullScreenFlash = PlayerPrefs.GetInt(Options.fullScreenFlashKey) == 1;
		}
		// GetInt returns 0 for a missing key, so on first run both resolutions are 0 by 0. Commit
		// then skips saving them, and DrawResolutions shows no entry as checked.
		Zigfrak.fullscreenRes.width = PlayerPrefs.GetInt(Zigfrak.fullscreenWidthKey);
		Zigfrak.fullscreenRes.height = PlayerPrefs.GetInt(Zigfrak.fullscreenHeightKey);
		Zigfrak.windowedRes.width = PlayerPrefs.GetInt(Zigfrak.windowedWidthKey);
		Zigfrak.windowedRes.height = PlayerPrefs.GetInt(Zigfrak.windowedHeightKey);
	}

	/// <summary>
	/// Pushes the current statics into the engine and other systems: volumes, quality level,
	/// keyboard steering factor, display mode, physics step and frame cap. It also saves the
	/// resolutions, the display mode and the flash flag to PlayerPrefs itself. The other settings
	/// are saved only by the General tab's Apply, just before it calls this method.
	/// </summary>
	public virtual void Commit()
	{
		// Only the ambient volume depends on an instance that may be absent, checked with Unity's
		// object truth test; 20 percent becomes 0.2.
		if (AmbientSound.current) AmbientSound.current.audioSource.volume = Options.ambientVolume * 0.01f;
		MusicBox.volume = Options.musicVolume * 0.01f;
		AudioListener.volume = Options.masterVolume * 0.01f;
		// The int is cast straight to the QualityLevel enum, so qualityLevel's bounds have to stay
		// within that enum's values.
		QualitySettings.currentLevel = (QualityLevel)Options.qualityLevel;
		ControlTarget.sensitivity = Options.keyboardSensitivity * 0.01f;
		// A zero width or height means no resolution has been chosen yet. Nothing is written until
		// DrawResolutions has picked a real size.
		if (Zigfrak.fullscreenRes.width != 0 && Zigfrak.fullscreenRes.height != 0)
		{
			PlayerPrefs.SetInt(Zigfrak.fullscreenWidthKey, Zigfrak.fullscreenRes.width);
			PlayerPrefs.SetInt(Zigfrak.fullscreenHeightKey, Zigfrak.fullscreenRes.height);
		}
		if (Zigfrak.windowedRes.width != 0 && Zigfrak.windowedRes.height != 0)
		{
			PlayerPrefs.SetInt(Zigfrak.windowedWidthKey, Zigfrak.windowedRes.width);
			PlayerPrefs.SetInt(Zigfrak.windowedHeightKey, Zigfrak.windowedRes.height);
		}
		// Display mode is set again on every Commit, so each Apply calls one of the two Zigfrak
		// mode setters even when the display settings did not change.
		if (Options.fullScreenMode)
		{
			PlayerPrefs.SetInt(Zigfrak.fullscreenModeKey, 1);
			Zigfrak.SetFullscreenMode();
		}
		else
		{
			PlayerPrefs.SetInt(Zigfrak.fullscreenModeKey, 0);
			Zigfrak.SetWindowedMode();
		}
		if (Options.fullScreenFlash) PlayerPrefs.SetInt(Options.fullScreenFlashKey, 1);
		else PlayerPrefs.SetInt(Options.fullScreenFlashKey, 0);
		// Converts 1e-5 s units to seconds: 1666 gives a fixed step of 0.01666 s, and a 70 FPS
		// choice from the Advanced slider gives 1428, or 0.01428 s.
		Time.fixedDeltaTime = Options.timeStep * 1E-05f;
		// Caps the render rate. After the Advanced slider has been used, this is the rounded
		// value, a multiple of 10.
		Application.targetFrameRate = Options.targetFrameRate;
	}

	/// <summary>
	/// Draws the window on each GUI event while drawGUI is true. While a rebind is pending, only
	/// the key prompt is drawn, so it acts as a modal dialog. Otherwise the method draws the close
	/// button and title bar, the scrolling body of the active tab, and the tab strip underneath.
	/// </summary>
	public virtual void OnGUI()
	{
		if (!Options.drawGUI)
		{
			// Dropping the pending rebind while the window is hidden keeps a half-finished prompt
			// from coming back the next time the window opens.
			if (InputManager.pendingKeys != DefinedKeys.None) InputManager.pendingKeys = DefinedKeys.None;
			return;
		}
		GUI.skin = mySkin;
		if (InputManager.pendingKeys != DefinedKeys.None)
		{
			DrawPendingKey();
			// Set after drawing. In Unity's ordering a lower depth draws on top, so -10001 keeps
			// the prompt above other OnGUI scripts.
			GUI.depth = -10001;
			return;
		}
		// The window is 400 pixels wide, centered horizontally, 40 pixels from the top and 200
		// pixels shorter than the screen. On a 1920 by 1080 screen it spans x 760 to 1160 and is
		// 880 pixels tall.
		Rect rect = new Rect(Screen.width * 0.5f - 200, 40, 400, Screen.height - 200);
		// The close button saves the key bindings through InputManager but neither saves nor
		// reverts General settings, so edits already written into the statics stay in memory.
		if (GUI.Button(new Rect(rect.x, rect.y, 32, 32), closeTexture, "TitlebarButton"))
		{
			InputManager.SaveKeys();
			InputManager.StringifyToolbarKeys();
			drawKeybinds = false;
			Options.drawGUI = false;
		}
		else
		{
			// The title bar sits to the right of the 32-pixel close button. The body below is
			// shortened by the same 32 pixels, so the window keeps its total height.
			GUI.Box(new Rect(rect.x + 32, rect.y, rect.width - 20, 32), "Game Options", "Titlebar");
			rect.y += 32;
			rect.height -= 32;
			GUI.Box(rect, string.Empty, "Titlebar");
			GUI.Box(rect, string.Empty, "Titlebar");
			rect.width += 12;
			GUILayout.BeginArea(rect);
			// The scroll view is one pixel shorter than its area, and its position goes back into
			// scrollPos every frame, so scrolling persists and is shared by both tabs.
			scrollPos = GUILayout.BeginScrollView(scrollPos, false, false, "horizontalscrollbar", "verticalscrollbar", "Options", new GUILayoutOption[] { GUILayout.Width(rect.width), GUILayout.Height(rect.height - 1) });
			if (drawKeybinds) DrawKeybinds();
			else DrawGeneralOptions();
			GUILayout.EndScrollView();
			GUILayout.EndArea();
			// The tab strip starts 6 pixels above the body's bottom edge, so the tabs overlap the
			// body slightly.
			GUILayout.BeginArea(new Rect(rect.x, rect.y + rect.height - 6, rect.width, 32));
			GUILayout.BeginHorizontal();
			// The active tab gets the active style: General while drawKeybinds is false and Key
			// Bindings while it is true. Both style names come from InventoryUI.
			string tabStyle = drawKeybinds ? InventoryUI.inactiveTabStyleName : InventoryUI.activeTabStyleName;
			if (GUILayout.Button("General", tabStyle, GUILayout.Width(96), GUILayout.Height(32))) drawKeybinds = false;
			tabStyle = (!drawKeybinds) ? InventoryUI.inactiveTabStyleName : InventoryUI.activeTabStyleName;
			if (GUILayout.Button("Key Bindings", tabStyle, GUILayout.Width(96), GUILayout.Height(32))) drawKeybinds = true;
			GUILayout.EndHorizontal();
			GUILayout.EndArea();
			GUI.depth = -10001;
		}
	}

	/// <summary>
	/// Runs on every GUI event while a rebind is pending; it both captures input and draws the
	/// prompt. Input is taken in priority order: a held modifier key, then a held mouse button,
	/// then a KeyDown event. On the first event with none of these, currentKey is seeded from the
	/// slot's existing binding. A freshly captured key is checked against every other binding, so
	/// the prompt can warn that Apply will unbind it.
	/// </summary>
	public virtual void DrawPendingKey()
	{
		bool gotNewKey = false;
		// Modifiers and then mouse buttons are polled with Input.GetKey. The first one found held
		// becomes currentKey, and the search skips everything after it.
		IEnumerator enumerator = UnityRuntimeServices.GetEnumerator(InputManager.modifierKeys);
		while (enumerator.MoveNext())
		{
			KeyCode modifierKey = (KeyCode)enumerator.Current;
			if (Input.GetKey(modifierKey))
			{
				currentKey = modifierKey;
				UnityRuntimeServices.Update(enumerator, modifierKey);
				gotKey = true;
				gotNewKey = true;
				break;
			}
		}
		if (!gotNewKey)
		{
			IEnumerator mouseEnumerator = UnityRuntimeServices.GetEnumerator(InputManager.mouseKeys);
			while (mouseEnumerator.MoveNext())
			{
				KeyCode mouseKey = (KeyCode)mouseEnumerator.Current;
				if (Input.GetKey(mouseKey))
				{
					currentKey = mouseKey;
					UnityRuntimeServices.Update(mouseEnumerator, mouseKey);
					gotKey = true;
					gotNewKey = true;
					break;
				}
			}
		}
		Event currentEvent = Event.current;
		// A keyboard press counts only when no modifier or mouse button was found this event and
		// the event carries a real keyCode. KeyDown events for typed characters carry KeyCode.None
		// and are ignored.
		if (!gotNewKey && currentEvent.isKey && currentEvent.type == EventType.KeyDown && currentEvent.keyCode != KeyCode.None)
		{
			currentKey = currentEvent.keyCode;
			gotKey = true;
			gotNewKey = true;
		}
		else if (!gotKey)
		{
			// First event of a new prompt: gotKey is false because no prompt has run yet or the
			// last one ended with Cancel or Apply. currentKey is loaded from the slot being
			// edited, so the prompt opens showing the current binding. A missing dictionary entry
			// leaves it at None, and toolbar slots are read by index without a presence check.
			gotKey = true;
			DefinedKeys definedKeys = InputManager.pendingKeys;
			if (definedKeys == DefinedKeys.Keys)
			{
				if (InputManager.keys.ContainsKey(InputManager.pendingAxis)) currentKey = InputManager.keys[InputManager.pendingAxis];
			}
			else if (definedKeys == DefinedKeys.AltKeys)
			{
				if (InputManager.altKeys.ContainsKey(InputManager.pendingAxis)) currentKey = InputManager.altKeys[InputManager.pendingAxis];
			}
			else if (definedKeys == DefinedKeys.NegativeKeys)
			{
				if (InputManager.negKeys.ContainsKey(InputManager.pendingAxis)) currentKey = InputManager.negKeys[InputManager.pendingAxis];
			}
			else if (definedKeys == DefinedKeys.AltNegativeKeys)
			{
				if (InputManager.negAltKeys.ContainsKey(InputManager.pendingAxis)) currentKey = InputManager.negAltKeys[InputManager.pendingAxis];
			}
			else if (definedKeys == DefinedKeys.ToolbarKeys) currentKey = InputManager.toolbarKeys[InputManager.pendingToolbarIndex];
			else if (definedKeys == DefinedKeys.CommandKeys)
			{
				if (InputManager.commandKeys.ContainsKey(InputManager.pendingCommandName)) currentKey = InputManager.commandKeys[InputManager.pendingCommandName];
			}
			else if (definedKeys == DefinedKeys.AltCommandKeys) if (InputManager.altCommandKeys.ContainsKey(InputManager.pendingCommandName)) currentKey = InputManager.altCommandKeys[InputManager.pendingCommandName];
		}
		// If the captured key is Return while KeypadEnter is physically held, the binding becomes
		// KeypadEnter, so the two Enter keys remain separate bindings.
		KeyCode pressedKey = currentKey;
		if (pressedKey == KeyCode.Return)
		{
			if (Input.GetKey(KeyCode.KeypadEnter)) currentKey = KeyCode.KeypadEnter;
		}
		// Only a newly captured key is checked, so the seeded old binding never raises a warning
		// against its own slot. The result stays in InputManager's undefine fields until Cancel,
		// Clear or Apply.
		if (gotNewKey) CheckForDuplicateKey();
		// Nothing is drawn during KeyDown events, so the key just captured is not also handled by
		// the prompt's own buttons in that event.
		if (currentEvent.type == EventType.KeyDown) return;
		Rect rect = new Rect(Screen.width * 0.5f - 200, Screen.height * 0.5f - 75, 400, 150);
		GUI.Box(rect, string.Empty);
		GUI.Box(rect, string.Empty);
		GUILayout.BeginArea(rect);
		GUILayout.Space(8);
		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();
		if (InputManager.pendingAxisLabel == AltAxisLabel.None) GUILayout.Label("Press a new key to use for " + InputManager.pendingKeysLabel + ":");
		else GUILayout.Label("Press a new key to use for " + InputManager.pendingKeysLabel + " (" + InputManager.pendingAxisLabel + "):");
		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();
		GUILayout.Space(8);
		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();
		// Inserts a space before each capital that follows a letter or digit: LeftShift becomes
		// Left Shift and KeypadEnter becomes Keypad Enter, while Alpha1 is unchanged.
		string keyName = Regex.Replace(currentKey + string.Empty, "(\\B[A-Z])", " $1");
		GUILayout.Label(keyName, "Scrolling");
		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();
		GUILayout.Space(4);
		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();
		// With no clash, a green note appears only once the key is not None and differs from the
		// slot's old binding. With a clash, a yellow warning names the slot that Apply will clear.
		if (InputManager.undefineKeys == DefinedKeys.None)
		{
			if (currentKey != KeyCode.None && currentKey != replaceKey)
			{
				GUI.color = Color.green;
				GUILayout.Label("Key is not currently in use.");
				GUI.color = Color.white;
			}
		}
		else
		{
			GUI.color = Color.yellow;
			if (InputManager.undefineAxisLabel == AltAxisLabel.None) GUILayout.Label("Warning: This will unbind " + InputManager.undefineKeysLabel + "!");
			else GUILayout.Label("Warning: This will unbind " + InputManager.undefineKeysLabel + " (" + InputManager.undefineAxisLabel + ")!");
			GUI.color = Color.white;
		}
		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();
		GUILayout.FlexibleSpace();
		GUILayout.BeginHorizontal();
		// Leaves every binding untouched and resets gotKey, so the next prompt loads its starting
		// key again.
		if (GUILayout.Button("Cancel", GUILayout.Width(75), GUILayout.Height(Options.headerHeight)))
		{
			InputManager.pendingKeys = DefinedKeys.None;
			InputManager.undefineKeys = DefinedKeys.None;
			gotKey = false;
		}
		GUILayout.FlexibleSpace();
		// Sets the prompt's key to None and drops any clash warning; nothing is written until
		// Apply. gotKey stays true, so the next event does not put the old binding back.
		if (GUILayout.Button("Clear", GUILayout.Width(75), GUILayout.Height(Options.headerHeight)))
		{
			currentKey = KeyCode.None;
			InputManager.undefineKeys = DefinedKeys.None;
		}
		// Writes currentKey into the table chosen by pendingKeys, then sets the recorded clashing
		// slot, if any, to None. The clash is a different slot, because CheckForDuplicateKey skips
		// the one being edited. InputManager.SaveKeys is called later, by Close, Done or Defaults
		// on the key tab.
		if (GUILayout.Button("Apply", GUILayout.Width(75), GUILayout.Height(Options.headerHeight)))
		{
			DefinedKeys definedKeys = InputManager.pendingKeys;
			if (definedKeys == DefinedKeys.Keys) InputManager.keys[InputManager.pendingAxis] = currentKey;
			else if (definedKeys == DefinedKeys.AltKeys) InputManager.altKeys[InputManager.pendingAxis] = currentKey;
			else if (definedKeys == DefinedKeys.NegativeKeys) InputManager.negKeys[InputManager.pendingAxis] = currentKey;
			else if (definedKeys == DefinedKeys.AltNegativeKeys) InputManager.negAltKeys[InputManager.pendingAxis] = currentKey;
			else if (definedKeys == DefinedKeys.ToolbarKeys) InputManager.toolbarKeys[InputManager.pendingToolbarIndex] = currentKey;
			else if (definedKeys == DefinedKeys.CommandKeys) InputManager.commandKeys[InputManager.pendingCommandName] = currentKey;
			else if (definedKeys == DefinedKeys.AltCommandKeys) InputManager.altCommandKeys[InputManager.pendingCommandName] = currentKey;
			if (InputManager.undefineKeys != DefinedKeys.None)
			{
				DefinedKeys undefineKeys = InputManager.undefineKeys;
				if (undefineKeys == DefinedKeys.Keys) InputManager.keys[InputManager.undefineAxis] = KeyCode.None;
				else if (undefineKeys == DefinedKeys.AltKeys) InputManager.altKeys[InputManager.undefineAxis] = KeyCode.None;
				else if (undefineKeys == DefinedKeys.NegativeKeys) InputManager.negKeys[InputManager.undefineAxis] = KeyCode.None;
				else if (undefineKeys == DefinedKeys.AltNegativeKeys) InputManager.negAltKeys[InputManager.undefineAxis] = KeyCode.None;
				else if (undefineKeys == DefinedKeys.ToolbarKeys) InputManager.toolbarKeys[InputManager.undefineToolbarIndex] = KeyCode.None;
				else if (undefineKeys == DefinedKeys.CommandKeys) InputManager.commandKeys[InputManager.undefineCommandName] = KeyCode.None;
				else if (undefineKeys == DefinedKeys.AltCommandKeys) InputManager.altCommandKeys[InputManager.undefineCommandName] = KeyCode.None;
			}
			InputManager.pendingKeys = DefinedKeys.None;
			InputManager.undefineKeys = DefinedKeys.None;
			gotKey = false;
		}
		GUILayout.EndHorizontal();
		GUILayout.Space(4);
		GUILayout.EndArea();
	}

	/// <summary>
	/// Looks for another slot already using currentKey, in a fixed order: positive primary,
	/// positive secondary, negative primary, negative secondary, toolbar, command primary, command
	/// secondary. It stops at the first match and records it in InputManager's undefine fields,
	/// with a label for the warning. If nothing matches, undefineKeys goes back to None. Only one
	/// clash is reported even when several slots share the key.
	/// </summary>
	public virtual void CheckForDuplicateKey()
	{
		IEnumerator keysEnumerator = UnityRuntimeServices.GetEnumerator(InputManager.keys.Keys);
		while (keysEnumerator.MoveNext())
		{
			Axis axis = (Axis)keysEnumerator.Current;
			// Skips the slot being edited, identified by its axis together with the pending table
			// and the Primary or Secondary label.
			if (axis == InputManager.pendingAxis && InputManager.pendingAxisLabel == AltAxisLabel.Primary && InputManager.pendingKeys == DefinedKeys.Keys) continue;
			if (InputManager.keys[axis] != currentKey)
			{
				continue;
			}
			InputManager.undefineKeys = DefinedKeys.Keys;
			InputManager.undefineKeysLabel = InputManager.positiveLabels[axis];
			UnityRuntimeServices.Update(keysEnumerator, axis);
			InputManager.undefineAxis = axis;
			UnityRuntimeServices.Update(keysEnumerator, axis);
			InputManager.undefineAxisLabel = AltAxisLabel.Primary;
			return;
		}
		IEnumerator altKeysEnumerator = UnityRuntimeServices.GetEnumerator(InputManager.altKeys.Keys);
		while (altKeysEnumerator.MoveNext())
		{
			Axis axis = (Axis)altKeysEnumerator.Current;
			if (axis == InputManager.pendingAxis && InputManager.pendingAxisLabel == AltAxisLabel.Secondary && InputManager.pendingKeys == DefinedKeys.AltKeys) continue;
			if (InputManager.altKeys[axis] != currentKey)
			{
				continue;
			}
			InputManager.undefineKeys = DefinedKeys.AltKeys;
			InputManager.undefineKeysLabel = InputManager.positiveLabels[axis];
			UnityRuntimeServices.Update(altKeysEnumerator, axis);
			InputManager.undefineAxis = axis;
			UnityRuntimeServices.Update(altKeysEnumerator, axis);
			InputManager.undefineAxisLabel = AltAxisLabel.Secondary;
			return;
		}
		IEnumerator negKeysEnumerator = UnityRuntimeServices.GetEnumerator(InputManager.negKeys.Keys);
		while (negKeysEnumerator.MoveNext())
		{
			Axis axis = (Axis)negKeysEnumerator.Current;
			if (axis == InputManager.pendingAxis && InputManager.pendingAxisLabel == AltAxisLabel.Primary && InputManager.pendingKeys == DefinedKeys.NegativeKeys) continue;
			if (InputManager.negKeys[axis] != currentKey)
			{
				continue;
			}
			InputManager.undefineKeys = DefinedKeys.NegativeKeys;
			InputManager.undefineKeysLabel = InputManager.negativeLabels[axis];
			UnityRuntimeServices.Update(negKeysEnumerator, axis);
			InputManager.undefineAxis = axis;
			UnityRuntimeServices.Update(negKeysEnumerator, axis);
			InputManager.undefineAxisLabel = AltAxisLabel.Primary;
			return;
		}
		IEnumerator negAltKeysEnumerator = UnityRuntimeServices.GetEnumerator(InputManager.negAltKeys.Keys);
		while (negAltKeysEnumerator.MoveNext())
		{
			Axis axis = (Axis)negAltKeysEnumerator.Current;
			if (axis == InputManager.pendingAxis && InputManager.pendingAxisLabel == AltAxisLabel.Secondary && InputManager.pendingKeys == DefinedKeys.AltNegativeKeys) continue;
			if (InputManager.negAltKeys[axis] != currentKey)
			{
				continue;
			}
			InputManager.undefineKeys = DefinedKeys.AltNegativeKeys;
			InputManager.undefineKeysLabel = InputManager.negativeLabels[axis];
			UnityRuntimeServices.Update(negAltKeysEnumerator, axis);
			InputManager.undefineAxis = axis;
			UnityRuntimeServices.Update(negAltKeysEnumerator, axis);
			InputManager.undefineAxisLabel = AltAxisLabel.Secondary;
			return;
		}
		for (int i = 0; i < InputManager.toolbarKeys.Count; i++)
		{
			// Toolbar edits set pendingAxisLabel to None, so here only the index and the pending
			// table identify the slot being edited.
			if (i == InputManager.pendingToolbarIndex && InputManager.pendingKeys == DefinedKeys.ToolbarKeys) continue;
			if (InputManager.toolbarKeys[i] != currentKey)
			{
				continue;
			}
			InputManager.undefineKeys = DefinedKeys.ToolbarKeys;
			// Indexes 0 to 11 are the upper bar and 12 to 23 the lower, each numbered from 1, so
			// index 12 becomes Lower Toolbar Slot 1. These labels match the ones DrawKeybinds
			// uses.
			if (i < 12) InputManager.undefineKeysLabel = "Upper Toolbar Slot " + (i + 1);
			else InputManager.undefineKeysLabel = "Lower Toolbar Slot " + (i - 11);
			InputManager.undefineToolbarIndex = i;
			InputManager.undefineAxisLabel = AltAxisLabel.None;
			return;
		}
		// Command tables are keyed by name strings; Coerce converts an enumerated key to a string
		// when it is not one already.
		IEnumerator commandEnumerator = UnityRuntimeServices.GetEnumerator(InputManager.commandKeys.Keys);
		while (commandEnumerator.MoveNext())
		{
			object current = commandEnumerator.Current;
			if (!(current is string)) current = RuntimeServices.Coerce(current, typeof(string));
			string commandName = (string)current;
			if (commandName == InputManager.pendingCommandName && InputManager.pendingAxisLabel == AltAxisLabel.Primary && InputManager.pendingKeys == DefinedKeys.CommandKeys) continue;
			if (InputManager.commandKeys[commandName] != currentKey)
			{
				continue;
			}
			InputManager.undefineKeys = DefinedKeys.CommandKeys;
			InputManager.undefineKeysLabel = commandName;
			UnityRuntimeServices.Update(commandEnumerator, commandName);
			InputManager.undefineCommandName = commandName;
			UnityRuntimeServices.Update(commandEnumerator, commandName);
			InputManager.undefineAxisLabel = AltAxisLabel.Primary;
			return;
		}
		IEnumerator altCommandEnumerator = UnityRuntimeServices.GetEnumerator(InputManager.altCommandKeys.Keys);
		while (altCommandEnumerator.MoveNext())
		{
			object current = altCommandEnumerator.Current;
			if (!(current is string)) current = RuntimeServices.Coerce(current, typeof(string));
			string commandName = (string)current;
			if (commandName == InputManager.pendingCommandName && InputManager.pendingAxisLabel == AltAxisLabel.Secondary && InputManager.pendingKeys == DefinedKeys.AltCommandKeys) continue;
			if (InputManager.altCommandKeys[commandName] != currentKey)
			{
				continue;
			}
			InputManager.undefineKeys = DefinedKeys.AltCommandKeys;
			InputManager.undefineKeysLabel = commandName;
			UnityRuntimeServices.Update(altCommandEnumerator, commandName);
			InputManager.undefineCommandName = commandName;
			UnityRuntimeServices.Update(altCommandEnumerator, commandName);
			InputManager.undefineAxisLabel = AltAxisLabel.Secondary;
			return;
		}
		// Reached only when no slot matched; it also clears a warning left by an earlier key
		// pressed in the same prompt.
		InputManager.undefineKeys = DefinedKeys.None;
	}

	/// <summary>
	/// Draws a checkbox for each screen resolution at least 1024 pixels wide, two per row, and
	/// returns the one chosen. An entry shows as checked when its width and height equal thisRes.
	/// Ticking another entry returns that resolution. Unticking the checked one changes nothing, so
	/// the selection cannot be cleared here. The caller writes the result straight into the Zigfrak
	/// class's resolution field.
	/// </summary>
	public virtual Resolution DrawResolutions(Resolution thisRes)
	{
		Resolution[] resolutions = Screen.resolutions;
		bool selected = default(bool);
		Resolution resolution = default(Resolution);
		int shown = 0;
		GUILayout.BeginHorizontal();
		GUILayout.Space(Options.spacerWidth);
		foreach (Resolution item in resolutions)
		{
			resolution = item;
			if (resolution.width < 1024)
			{
				continue;
			}
			// A new row starts before the third, fifth and each later odd-numbered shown entry,
			// where shown is 2, 4 and so on. Entries filtered out for width do not count.
			if (shown > 0 && shown % 2 == 0)
			{
				GUILayout.EndHorizontal();
				GUILayout.BeginHorizontal();
				GUILayout.Space(Options.spacerWidth);
			}
			bool matches = resolution.width == thisRes.width;
			if (matches)
			{
				matches = resolution.height == thisRes.height;
			}
			selected = matches;
			// The toggle's result replaces the computed match, so it is true for the entry
			// matching thisRes or for the one just clicked.
			selected = GUILayout.Toggle(selected, resolution.width + " x " + resolution.height, GUILayout.Height(Options.lineHeight), GUILayout.Width(150));
			if (selected) thisRes = resolution;
			shown++;
		}
		GUILayout.EndHorizontal();
		return thisRes;
	}

	/// <summary>
	/// Draws the General tab as collapsible sections whose controls write straight into statics,
	/// followed by the Cancel, Defaults and Apply buttons. Most edits reach the engine only when
	/// Apply saves them and calls Commit. The two invert toggles and the resolution pickers instead
	/// write directly into other classes' statics.
	/// </summary>
	public virtual void DrawGeneralOptions()
	{
		// Gameplay is the only section registered as open. Because DrawExpando closes every other
		// section when one opens, normally only one section is open at a time.
		if (this.DrawExpando("Gameplay Options", "Gameplay", true))
		{
			GUILayout.BeginHorizontal();
			GUILayout.Label("Difficulty", labelStyle, GUILayout.Width(Options.labelWidth), GUILayout.Height(Options.lineHeight));
			// The slider returns a float that is truncated on cast, so a value moves to the next
			// step only once the thumb passes it: 1.9 stays 1.
			Options.difficulty = (int)GUILayout.HorizontalSlider(Options.difficulty, Options.minDifficulty, Options.maxDifficulty, GUILayout.ExpandWidth(true), GUILayout.Height(Options.lineHeight));
			// The int is shown by its Difficulty enum name; a value outside that enum would be
			// shown as a bare number.
			Difficulty difficulty = (Difficulty)Options.difficulty;
			GUILayout.Label(difficulty + string.Empty, valueStyle, GUILayout.Width(Options.valueWidth), GUILayout.Height(Options.lineHeight));
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal();
			GUILayout.Space(Options.labelWidth);
			Options.showXPWithStats = GUILayout.Toggle(Options.showXPWithStats, "Show XP bar", GUILayout.Height(Options.lineHeight));
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal();
			GUILayout.Space(Options.labelWidth);
			Options.showStatsWithXHairs = GUILayout.Toggle(Options.showStatsWithXHairs, "Show stats around crosshairs", GUILayout.Height(Options.lineHeight));
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal();
			GUILayout.Space(Options.labelWidth);
			Options.showStatsWithTargetMarker = GUILayout.Toggle(Options.showStatsWithTargetMarker, "Show stats around target", GUILayout.Height(Options.lineHeight));
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal();
			GUILayout.Space(Options.labelWidth);
			Options.showHeading = GUILayout.Toggle(Options.showHeading, "Directional tracking bars", GUILayout.Height(Options.lineHeight));
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal();
			GUILayout.Space(Options.labelWidth);
			Options.autoHideToolbar = GUILayout.Toggle(Options.autoHideToolbar, "Automatically hide toolbar", GUILayout.Height(Options.lineHeight));
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal();
			GUILayout.Space(Options.labelWidth);
			Options.drawToolbarBg = GUILayout.Toggle(Options.drawToolbarBg, "Draw toolbar background", GUILayout.Height(Options.lineHeight));
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal();
			GUILayout.Space(Options.labelWidth);
			Options.trackHorizon = GUILayout.Toggle(Options.trackHorizon, "Roll to match galactic horizon", GUILayout.Height(Options.lineHeight));
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal();
			GUILayout.Space(Options.labelWidth);
			Options.showDrones = GUILayout.Toggle(Options.showDrones, "Show equipped drones on ship", GUILayout.Height(Options.lineHeight));
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal();
			GUILayout.Space(Options.labelWidth);
			Options.effectDetails = GUILayout.Toggle(Options.effectDetails, "Show detailed effect and cooldown info", GUILayout.Height(Options.lineHeight));
			GUILayout.EndHorizontal();
			GUILayout.Space(Options.spacerWidth);
		}
		if (this.DrawExpando("Input Options", "Input", false))
		{
			GUILayout.BeginHorizontal();
			GUILayout.Label("Mouse Sensitivity", labelStyle, GUILayout.Width(Options.labelWidth), GUILayout.Height(Options.lineHeight));
			Options.sensitivity = (int)GUILayout.HorizontalSlider(Options.sensitivity, Options.minSensitivity, Options.maxSensitivity, GUILayout.ExpandWidth(true), GUILayout.Height(Options.lineHeight));
			GUILayout.Label(Options.sensitivity + "%", valueStyle, GUILayout.Width(Options.valueWidth), GUILayout.Height(Options.lineHeight));
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal();
			GUILayout.Space(Options.labelWidth);
			// Edits CameraController.invertY in place rather than a field of this class; Apply
			// saves it under invertYMouseKey.
			CameraController.invertY = GUILayout.Toggle(CameraController.invertY, "Mouse Steer: Invert vertical", GUILayout.Height(Options.lineHeight));
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal();
			GUILayout.Label("Keyboard Sensitivity", labelStyle, GUILayout.Width(Options.labelWidth), GUILayout.Height(Options.lineHeight));
			Options.keyboardSensitivity = (int)GUILayout.HorizontalSlider(Options.keyboardSensitivity, Options.minKeyboardSensitivity, Options.maxKeyboardSensitivity, GUILayout.ExpandWidth(true), GUILayout.Height(Options.lineHeight));
			GUILayout.Label(Options.keyboardSensitivity + "%", valueStyle, GUILayout.Width(Options.valueWidth), GUILayout.Height(Options.lineHeight));
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal();
			GUILayout.Space(Options.labelWidth);
			ControlTarget.invertY = GUILayout.Toggle(ControlTarget.invertY, "Keyboard Steer: Invert vertical", GUILayout.Height(Options.lineHeight));
			GUILayout.EndHorizontal();
			GUILayout.Space(Options.spacerWidth);
			GUILayout.BeginHorizontal();
			GUILayout.Space(Options.labelWidth);
			// Either the arrow icon or the text button switches to the Key Bindings tab.
			if (GUILayout.Button(arrowTexture, "TitlebarButton", GUILayout.Width(32), GUILayout.Height(32)) || GUILayout.Button("Edit Key Bindings", "TitlebarButton", GUILayout.Height(Options.headerHeight), GUILayout.Width(175))) drawKeybinds = true;
			GUILayout.EndHorizontal();
			GUILayout.Space(Options.spacerWidth);
		}
		if (this.DrawExpando("Audio Options", "Audio", false))
		{
			GUILayout.BeginHorizontal();
			GUILayout.Label("Ambience Volume", labelStyle, GUILayout.Width(Options.labelWidth), GUILayout.Height(Options.lineHeight));
			Options.ambientVolume = (int)GUILayout.HorizontalSlider(Options.ambientVolume, Options.minAmbientVolume, Options.maxAmbientVolume, GUILayout.ExpandWidth(true), GUILayout.Height(Options.lineHeight));
			GUILayout.Label(Options.ambientVolume + "%", valueStyle, GUILayout.Width(Options.valueWidth), GUILayout.Height(Options.lineHeight));
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal();
			GUILayout.Label("Music Volume", labelStyle, GUILayout.Width(Options.labelWidth), GUILayout.Height(Options.lineHeight));
			Options.musicVolume = (int)GUILayout.HorizontalSlider(Options.musicVolume, Options.minMusicVolume, Options.maxMusicVolume, GUILayout.ExpandWidth(true), GUILayout.Height(Options.lineHeight));
			GUILayout.Label(Options.musicVolume + "%", valueStyle, GUILayout.Width(Options.valueWidth), GUILayout.Height(Options.lineHeight));
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal();
			GUILayout.Label("Master Volume", labelStyle, GUILayout.Width(Options.labelWidth), GUILayout.Height(Options.lineHeight));
			Options.masterVolume = (int)GUILayout.HorizontalSlider(Options.masterVolume, Options.minMasterVolume, Options.maxMasterVolume, GUILayout.ExpandWidth(true), GUILayout.Height(Options.lineHeight));
			GUILayout.Label(Options.masterVolume + "%", valueStyle, GUILayout.Width(Options.valueWidth), GUILayout.Height(Options.lineHeight));
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal();
			GUILayout.Space(Options.labelWidth);
			Options.announceMusicTracks = GUILayout.Toggle(Options.announceMusicTracks, "Display song and artist info", GUILayout.Height(Options.lineHeight));
			GUILayout.EndHorizontal();
			GUILayout.Space(Options.spacerWidth);
		}
		if (this.DrawExpando("Graphics Options", "Graphics", false))
		{
			GUILayout.BeginHorizontal();
			GUILayout.Label("Graphics Quality", labelStyle, GUILayout.Width(Options.labelWidth), GUILayout.Height(Options.lineHeight));
			// Limited to 3 to 5 by the slider bounds; the label shows the QualityLevel enum name
			// for the value.
			Options.qualityLevel = (int)GUILayout.HorizontalSlider(Options.qualityLevel, Options.minQualityLevel, Options.maxQualityLevel, GUILayout.ExpandWidth(true), GUILayout.Height(Options.lineHeight));
			QualityLevel qualityLevel = (QualityLevel)Options.qualityLevel;
			GUILayout.Label(qualityLevel + string.Empty, valueStyle, GUILayout.Width(Options.valueWidth), GUILayout.Height(Options.lineHeight));
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal();
			GUILayout.Label("Field of View", labelStyle, GUILayout.Width(Options.labelWidth), GUILayout.Height(Options.lineHeight));
			Options.fov = (int)GUILayout.HorizontalSlider(Options.fov, Options.minFOV, Options.maxFOV, GUILayout.ExpandWidth(true), GUILayout.Height(Options.lineHeight));
			GUILayout.Label(Options.fov + "°", Options.valueStyle, GUILayout.Width(Options.valueWidth), GUILayout.Height(Options.lineHeight));
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal();
			GUILayout.Label("Exposure (Brightness)", labelStyle, GUILayout.Width(Options.labelWidth), GUILayout.Height(Options.lineHeight));
			Options.exposure = (int)GUILayout.HorizontalSlider(Options.exposure, Options.minExposure, Options.maxExposure, GUILayout.ExpandWidth(true), GUILayout.Height(Options.lineHeight));
			GUILayout.Label(Options.exposure + "%", Options.valueStyle, GUILayout.Width(Options.valueWidth), GUILayout.Height(Options.lineHeight));
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal();
			GUILayout.Space(Options.labelWidth);
			// The toggle's value is applied only when Apply calls Commit, which sets the display
			// mode and saves the flag.
			Options.fullScreenMode = GUILayout.Toggle(Options.fullScreenMode, "Full-screen mode", GUILayout.Height(Options.lineHeight));
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal();
			GUILayout.Space(Options.labelWidth);
			Options.fullScreenFlash = GUILayout.Toggle(Options.fullScreenFlash, "Full-screen explosion flashes", GUILayout.Height(Options.lineHeight));
			GUILayout.EndHorizontal();
			GUILayout.Space(Options.spacerWidth);
		}
		if (this.DrawExpando("Full-screen Mode Resolution", "Full Screen Resolution", false))
		{
			Zigfrak.fullscreenRes = this.DrawResolutions(Zigfrak.fullscreenRes);
			GUILayout.Space(Options.spacerWidth);
		}
		if (this.DrawExpando("Windowed Mode Resolution", "Windowed Resolution", false))
		{
			Zigfrak.windowedRes = this.DrawResolutions(Zigfrak.windowedRes);
			GUILayout.Space(Options.spacerWidth);
		}
		if (this.DrawExpando("Advanced Options", "Advanced", false))
		{
			GUILayout.Label("Keep this rate high for maximum performance on fast hardware. Please note that this setting affects both rendering performance and physics accuracy.", GUILayout.Height(Options.lineHeight * 4), GUILayout.Width(390));
			GUILayout.BeginHorizontal();
			GUILayout.Label("Target Frame Rate\n(Experimental)", labelStyle, GUILayout.Width(Options.labelWidth), GUILayout.Height(Options.lineHeight));
			// The slider edits the raw value so it can move smoothly, and the applied rate is
			// rounded down to a multiple of 10: 67 becomes 60 and 75 becomes 70.
			Options.rawTargetFrameRate = (int)GUILayout.HorizontalSlider(Options.rawTargetFrameRate, Options.minTargetFrameRate, Options.maxTargetFrameRate, GUILayout.ExpandWidth(true), GUILayout.Height(Options.lineHeight));
			Options.targetFrameRate = Options.rawTargetFrameRate - Options.rawTargetFrameRate % 10;
			// The frame rate is turned back into a time step in 1e-5 second units; 60 FPS gives
			// 1666 (0.01666 s), which the label shows as "16.66 ms".
			int newTimeStep = (int)(1f / Options.targetFrameRate * 100000);
			// For 70 FPS the step is (int)(100000 / 70) = 1428, shown as 14.28 ms. The label is 25
			// pixels wider than other values to fit both numbers.
			GUILayout.Label(Options.targetFrameRate + " FPS (" + string.Format("{0:0.00}", newTimeStep * 0.01f) + " ms)", valueStyle, GUILayout.Width(Options.valueWidth + 25), GUILayout.Height(Options.lineHeight));
			GUILayout.EndHorizontal();
			// While this section is drawn, physics follows the display rate: timeStep is
			// overwritten from the rounded frame rate on every GUI event, so a time step restored
			// from prefs is replaced as soon as the section opens.
			Options.rawPhysicsFrameRate = Options.rawTargetFrameRate;
			Options.physicsFrameRate = Options.targetFrameRate;
			Options.timeStep = newTimeStep;
			GUILayout.Space(Options.spacerWidth);
			GUILayout.BeginHorizontal();
			GUILayout.Space(Options.labelWidth);
			Options.enableDebugMenu = GUILayout.Toggle(Options.enableDebugMenu, "Enable Debug Menu", GUILayout.Height(Options.lineHeight));
			GUILayout.EndHorizontal();
		}
		GUILayout.FlexibleSpace();
		GUILayout.BeginHorizontal();
		// Reloads the saved values over unsaved edits and hides the window without calling Commit,
		// so engine settings stay as last applied.
		if (GUILayout.Button("Cancel", GUILayout.Width(75), GUILayout.Height(Options.headerHeight)))
		{
			this.Restore();
			Options.drawGUI = false;
		}
		// 159 pixels of space pushes Defaults and Apply to the right: 75 + 159 + 75 + 75 is 384
		// pixels of the roughly 400-pixel body.
		GUILayout.Space(159);
		// Resets only the numeric settings, in memory. Toggles, invert flags and resolutions keep
		// their values, and nothing is saved until Apply. The physics rate is derived again from
		// the default step, giving 60.
		if (GUILayout.Button("Defaults", GUILayout.Width(75), GUILayout.Height(Options.headerHeight)))
		{
			Options.difficulty = Options.defaultDifficulty;
			Options.sensitivity = Options.defaultSensitivity;
			Options.keyboardSensitivity = Options.defaultKeyboardSensitivity;
			Options.ambientVolume = Options.defaultAmbientVolume;
			Options.musicVolume = Options.defaultMusicVolume;
			Options.masterVolume = Options.defaultMasterVolume;
			Options.qualityLevel = Options.defaultQualityLevel;
			Options.fov = Options.defaultFOV;
			Options.exposure = Options.defaultExposure;
			Options.timeStep = Options.defaultTimeStep;
			Options.physicsFrameRate = (int)(1f / (Options.timeStep * 1E-05f));
			Options.rawPhysicsFrameRate = Options.physicsFrameRate;
			Options.targetFrameRate = Options.defaultTargetFrameRate;
			Options.rawTargetFrameRate = Options.defaultTargetFrameRate;
		}
		// Saves every setting, with bools as 1 or 0 to match Restore's test, then calls Commit to
		// push them to the engine. Bloom is applied here to CameraModeToggler's component when one
		// exists; Commit does not handle it.
		if (GUILayout.Button("Apply", GUILayout.Width(75), GUILayout.Height(Options.headerHeight)))
		{
			PlayerPrefs.SetInt(Options.difficultyKey, Options.difficulty);
			PlayerPrefs.SetInt(Options.sensitivityKey, Options.sensitivity);
			PlayerPrefs.SetInt(Options.keyboardSensitivityKey, Options.keyboardSensitivity);
			PlayerPrefs.SetInt(Options.ambientVolumeKey, Options.ambientVolume);
			PlayerPrefs.SetInt(Options.musicVolumeKey, Options.musicVolume);
			PlayerPrefs.SetInt(Options.masterVolumeKey, Options.masterVolume);
			PlayerPrefs.SetInt(Options.qualityLevelKey, Options.qualityLevel);
			PlayerPrefs.SetInt(Options.fovKey, Options.fov);
			PlayerPrefs.SetInt(Options.exposureKey, Options.exposure);
			PlayerPrefs.SetInt(Options.timeStepKey, Options.timeStep);
			PlayerPrefs.SetInt(Options.targetFrameRateKey, Options.targetFrameRate);
			if (Options.useBloom) PlayerPrefs.SetInt(Options.useBloomKey, 1);
			else PlayerPrefs.SetInt(Options.useBloomKey, 0);
			if (CameraModeToggler.current) CameraModeToggler.current.bloom.enabled = Options.useBloom;
			if (Options.effectDetails) PlayerPrefs.SetInt(Options.effectDetailsKey, 1);
			else PlayerPrefs.SetInt(Options.effectDetailsKey, 0);
			if (Options.showDrones) PlayerPrefs.SetInt(Options.showDronesKey, 1);
			else PlayerPrefs.SetInt(Options.showDronesKey, 0);
			if (Options.enableDebugMenu) PlayerPrefs.SetInt(Options.enableDebugMenuKey, 1);
			else PlayerPrefs.SetInt(Options.enableDebugMenuKey, 0);
			if (Options.trackHorizon) PlayerPrefs.SetInt(Options.trackHorizonKey, 1);
			else PlayerPrefs.SetInt(Options.trackHorizonKey, 0);
			if (Options.announceMusicTracks) PlayerPrefs.SetInt(Options.announceMusicTracksKey, 1);
			else PlayerPrefs.SetInt(Options.announceMusicTracksKey, 0);
			if (Options.autoHideToolbar) PlayerPrefs.SetInt(Options.autoHideToolbarKey, 1);
			else PlayerPrefs.SetInt(Options.autoHideToolbarKey, 0);
			if (Options.drawToolbarBg) PlayerPrefs.SetInt(Options.drawToolbarBgKey, 1);
			else PlayerPrefs.SetInt(Options.drawToolbarBgKey, 0);
			if (Options.showPlayerPortrait) PlayerPrefs.SetInt(Options.showPlayerPortraitKey, 1);
			else PlayerPrefs.SetInt(Options.showPlayerPortraitKey, 0);
			if (Options.showTargetPortrait) PlayerPrefs.SetInt(Options.showTargetPortraitKey, 1);
			else PlayerPrefs.SetInt(Options.showTargetPortraitKey, 0);
			if (Options.showXPWithStats) PlayerPrefs.SetInt(Options.showXPWithStatsKey, 1);
			else PlayerPrefs.SetInt(Options.showXPWithStatsKey, 0);
			if (Options.showStatsWithXHairs) PlayerPrefs.SetInt(Options.showStatsWithXHairsKey, 1);
			else PlayerPrefs.SetInt(Options.showStatsWithXHairsKey, 0);
			if (Options.showStatsWithTargetMarker) PlayerPrefs.SetInt(Options.showStatsWithTargetMarkerKey, 1);
			else PlayerPrefs.SetInt(Options.showStatsWithTargetMarkerKey, 0);
			if (Options.showHeading) PlayerPrefs.SetInt(Options.showHeadingKey, 1);
			else PlayerPrefs.SetInt(Options.showHeadingKey, 0);
			if (ControlTarget.invertY) PlayerPrefs.SetInt(Options.invertYKey, 1);
			else PlayerPrefs.SetInt(Options.invertYKey, 0);
			if (CameraController.invertY) PlayerPrefs.SetInt(Options.invertYMouseKey, 1);
			else PlayerPrefs.SetInt(Options.invertYMouseKey, 0);
			if (Options.fullScreenFlash) PlayerPrefs.SetInt(Options.fullScreenFlashKey, 1);
			else PlayerPrefs.SetInt(Options.fullScreenFlashKey, 0);
			Commit();
			// Closing through Apply also resumes the game when Zigfrak.game is set; Cancel does
			// not.
			if (Zigfrak.game) Zigfrak.ResumeGame();
			Options.drawGUI = false;
		}
		GUILayout.EndHorizontal();
	}

	/// <summary>
	/// Draws the Key Bindings tab: movement axes, commands and the two toolbar rows, each in a
	/// collapsible section. Every binding is a button that opens the rebind prompt through the
	/// Define*Button methods. Defaults and Done save through InputManager at once, unlike the
	/// General tab, which saves only on Apply.
	/// </summary>
	public virtual void DrawKeybinds()
	{
		// Reused for every button as the old binding handed to the Define methods, which store it
		// as replaceKey.
		KeyCode keyCode = default(KeyCode);
		int width = 85;
		if (this.DrawExpando("Movement Key Bindings", "Movement Keys", false))
		{
			GUILayout.Space(4);
			GUILayout.BeginHorizontal();
			// Column headers are drawn at 60 percent alpha, then alpha goes back to 1 so the rows
			// below draw normally.
			Color headerColor = GUI.color;
			headerColor.a = 0.6f;
			GUI.color = headerColor;
			GUILayout.Label("Axis Name", labelStyle, GUILayout.Width(Options.labelWidth));
			GUILayout.Label(AltAxisLabel.Primary + string.Empty, valueStyle, GUILayout.Width(width));
			GUILayout.Label(AltAxisLabel.Secondary + string.Empty, valueStyle, GUILayout.Width(width));
			headerColor = GUI.color;
			headerColor.a = 1f;
			GUI.color = headerColor;
			GUILayout.EndHorizontal();
			GUILayout.Space(8);
			IEnumerator enumerator = UnityRuntimeServices.GetEnumerator(Enum.GetValues(typeof(Axis)));
			while (enumerator.MoveNext())
			{
				Axis axis = (Axis)enumerator.Current;
				// Every Axis enum value gets two rows, positive and negative, except None and any
				// axis without a positive label. Any axis that passes this test must also have an
				// entry in negativeLabels.
				if (axis == Axis.None || !InputManager.positiveLabels.ContainsKey(axis))
				{
					continue;
				}
				GUILayout.BeginHorizontal();
				GUILayout.Label(InputManager.positiveLabels[axis], labelStyle, GUILayout.Width(Options.labelWidth));
				UnityRuntimeServices.Update(enumerator, axis);
				string keyName;
				if (InputManager.keys.ContainsKey(axis))
				{
					keyCode = InputManager.keys[axis];
					UnityRuntimeServices.Update(enumerator, axis);
					keyName = Regex.Replace(keyCode.ToString(), "(\\B[A-Z])", " $1");
				}
				else keyName = "None";
				DefineAxisButton(axis, DefinedKeys.Keys, keyName, width, InputManager.positiveLabels[axis], AltAxisLabel.Primary, keyCode);
				UnityRuntimeServices.Update(enumerator, axis);
				if (InputManager.altKeys.ContainsKey(axis))
				{
					keyCode = InputManager.altKeys[axis];
					UnityRuntimeServices.Update(enumerator, axis);
					keyName = Regex.Replace(keyCode.ToString(), "(\\B[A-Z])", " $1");
				}
				else
				{
					keyCode = KeyCode.None;
					keyName = "None";
				}
				DefineAxisButton(axis, DefinedKeys.AltKeys, keyName, width, InputManager.positiveLabels[axis], AltAxisLabel.Secondary, keyCode);
				UnityRuntimeServices.Update(enumerator, axis);
				GUILayout.EndHorizontal();
				GUILayout.Space(4);
				GUILayout.BeginHorizontal();
				GUILayout.Label(InputManager.negativeLabels[axis], labelStyle, GUILayout.Width(Options.labelWidth));
				UnityRuntimeServices.Update(enumerator, axis);
				if (InputManager.negKeys.ContainsKey(axis))
				{
					keyCode = InputManager.negKeys[axis];
					UnityRuntimeServices.Update(enumerator, axis);
					keyName = Regex.Replace(keyCode.ToString(), "(\\B[A-Z])", " $1");
				}
				else
				{
					keyCode = KeyCode.None;
					keyName = "None";
				}
				DefineAxisButton(axis, DefinedKeys.NegativeKeys, keyName, width, InputManager.negativeLabels[axis], AltAxisLabel.Primary, keyCode);
				UnityRuntimeServices.Update(enumerator, axis);
				if (InputManager.negAltKeys.ContainsKey(axis))
				{
					keyCode = InputManager.negAltKeys[axis];
					UnityRuntimeServices.Update(enumerator, axis);
					keyName = Regex.Replace(keyCode.ToString(), "(\\B[A-Z])", " $1");
				}
				else
				{
					keyCode = KeyCode.None;
					keyName = "None";
				}
				DefineAxisButton(axis, DefinedKeys.AltNegativeKeys, keyName, width, InputManager.negativeLabels[axis], AltAxisLabel.Secondary, keyCode);
				UnityRuntimeServices.Update(enumerator, axis);
				GUILayout.EndHorizontal();
				GUILayout.Space(4);
			}
		}
		if (this.DrawExpando("Command Key Bindings", "Command Keys", false))
		{
			GUILayout.Space(4);
			GUILayout.BeginHorizontal();
			Color headerColor = GUI.color;
			headerColor.a = 0.6f;
			GUI.color = headerColor;
			GUILayout.Label("Command Name", labelStyle, GUILayout.Width(Options.labelWidth));
			GUILayout.Label(AltAxisLabel.Primary + string.Empty, valueStyle, GUILayout.Width(width));
			GUILayout.Label(AltAxisLabel.Secondary + string.Empty, valueStyle, GUILayout.Width(width));
			headerColor = GUI.color;
			headerColor.a = 1f;
			GUI.color = headerColor;
			GUILayout.EndHorizontal();
			GUILayout.Space(8);
			// Rows follow the key order of commandKeys, so a command present only in
			// altCommandKeys gets no row.
			IEnumerator commandEnumerator = UnityRuntimeServices.GetEnumerator(InputManager.commandKeys.Keys);
			while (commandEnumerator.MoveNext())
			{
				object current = commandEnumerator.Current;
				if (!(current is string)) current = RuntimeServices.Coerce(current, typeof(string));
				string commandName = (string)current;
				GUILayout.BeginHorizontal();
				GUILayout.Label(commandName, labelStyle, GUILayout.Width(Options.labelWidth));
				UnityRuntimeServices.Update(commandEnumerator, commandName);
				string keyName;
				if (InputManager.commandKeys.ContainsKey(commandName))
				{
					keyCode = InputManager.commandKeys[commandName];
					UnityRuntimeServices.Update(commandEnumerator, commandName);
					keyName = Regex.Replace(keyCode.ToString(), "(\\B[A-Z])", " $1");
				}
				else keyName = "None";
				DefineCommandButton(commandName, DefinedKeys.CommandKeys, keyName, width, commandName, AltAxisLabel.Primary, keyCode);
				UnityRuntimeServices.Update(commandEnumerator, commandName);
				if (InputManager.altCommandKeys.ContainsKey(commandName))
				{
					keyCode = InputManager.altCommandKeys[commandName];
					UnityRuntimeServices.Update(commandEnumerator, commandName);
					keyName = Regex.Replace(keyCode.ToString(), "(\\B[A-Z])", " $1");
				}
				else keyName = "None";
				DefineCommandButton(commandName, DefinedKeys.AltCommandKeys, keyName, width, commandName, AltAxisLabel.Secondary, keyCode);
				UnityRuntimeServices.Update(commandEnumerator, commandName);
				GUILayout.EndHorizontal();
				GUILayout.Space(4);
			}
		}
		int i = 0;
		string slotLabel = null;
		if (this.DrawExpando("Upper Toolbar Key Bindings", "Upper Toolbar Keys", false))
		{
			GUILayout.Space(4);
			// Upper slots 1 to 12 map to toolbarKeys indexes 0 to 11. Together with the lower row
			// this reads up to index 23, so toolbarKeys must hold at least 24 entries.
			for (i = 1; i <= 12; i++)
			{
				GUILayout.BeginHorizontal();
				slotLabel = "Upper Toolbar Slot " + i;
				GUILayout.Label(slotLabel, labelStyle, GUILayout.Width(Options.labelWidth));
				keyCode = InputManager.toolbarKeys[i - 1];
				string keyName = Regex.Replace(keyCode.ToString(), "(\\B[A-Z])", " $1");
				DefineToolbarButton(i - 1, DefinedKeys.ToolbarKeys, keyName, slotLabel, keyCode);
				GUILayout.EndHorizontal();
				GUILayout.Space(4);
			}
		}
		if (this.DrawExpando("Lower Toolbar Key Bindings", "Lower Toolbar Keys", false))
		{
			GUILayout.Space(4);
			// Lower slots 1 to 12 map to indexes 12 to 23; the label subtracts 12 so both rows
			// count from 1.
			for (i = 13; i <= 24; i++)
			{
				GUILayout.BeginHorizontal();
				slotLabel = "Lower Toolbar Slot " + (i - 12);
				GUILayout.Label(slotLabel, labelStyle, GUILayout.Width(Options.labelWidth));
				keyCode = InputManager.toolbarKeys[i - 1];
				string keyName = Regex.Replace(keyCode.ToString(), "(\\B[A-Z])", " $1");
				DefineToolbarButton(i - 1, DefinedKeys.ToolbarKeys, keyName, slotLabel, keyCode);
				GUILayout.EndHorizontal();
				GUILayout.Space(4);
			}
		}
		GUILayout.FlexibleSpace();
		// Background alpha is set to zero so the hint label draws without its box, then restored.
		Color backgroundColor = GUI.backgroundColor;
		backgroundColor.a = 0f;
		GUI.backgroundColor = backgroundColor;
		GUILayout.Label("Click on a key's current value to modify the binding.", headerStyle, GUILayout.Width(392), GUILayout.Height(Options.headerHeight));
		backgroundColor = GUI.backgroundColor;
		backgroundColor.a = 1f;
		GUI.backgroundColor = backgroundColor;
		GUILayout.Space(12);
		GUILayout.BeginHorizontal();
		// 242 pixels plus two 75-pixel buttons fills the 392-pixel width used by the hint label
		// above.
		GUILayout.Space(242);
		// Resets and saves all bindings immediately, with no undo.
		if (GUILayout.Button("Defaults", GUILayout.Width(75), GUILayout.Height(Options.headerHeight)))
		{
			InputManager.SetDefaultKeys();
			InputManager.SaveKeys();
			InputManager.StringifyToolbarKeys();
		}
		// Saves the bindings and hides the whole window, not just the tab. The tab goes back to
		// General for the next opening.
		if (GUILayout.Button("Done", GUILayout.Width(75), GUILayout.Height(Options.headerHeight)))
		{
			InputManager.SaveKeys();
			InputManager.StringifyToolbarKeys();
			drawKeybinds = false;
			Options.drawGUI = false;
		}
		GUILayout.EndHorizontal();
	}

	/// <summary>
	/// Draws one binding cell. Clicking it starts a rebind by filling InputManager's pending
	/// fields, which makes the next OnGUI show DrawPendingKey. The slot's old key goes to
	/// replaceKey and currentKey is cleared; DrawPendingKey then loads the old binding on its first
	/// event.
	/// </summary>
	public virtual void DefineAxisButton(Axis axis, DefinedKeys pendingKeys, string keyLabel, int width, string keysLabel, AltAxisLabel altAxisLabel, KeyCode wasKey)
	{
		if (GUILayout.Button(keyLabel, valueStyle, GUILayout.Width(width)))
		{
			replaceKey = wasKey;
			currentKey = KeyCode.None;
			InputManager.pendingAxis = axis;
			InputManager.pendingAxisLabel = altAxisLabel;
			InputManager.pendingKeys = pendingKeys;
			InputManager.pendingKeysLabel = keysLabel;
		}
	}

	/// <summary>
	/// Same as DefineAxisButton, except that the slot is identified by command name and pendingAxis
	/// keeps its previous value.
	/// </summary>
	public virtual void DefineCommandButton(string commandName, DefinedKeys pendingKeys, string keyLabel, int width, string keysLabel, AltAxisLabel altAxisLabel, KeyCode wasKey)
	{
		if (GUILayout.Button(keyLabel, valueStyle, GUILayout.Width(width)))
		{
			replaceKey = wasKey;
			currentKey = KeyCode.None;
			InputManager.pendingCommandName = commandName;
			InputManager.pendingAxisLabel = altAxisLabel;
			InputManager.pendingKeys = pendingKeys;
			InputManager.pendingKeysLabel = keysLabel;
		}
	}

	/// <summary>
	/// Toolbar cells stretch to the row width and set AltAxisLabel.None, so the prompt's title
	/// carries no Primary or Secondary suffix.
	/// </summary>
	public virtual void DefineToolbarButton(int toolbarIndex, DefinedKeys pendingKeys, string keyLabel, string keysLabel, KeyCode wasKey)
	{
		if (GUILayout.Button(keyLabel, valueStyle, GUILayout.ExpandWidth(true)))
		{
			replaceKey = wasKey;
			currentKey = KeyCode.None;
			InputManager.pendingToolbarIndex = toolbarIndex;
			InputManager.pendingAxisLabel = AltAxisLabel.None;
			InputManager.pendingKeys = pendingKeys;
			InputManager.pendingKeysLabel = keysLabel;
		}
	}

	/// <summary>
	/// Draws a section header, where both the icon button and the title button toggle the section,
	/// and returns whether its content should be drawn. State is kept in the static expandoSections
	/// and registered with defaultValue on first draw. Opening a section closes every other
	/// registered section, including those on the other tab; closing one leaves all of them closed.
	/// </summary>
	public virtual bool DrawExpando(string thisLabel, string key, bool defaultValue)
	{
		if (!Options.expandoSections.ContainsKey(key)) Options.expandoSections[key] = defaultValue;
		bool expanded = Options.expandoSections[key];
		GUILayout.Space(4);
		GUILayout.BeginHorizontal();
		GUILayout.Space(4);
		bool toggled = false;
		Texture2D buttonTexture = expandedTexture;
		if (expanded) buttonTexture = collapsedTexture;
		GUI.SetNextControlName(key);
		if (GUILayout.Button(buttonTexture, "TitlebarButton", GUILayout.Height(32), GUILayout.Width(32))) toggled = true;
		GUI.SetNextControlName(key);
		if (GUILayout.Button(thisLabel, "Header", GUILayout.Height(32), GUILayout.Width(360))) toggled = true;
		GUILayout.Space(4);
		GUILayout.EndHorizontal();
		if (toggled)
		{
			expanded = !expanded;
			// The keys are copied to a list so the dictionary's values can be rewritten while the
			// loop runs.
			List<string> sectionKeys = new List<string>(Options.expandoSections.Keys);
			IEnumerator enumerator = UnityRuntimeServices.GetEnumerator(sectionKeys);
			while (enumerator.MoveNext())
			{
				object current = enumerator.Current;
				if (!(current is string)) current = RuntimeServices.Coerce(current, typeof(string));
				string sectionKey = (string)current;
				if (expanded)
					if (sectionKey == key)
					{
						Options.expandoSections[sectionKey] = true;
						UnityRuntimeServices.Update(enumerator, sectionKey);
					}
					else
					{
						Options.expandoSections[sectionKey] = false;
						UnityRuntimeServices.Update(enumerator, sectionKey);
					}
				else
				{
					Options.expandoSections[sectionKey] = false;
					UnityRuntimeServices.Update(enumerator, sectionKey);
				}
			}
			sectionKeys.Clear();
			sectionKeys = null;
		}
		// The new state is returned in the same event, so a section opened by this click draws its
		// content straight away.
		return expanded;
	}
}
