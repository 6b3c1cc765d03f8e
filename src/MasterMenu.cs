/*
 * Runs the game's main menu: each OnGUI call draws one modal dialog or the menu itself, picked by
 * a fixed priority over the state fields, and LateUpdate polls the web requests, handles keyboard
 * navigation and acts on the highlighted entry. License checks run in two stages: hostWWW fetches
 * a host name, then www asks that host about the code, and the reply is compared with a SHA-256
 * digest built locally. A match stores serial and hash in PlayerPrefs and sets reload, which
 * restarts scene 0 so Awake reads the new values. The object survives scene loads as the static
 * current and destroys itself after LaunchGame has loaded level 1. Quitting is intercepted once so
 * the fullscreen state can be saved.
 */
using System;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using System.Collections;
using UnityEngine;

[System.Serializable]
public class MasterMenu : MonoBehaviour {

	/// <summary>
	/// PlayerPrefs key: if either this key or thankYouKey exists, Awake never requests the
	/// mandatory reset.
	/// </summary>
	public static string releaseKey = "zigfrak.release";
	/// <summary>
	/// Set to 1 by the mandatory reset, so that Awake does not request the reset again on later
	/// runs.
	/// </summary>
	public static string thankYouKey = "zigfrak.vip";
	
	public GUISkin mySkin;
	
	/// <summary>
	/// Default size of dialog buttons; BeginDialog also uses buttonHeight as the height of the
	/// title bar.
	/// </summary>
	private int buttonHeight = 32;
	private int buttonWidth = 100;
	private FadeInOut fader;
	private GalaxyName galaxyName;
	
	/// <summary>
	/// True while the reset-game confirmation is shown; menu entry 1 sets it, and Abort, Commit and
	/// Escape clear it.
	/// </summary>
	private bool verifyObliteration;
	private string verifyString = string.Empty;
	
	/// <summary>
	/// doLoad asks the next LateUpdate to start LaunchGame, which sets didLoad; while either is
	/// true, OnGUI shows only the loading bar.
	/// </summary>
	private bool doLoad;
	private bool didLoad;
	
	/// <summary>
	/// Highlighted menu entry, 0 to 4: Play, Reset Game, Game Options, Visit, Exit; LateUpdate
	/// wraps it into this range.
	/// </summary>
	private int index;
	/// <summary>
	/// Request to activate the highlighted entry. It is set by a menu click or by Escape, and
	/// overwritten each LateUpdate with whether Return was pressed. Dialogs also accept it in place
	/// of their Commit, Register or "Okay" button.
	/// </summary>
	private bool keyDown;
	/// <summary>
	/// Last index that played the hover beep; LateUpdate beeps once whenever index moves away from
	/// it.
	/// </summary>
	private int prevIndex;
	
	private Vector3 prevMousePos;
	/// <summary>
	/// Set by arrow or Tab navigation, so a mouse resting over another entry cannot steal the
	/// highlight until the mouse moves.
	/// </summary>
	private bool ignoreMouse;
	
	/// <summary>
	/// Static so it keeps its value across scene reloads. It is set only in Awake and cleared by
	/// DrawMandatoryResetDialog.
	/// </summary>
	public static bool mandatoryReset;

	public string version;
	public string majorVersion;
	
	public AudioClip mouseOverBeep;
	public AudioClip mouseDownBeep;
	
	public Texture2D zoomTexture;
	
	private bool enterName;
	private string playerName = string.Empty;
	
	/// <summary>
	/// Second-stage license request, made against the host name returned by hostWWW.
	/// </summary>
	private WWW www;
	/// <summary>
	/// A non-empty message forces the validating dialog to show it, and is also shown in the status
	/// area at the bottom left. The dialog's Cancel or the Register button clears it.
	/// </summary>
	private string error = string.Empty;
	
	/// <summary>
	/// The three four-character groups of the license code, filled in by DrawLicenseDialog.
	/// </summary>
	private string code1 = string.Empty, code2 = string.Empty, code3 = string.Empty;
	/// <summary>
	/// Keeps the validating dialog up between Register and the end of the license request;
	/// LateUpdate clears it when www finishes or the host lookup fails.
	/// </summary>
	private bool isValidating;
	
	private bool enterSerial;

	public static string versionKey = "zigfrak.version"; // Player pref
	public static string majorVersionKey = "zigfrak.majorVersion"; // Player pref
	/// <summary>
	/// Each PlayerPrefs key holds a stored serial or hash string.
	/// </summary>
	public static string sKey = "zigfrak.serial"; // Player pref
	public static string hKey = "zigfrak.hash"; // Player Pref
	/// <summary>
	/// Awake overwrites serial and hash with the stored strings. An empty hash means the copy is
	/// unlicensed; a serial without a hash means revalidation is needed; a non-empty hash means the
	/// copy is licensed.
	/// </summary>
	public static string serial = "zigfrak.serial";
	public static string hash = "zigfrak.hash";
	
	/// <summary>
	/// Alpha for menu entries that are not highlighted.
	/// </summary>
	public static float fadedAlpha = 0.5f;

	private WWW versionWWW;
	/// <summary>
	/// Empty until the version reply arrives without error. "n/a" means the running version is
	/// current; any other value is appended to the download URL.
	/// </summary>
	private string versionFilename = string.Empty;
	
	private WWW hostWWW;
	
	private string hostURL = "http://api.zigfrak.example/host";
		
	/// <summary>
	/// A non-empty pendingURL makes OnGUI show the link confirmation; shortPendingURL is the
	/// version shown to the player.
	/// </summary>
	private string pendingURL = string.Empty;
	private string shortPendingURL = string.Empty;

	/// <summary>
	/// "Try Again" starts validation at most twice. A third click empties serial, which drops the
	/// status area to the unlicensed branch with its Register button.
	/// </summary>
	private int validateRetryCount = 0;
	
	/// <summary>
	/// Draws the frame of a dialog centred on the screen and opens a GUILayout area below the title
	/// bar, so every call must be followed by EndDialog. On a 1024x768 screen the box sits at x
	/// 312, y 294 and is 400x180. It is 400x350 while mandatoryReset is set, to fit the longer
	/// letter.
	/// </summary>
	public virtual void BeginDialog( string title, Color color ) {
		var area = new Rect(Screen.width * 0.5f - 200, Screen.height * 0.5f - 90, 400, 180);
		if(mandatoryReset) area = new Rect(Screen.width * 0.5f - 200, Screen.height * 0.5f - 175, 400, 350);
		
		// Note the two window boxes drawn here. The primary one sets stuff up, but fails to capture clicks inside... I frankly don't get it. This works with no visible difference.
		GUI.Box(area, string.Empty, "Window");
		GUI.Box(area, string.Empty, "Window");
		
		// The ScrollView box is drawn 24 pixels wider, and the width is then restored so the title
		// bar and layout area keep the dialog's width.
		area.width += 24;
		GUI.Box(area, string.Empty, "ScrollView");
		area.width -= 24;
		
		GUI.contentColor = color;
		GUI.Box(new Rect(area.x, area.y, area.width, buttonHeight), title, "Window");
		GUI.contentColor = Color.white;
		
		area.y += buttonHeight;
		area.height -= buttonHeight;
		
		GUILayout.BeginArea(area);
	}
	
	/// <summary>
	/// Closes the layout area opened by BeginDialog, after a small bottom margin.
	/// </summary>
	public virtual void EndDialog() {
		GUILayout.Space(4);
		GUILayout.EndArea();
	}
	
	/// <summary>
	/// Both buttons clear the pending URL, so the next OnGUI falls through to the following dialog
	/// in the chain. OK switches to windowed mode before opening the full URL.
	/// </summary>
	public virtual void DrawLinkDialog() {
		BeginDialog("Opening Link...", Color.cyan);
		GUILayout.Label("Zigfrak wants to open a link:", "Document");
		GUILayout.Space(4);
		GUILayout.Label(shortPendingURL, "Document");
		GUILayout.Space(4);
		GUILayout.Label("You may need to bring your browser to the foreground manually.", "Document");
		GUILayout.FlexibleSpace();
		GUILayout.BeginHorizontal();
			GUILayout.FlexibleSpace();
			if(GUILayout.Button("Cancel", GUILayout.Width(buttonWidth), GUILayout.Height(buttonHeight))) ClearPendingURL();
			if(GUILayout.Button("OK", GUILayout.Width(buttonWidth), GUILayout.Height(buttonHeight))) {
				Zigfrak.SetWindowedMode();
				Application.OpenURL(pendingURL);
				ClearPendingURL();
			}
			GUILayout.Space(4);
		GUILayout.EndHorizontal();
		EndDialog();
	}
	
	/// <summary>
	/// Reached when the version request finished but versionFilename stayed empty. Dropping
	/// versionWWW closes the dialog.
	/// </summary>
	public virtual void DrawFailedToCheckVersion() {
		BeginDialog("Failed to contact server", Color.red);
		GUILayout.Label("Zigfrak was unable to check for a more recent version. Try checking again, and contact support if the issue persists.", "Document");
		GUILayout.FlexibleSpace();
		GUILayout.BeginHorizontal();
			GUILayout.FlexibleSpace();
			if(GUILayout.Button("Sadface", GUILayout.Width(buttonWidth), GUILayout.Height(buttonHeight))) versionWWW = null;
			GUILayout.Space(4);
		GUILayout.EndHorizontal();
		EndDialog();
	}
	
	public virtual void DrawRunningCurrentVersion() {
		BeginDialog("Version is current", Color.green);
		GUILayout.Label("You are running the latest and greatest Zigfrak.", "Document");
		GUILayout.FlexibleSpace();
		GUILayout.BeginHorizontal();
			GUILayout.FlexibleSpace();
			if(GUILayout.Button("Wonderful", GUILayout.Width(buttonWidth), GUILayout.Height(buttonHeight))) {
				versionWWW = null;
				versionFilename = string.Empty;
			}
			GUILayout.Space(4);
		GUILayout.EndHorizontal();
		EndDialog();
	}
	
	/// <summary>
	/// Download turns the reply into a download URL through SetPendingURL. Both buttons reset the
	/// version state so that a later check starts fresh.
	/// </summary>
	public virtual void DrawUpdateIsAvailable() {
		BeginDialog("An update is available!", Color.yellow);
		GUILayout.Label("A more recent version of Zigfrak is available for your platform!\n\n(Desura users should patch the game using the Desura client.)", "Document");
		GUILayout.FlexibleSpace();
		GUILayout.BeginHorizontal();
			GUILayout.FlexibleSpace();
			if(GUILayout.Button("Later", GUILayout.Width(buttonWidth), GUILayout.Height(buttonHeight))) {
				versionWWW = null;
				versionFilename = string.Empty;
			}
			if(GUILayout.Button("Download!", GUILayout.Width(buttonWidth), GUILayout.Height(buttonHeight))) {
				SetPendingURL("http://www.zigfrak.example/download/" + versionFilename);
				versionWWW = null;
				versionFilename = string.Empty;
			}
			GUILayout.Space(4);
		GUILayout.EndHorizontal();
		EndDialog();
	}
	
	/// <summary>
	/// Cancel only drops the reference to the request in flight; nothing else is reset.
	/// </summary>
	public virtual void DrawCheckingForUpdates() {
		BeginDialog("Checking for updates...", Color.cyan);
		GUILayout.Label("Zigfrak is checking for a newer version. Just a moment...", "Document");
		GUILayout.FlexibleSpace();
		GUILayout.BeginHorizontal();
			GUILayout.FlexibleSpace();
			if(GUILayout.Button("Cancel", GUILayout.Width(buttonWidth), GUILayout.Height(buttonHeight))) versionWWW = null;
			GUILayout.Space(4);
		GUILayout.EndHorizontal();
		EndDialog();
	}
	
	/// <summary>
	/// Shared by the host lookup, the license request and the error display; Cancel clears hostWWW,
	/// www and error.
	/// </summary>
	public virtual void DrawValidatingDialog( string text ) {
		BeginDialog("Validating License Key", Color.cyan);
		GUILayout.Label(text, "Document");
		GUILayout.FlexibleSpace();
		GUILayout.BeginHorizontal();
			GUILayout.FlexibleSpace();
				if(GUILayout.Button("Cancel", GUILayout.Width(buttonWidth), GUILayout.Height(buttonHeight))) {
					hostWWW = null;
					www = null;
					error = string.Empty;
				}
			GUILayout.Space(4);
		GUILayout.EndHorizontal();
		EndDialog();
	}
	
	/// <summary>
	/// versionFilename is filled in LateUpdate only on success, so an empty value after isDone
	/// means the check failed.
	/// </summary>
	public virtual void DrawVersionDialog() {
		if(versionWWW.isDone) {
			var version = versionFilename;
			if(version == string.Empty) DrawFailedToCheckVersion();
			else if(version == "n/a") DrawRunningCurrentVersion();
			else DrawUpdateIsAvailable();
		} else DrawCheckingForUpdates();
	}
	
	/// <summary>
	/// Text is stripped of whitespace and uppercased each frame. The fields accept 14, 8 and 4
	/// characters, so a whole code can be pasted into the first one. Register appears only when all
	/// three groups hold exactly four characters, and it starts the host lookup.
	/// </summary>
	public virtual void DrawLicenseDialog() {
		BeginDialog("Enter License Code", Color.cyan);
		GUILayout.Label("Paste your Zigfrak license code, provided in the fulfillment email you received. To purchase a license, click \"Get Code!\"", "Document", GUILayout.ExpandWidth(true));
		GUILayout.FlexibleSpace();
		GUILayout.BeginHorizontal();
			GUILayout.FlexibleSpace();
				GUI.SetNextControlName("Code1");
				code1 = PurgeWhitespace(GUILayout.TextField(code1, 14, "UserText", GUILayout.Width(60))).ToUpper();
				// Focus is pulled to the first field only while it is empty, so the player can
				// still click into the other fields.
				if(code1.Length == 0) GUI.FocusControl("Code1");
				
				// Dumb swap to access the immutable alpha channel
				var opacity = 0;
				var color = GUI.backgroundColor;
				color.a = opacity;
				GUI.backgroundColor = color;
				
				GUILayout.Space(4.0f);
				GUILayout.Label("-", "UserText");
				GUILayout.Space(4.0f);
				
				// Undo the swap so that the true color will be displayed
				opacity = 1;
				color = GUI.backgroundColor;
				color.a = opacity;
				GUI.backgroundColor = color;
				
				GUI.SetNextControlName("Code2");
				code2 = PurgeWhitespace(GUILayout.TextField(code2, 8, "UserText", GUILayout.Width(60))).ToUpper();
				
				opacity = 0;
				color = GUI.backgroundColor;
				color.a = opacity;
				GUI.backgroundColor = color;
				
				GUILayout.Space(4);
				GUILayout.Label("-", "UserText");
				GUILayout.Space(4);
				
				opacity = 1;
				color = GUI.backgroundColor;
				color.a = opacity;
				GUI.backgroundColor = color;
				
				GUI.SetNextControlName("Code3");
				code3 = PurgeWhitespace(GUILayout.TextField(code3, 4, "UserText", GUILayout.Width(60))).ToUpper();
				
				// Redistributes a pasted code. For example, "abcd-efgh-ijkl" becomes
				// "ABCDEFGHIJKL": code1 keeps "ABCD" and code2 gets "EFGHIJKL", which then splits
				// into "EFGH" and code3 "IJKL".
				code1 = Regex.Replace(code1, "-", string.Empty);
				if(code1.Length > 4) {
					code2 = code1.Substring(4, code1.Length - 4);
					code1 = code1.Substring(0, 4);
				}
				
				if(code2.Length > 4) {
					code3 = code2.Substring(4, code2.Length - 4);
					code2 = code2.Substring(0, 4);
				}
			GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();
		GUILayout.FlexibleSpace();
		GUILayout.BeginHorizontal();
			if(GUILayout.Button("Get Code!", GUILayout.Width(buttonWidth), GUILayout.Height(buttonHeight))) SetPendingURL("http://www.zigfrak.example/sales.html");
			GUILayout.FlexibleSpace();
			if(GUILayout.Button("Cancel", GUILayout.Width(buttonWidth), GUILayout.Height(buttonHeight))) {
				enterSerial = false;
				code1 = string.Empty;
				code2 = string.Empty;
				code3 = string.Empty;
			}
			if(code1.Length == 4 && code2.Length == 4 && code3.Length == 4) {
				// serial is empty in this flow, so LateUpdate sends the typed code1+code2+code3
				// once the host is known.
				if(GUILayout.Button("Register", GUILayout.Width(buttonWidth), GUILayout.Height(buttonHeight)) || keyDown) {
					hostWWW = new WWW(hostURL);
					isValidating = true;
					enterSerial = false;
				}
			} else {
				GUI.color = Color.gray;
				GUILayout.Label("Register", "Button", GUILayout.Width(buttonWidth), GUILayout.Height(buttonHeight));
				GUI.color = Color.white;
			}
		GUILayout.EndHorizontal();
		EndDialog();
	}
	
	/// <summary>
	/// Commit stores the call sign under "player.0.name", the key whose presence the menu treats as
	/// a saved game, and sets doLoad to start the game.
	/// </summary>
	public virtual void DrawNameDialog() {
		BeginDialog("Choose a call sign", Color.cyan);
		GUILayout.Label("Your call sign is your character's name. Try to pick something catchy.", "Document", GUILayout.ExpandWidth(true));
		GUILayout.FlexibleSpace();
		GUILayout.BeginHorizontal();
			GUILayout.FlexibleSpace();
			
				int opacity = 0;
				var color = GUI.backgroundColor;
				color.a = opacity;
				GUI.backgroundColor = color;
				GUILayout.Label("Call Sign:", "Menu", GUILayout.Width(150));
				opacity = 1;
				color = GUI.backgroundColor;
				color.a = opacity;
				GUI.backgroundColor = color;
				
				GUI.SetNextControlName("CallSign");
				// Whitespace is removed, so call signs are single words of at most 16 characters.
				playerName = PurgeWhitespace(GUILayout.TextField(playerName, 16, "UserText", GUILayout.Width(150)));
				GUI.FocusControl("CallSign");
			GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();
		GUILayout.FlexibleSpace();
		GUILayout.BeginHorizontal();
			GUILayout.FlexibleSpace();
			if(GUILayout.Button("Abort", GUILayout.Width(buttonWidth), GUILayout.Height(buttonHeight))) {
				enterName = false;
				playerName = string.Empty;
			}
			if(playerName != string.Empty) {
				if(GUILayout.Button("Commit", GUILayout.Width(buttonWidth), GUILayout.Height(buttonHeight)) || keyDown) {
					enterName = false;
					doLoad = true;
					PlayerPrefs.SetString("player.0.name", playerName);
				}
			} else {
				GUI.color = Color.gray;
				GUILayout.Label("Commit", "Button", GUILayout.Width(buttonWidth), GUILayout.Height(buttonHeight));
				GUI.color = Color.white;
			}
		GUILayout.EndHorizontal();
		EndDialog();
	}
	
	/// <summary>
	/// The text is uppercased and stripped of whitespace, so typing "destruct" also enables Commit.
	/// Commit wipes all PlayerPrefs and then reloads the scene.
	/// </summary>
	public virtual void DrawObliterationDialog() {
		BeginDialog("Verify Obliteration", Color.yellow);
		GUILayout.Label("This will delete your preferences and saved progress data, and is not undoable. You must type 'DESTRUCT' below before committing to this.", "Document", GUILayout.ExpandWidth(true));
		GUILayout.FlexibleSpace();
		GUILayout.BeginHorizontal();
			GUILayout.FlexibleSpace();
				int opacity = 0;
				var color = GUI.backgroundColor;
				color.a = opacity;
				GUI.backgroundColor = color;
				GUILayout.Label("Verification:", "Menu", GUILayout.Width(150));
				opacity = 1;
				color = GUI.backgroundColor;
				color.a = opacity;
				GUI.backgroundColor = color;
				
				GUI.SetNextControlName("VerifyErase");
				GUI.contentColor = Color.red;
				verifyString = PurgeWhitespace(GUILayout.TextField(verifyString, 8, "UserText", GUILayout.Width(150)).ToUpper());
				GUI.contentColor = Color.white;
				GUI.FocusControl("VerifyErase");
			GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();
		GUILayout.FlexibleSpace();
		GUILayout.BeginHorizontal();
			GUILayout.FlexibleSpace();
			if(GUILayout.Button("Abort", GUILayout.Width(buttonWidth), GUILayout.Height(buttonHeight))) {
				verifyObliteration = false;
				verifyString = string.Empty;
			}
			if(verifyString == "DESTRUCT") {
				GUI.backgroundColor = Color.red;
				if(GUILayout.Button("Commit", GUILayout.Width(buttonWidth), GUILayout.Height(buttonHeight)) || keyDown) {
					verifyString = string.Empty;
					verifyObliteration = false;
					PlayerPrefs.DeleteAll();
					// After DeleteAll the version and any license are written back, so a reset
					// keeps the registration.
					PlayerPrefs.SetString(versionKey, version);
					if(serial != string.Empty) PlayerPrefs.SetString(sKey, serial);
					if(hash != string.Empty) {
						PlayerPrefs.SetString(hKey, hash);
						PlayerPrefs.SetString(majorVersionKey, majorVersion);
					}
					reload = true;
				}
				GUI.backgroundColor = Color.white;
			} else {
				GUI.color = Color.gray;
				GUILayout.Label("Commit", "Button", GUILayout.Width(buttonWidth), GUILayout.Height(buttonHeight));
				GUI.color = Color.white;
			}
		GUILayout.EndHorizontal();
		EndDialog();
	}
	
	/// <summary>
	/// Shown before anything else while mandatoryReset is set. "Exit" quits, and "Okay, do it."
	/// wipes the saved progress.
	/// </summary>
	public virtual void DrawMandatoryResetDialog() {
		BeginDialog("Dear Player...", Color.yellow);
		GUILayout.Label("Because of significant changes since the game's beta, Zigfrak needs to reset your character.", "Document", GUILayout.ExpandWidth(true));
		GUILayout.Label("To help ease this pain (and thank you as a returning player!), you will find some excellent items in your new character's bank.", "Document", GUILayout.ExpandWidth(true));
		GUILayout.Label("I recommend keeping these items in the bank until you've completed the available mission tiers... but it's up to you.", "Document", GUILayout.ExpandWidth(true));
		GUILayout.Label("Happy hunting, and sincere thanks!", "Document", GUILayout.ExpandWidth(true));
		GUILayout.Label("Sam Rivera <sam.rivera@example.com>\nZigfrak developer", "Document", GUILayout.ExpandWidth(true));
		GUILayout.FlexibleSpace();
		GUILayout.BeginHorizontal();
			GUILayout.FlexibleSpace();
			if(GUILayout.Button("Exit", GUILayout.Width(buttonWidth), GUILayout.Height(buttonHeight))) Application.Quit();
			if(GUILayout.Button("Okay, do it.", GUILayout.Width(buttonWidth), GUILayout.Height(buttonHeight)) || keyDown) {
				PlayerPrefs.DeleteAll();
				PlayerPrefs.SetString(versionKey, version);
				// Writing thankYouKey stops Awake from requesting this reset again after the
				// reload.
				PlayerPrefs.SetInt(thankYouKey, 1);
				if(serial != string.Empty) PlayerPrefs.SetString(sKey, serial);
				if(hash != string.Empty) {
					PlayerPrefs.SetString(hKey, hash);
					PlayerPrefs.SetString(majorVersionKey, majorVersion);
				}
				mandatoryReset = false;
				reload = true;
			}
			GUILayout.Space(4);
		GUILayout.EndHorizontal();
		EndDialog();
	}
	
	/// <summary>
	/// Draws at most one dialog per call: the first matching state in this chain wins, so a pending
	/// license check hides a link, version, license or name dialog. The main menu is drawn only
	/// when no dialog applies.
	/// </summary>
	public virtual void OnGUI() {
		// Nothing is drawn during the first five frames or once a reload has begun; LateUpdate has
		// the same guard.
		if(reloading || Time.frameCount < 5) return;
		if(Options.drawGUI) return;
		
		GUI.skin = mySkin;
		
		if(doLoad || didLoad) {
			PlaceboLoadingBar.Show();
		} else if(mandatoryReset) {
			DrawMandatoryResetDialog();
		} else if(hostWWW != null) {
			DrawValidatingDialog("Contacting license server...");
		} else if(www != null || isValidating) {
			DrawValidatingDialog("Validating license code...");
		} else if(error != string.Empty) {
			DrawValidatingDialog(error);
		} else if(pendingURL != string.Empty) {
			DrawLinkDialog();
		} else if(versionWWW != null) {
			DrawVersionDialog();
		} else if(enterSerial) {
			DrawLicenseDialog();
		} else if(enterName) {
			DrawNameDialog();
		} else if(verifyObliteration) {
			DrawObliterationDialog();
		} else if(!doLoad && !didLoad && !verifyObliteration) {
			Rect area;
			Color color;
			// The sales pitch box is shown only while no license hash is stored.
			if(hash == string.Empty) {
				area = new Rect(15, Screen.height * 0.5f - 125, 320, 250);
				GUI.Box(area, string.Empty, "Window");
				
				area.width += 18;
				GUI.Box(area, string.Empty, "ScrollView");
				area.width -= 18;
				
				GUI.Box(new Rect(area.x, area.y, area.width, 32), "Why Register Zigfrak?", "Window");
				
				area.y += 32;
				area.x += 4;
				area.width -= 8;
				
				GUILayout.BeginArea(area);
				GUILayout.Label("Purchase Zigfrak today, and enjoy these amazing benefits:", "Document");
				GUILayout.Label("* Raised level cap!", "Document");
				GUILayout.Label("* Increased shipyard capacity!", "Document");
				GUILayout.Label("* Access to final missions!", "Document");
				GUILayout.Label("* Equip and use high level items!", "Document");
				GUILayout.Label("* Eliminate nag messages!", "Document");
				GUILayout.Label("Support the game's ongoing and future development - click the \"Register\" button below!", "Document");
				GUILayout.EndArea();
			}
			
			var saveGamePresent = PlayerPrefs.HasKey("player.0.name");
			
			var menuWidth = 300f;
			area = new Rect(Screen.width * 0.75f - menuWidth * 0.5f, 0, menuWidth, Screen.height);
			
			GUILayout.BeginArea(area);
			GUILayout.FlexibleSpace();
				var label = "Play";
				
				// Except for the state of the menu entry when license validation is required, clicking on
				// the menu entry starts what was highlighted at the time.
				if(serial != string.Empty && hash == string.Empty) {
					// With a serial but no hash, Play and Reset Game are drawn as faded labels
					// rather than buttons, so they cannot be clicked.
					color = GUI.color;
					color.a = 0.4f;
					GUI.color = color;
					GUILayout.Label(label, "Menu", GUILayout.Width(menuWidth));
					color = GUI.color;
					color.a = 1f;
					GUI.color = color;
				} else {
					color = GUI.color;
					color.a = index == 0 ? 1f : fadedAlpha;
					GUI.color = color;
					if(index == 0) label = ">> " + label + " <<";
					// The tooltip is set to the label text, so GUI.tooltip matching the label
					// shows that the mouse is over this entry. A click only sets keyDown, and the
					// next LateUpdate acts on index.
					if(GUILayout.Button(new GUIContent(label, label), "Menu", GUILayout.Width(menuWidth))) keyDown = true;
					if(!ignoreMouse && GUI.tooltip == label) index = 0;
				}
				
				// Reset Game exists only when a save is present; keyboard navigation skips index 1
				// in the same case.
				if(saveGamePresent) {
					label = "Reset Game";
					
					if(serial != string.Empty && hash == string.Empty) {
						color = GUI.color;
						color.a = 0.4f;
						GUI.color = color;
						GUILayout.Label(label, "Menu", GUILayout.Width(menuWidth));
						color = GUI.color;
						color.a = 1f;
						GUI.color = color;
					} else {
						color = GUI.color;
						color.a = index == 1 ? 1f : fadedAlpha;
						GUI.color = color;
						if(index == 1) label = ">> " + label + " <<";
						if(GUILayout.Button(new GUIContent(label, label), "Menu", GUILayout.Width(menuWidth))) keyDown = true;
						if(!ignoreMouse && GUI.tooltip == label) index = 1;
					}
				}
				
				color = GUI.color;
				color.a = index == 2 ? 1f : fadedAlpha;
				GUI.color = color;
				label = "Game Options";
				if(index == 2) label = ">> " + label + " <<";
				if(GUILayout.Button(new GUIContent(label, label), "Menu", GUILayout.Width(menuWidth))) keyDown = true;
				if(!ignoreMouse && GUI.tooltip == label) index = 2;
				
				color = GUI.color;
				color.a = index == 3 ? 1f : fadedAlpha;
				GUI.color = color;
				label = "Visit Zigfrak.example";
				if(index == 3) label = ">> " + label + " <<";
				if(GUILayout.Button(new GUIContent(label, label), "Menu", GUILayout.Width(menuWidth))) keyDown = true;
				if(!ignoreMouse && GUI.tooltip == label) index = 3;
				
				color = GUI.color;
				color.a = index == 4 ? 1f : fadedAlpha;
				GUI.color = color;
				label = "Exit";
				if(index == 4) label = ">> " + label + " <<";
				if(GUILayout.Button(new GUIContent(label, label), "Menu", GUILayout.Width(menuWidth))) keyDown = true;
				if(!ignoreMouse && GUI.tooltip == label) index = 4;
				
			GUILayout.FlexibleSpace();
			GUILayout.EndArea();
			
			GUI.color = Color.white;
			
			GUILayout.BeginArea(new Rect(15, 0, 400, Screen.height));
			GUILayout.FlexibleSpace();
				color = GUI.color;
				color.a = 0.75f;
				GUI.color = color;
				GUILayout.Label("Zigfrak " + version, "Command");
				GUILayout.Label("© 2012 Elrifen Studios LLC.");
				color = GUI.color;
				color.a = 1f;
				GUI.color = color;
				
				// The status area at the bottom left follows the same license states as the dialog
				// chain above.
				if(hostWWW != null) {
					GUI.contentColor = Color.cyan;
					GUILayout.Label("Contacting license server...");
					GUI.contentColor = Color.white;
				} else if(www != null || isValidating) {
					GUI.contentColor = Color.magenta;
					GUILayout.Label("Validating license code...");
					GUI.contentColor = Color.white;
				} else if(hash != string.Empty) {
					color = GUI.color;
					color.a = 0.75f;
					GUI.color = color;
					GUILayout.Label("Licensed Copy (Thank you!)");
					color = GUI.color;
					color.a = 1f;
					GUI.color = color;
					GUILayout.Space(4);
					GUILayout.BeginHorizontal();
						DrawSupportButton();
						DrawVersionButton();
					GUILayout.EndHorizontal();
				} else if(serial != string.Empty) {
					GUI.contentColor = Color.yellow;
					GUILayout.Label("Revalidation Needed");
					GUI.contentColor = Color.white;
					GUILayout.Label("You probably updated to a new version of Zigfrak.");
					GUI.contentColor = Color.gray;
					GUILayout.Label("Normally this is automatic, but something went wrong.");
					GUILayout.Label("Only your serial number will be transmitted!");
					GUI.contentColor = Color.white;
					GUILayout.Space(4);
					if(GUILayout.Button("Try Again", "Menu", GUILayout.Width(buttonWidth*1.5f), GUILayout.Height(buttonHeight))) {
						// validateRetryCount starts at 0 and is never reset, so two retries are
						// allowed for each run of this object.
						if(validateRetryCount < 2) {
							hostWWW = new WWW(hostURL);
							isValidating = true;
							validateRetryCount += 1;
						} else {
							serial = string.Empty;
						}
					}
				} else {
					if(error != string.Empty) {
						GUI.contentColor = Color.yellow;
						GUILayout.Label(error);
						GUILayout.Label("Please try again.");
						GUI.contentColor = Color.white;
					} else {
						color = GUI.color;
						color.a = 0.75f;
						GUI.color = color;
						GUILayout.Label("Unlicensed Demo");
						color = GUI.color;
						color.a = 1f;
						GUI.color = color;
					}
					GUILayout.Space(4);
					GUILayout.BeginHorizontal();
						if(enterSerial) {	
							// If we're already in serial entry mode, don't display a tantalizing button that
							// activates it if you click it twice (what a rotten trick to pull!)
							GUI.color = Color.gray;
							GUILayout.Label("Register", "Button", GUILayout.Width(buttonWidth), GUILayout.Height(buttonHeight));
							GUI.color = Color.white;
						} else {
							// Time.time % 1 runs from 0 to 1 each second, so the label fades from
							// white to cyan and then snaps back.
							GUI.contentColor = Color.Lerp(Color.white, Color.cyan, Time.time % 1f);
							if(GUILayout.Button("Register", "Button", GUILayout.Width(buttonWidth), GUILayout.Height(buttonHeight))) {
								error = string.Empty;
								enterSerial = true;
							}
							GUI.contentColor = Color.white;
						}
						
						// If the player can't register for some reason ("Where did my serial number go?"),
						// show them a support button anyway - even if they've hit the repeated error wall
						if(error != string.Empty) {
							GUILayout.Space(4);
							DrawSupportButton();
						}
						
						DrawVersionButton();
					GUILayout.EndHorizontal();
				}
				
				GUILayout.Space(17);
			GUILayout.EndArea();
		}
		
		if(!doLoad && !didLoad) {
			// The zoom button in the top-right corner appears only while windowed.
			if(!Screen.fullScreen) if(GUI.Button(new Rect(Screen.width - (buttonHeight+15), 15, 24, 24), zoomTexture, "Button")) Zigfrak.SetFullscreenMode();
		}
		
		// Setting GUI.depth to -10000 draws this menu in front of other OnGUI drawing.
		GUI.depth = -10000;
	}
	
	public virtual void DrawSupportButton() {
		if(GUILayout.Button("Support", "Button", GUILayout.Width(buttonWidth), GUILayout.Height(buttonHeight))) SetPendingURL("http://forum.zigfrak.example/?p=/categories/all");
	}
	
	/// <summary>
	/// Draws the "Check Version" button only on the Mac editor and player and on the Windows
	/// player; any other platform returns before drawing anything. The reply to the request is read
	/// in LateUpdate.
	/// </summary>
	public virtual void DrawVersionButton() {
		string platform = null;
		
		switch(Application.platform) {
		case RuntimePlatform.OSXEditor:
			platform = "mac";
			break;
		case RuntimePlatform.OSXPlayer:
			platform = "mac";
			break;
		case RuntimePlatform.WindowsPlayer:
			platform = "windows";
			break;
		default:
			return;
		}
		
		GUILayout.Space(4);
		if(GUILayout.Button("Check Version", "Button", GUILayout.Width(150), GUILayout.Height(buttonHeight))) {
			var url = "http://api.zigfrak.example/version?platform=" + platform + ";version=" + WWW.EscapeURL(version);
			versionWWW = new WWW(url);
		}
	}
	
	/// <summary>
	/// Asks for the mandatory reset when a stored version exists that is none of the three listed
	/// values, and neither thankYouKey nor releaseKey is set. Then it loads the license strings,
	/// applies the saved screen mode and becomes the single persistent menu.
	/// </summary>
	public virtual void Awake() {
		if(	PlayerPrefs.HasKey(versionKey)
		&&	PlayerPrefs.GetString(versionKey) != "0.99"
		&&	PlayerPrefs.GetString(versionKey) != "1.0"
		&&	PlayerPrefs.GetString(versionKey) != "1.01"
		&&	!PlayerPrefs.HasKey(thankYouKey)
		&&	!PlayerPrefs.HasKey(releaseKey)) mandatoryReset = true;
		serial = PlayerPrefs.GetString(sKey);
		hash = PlayerPrefs.GetString(hKey);
		
		// CleanupAndQuit stores this key as 1 when the game was fullscreen at exit.
		if(PlayerPrefs.HasKey(Zigfrak.fullscreenModeKey) && PlayerPrefs.GetInt(Zigfrak.fullscreenModeKey) == 1) Zigfrak.SetFullscreenMode();
		else Zigfrak.SetWindowedMode();
		
		PlaceboLoadingBar.Hide();

		// Any earlier instance, such as one kept alive before a reload, is destroyed, so only the
		// newest menu remains as current.
		if(current) {
			Destroy(current.gameObject);
		}
		current = this;
		DontDestroyOnLoad(gameObject);
		DontDestroyOnLoad(this);
		
		fader = (FadeInOut)Camera.main.GetComponent( typeof(FadeInOut) );

		// Clears isValidating, since a request from before the reload is not carried over to this
		// instance.
		isValidating = false;
	}
	
	public static MasterMenu current;
	
	private bool reload;
	private bool reloading;
	
	/// <summary>
	/// Each frame it first shows and unlocks the cursor. Then it either starts a pending reload
	/// once, or advances the web requests, plays the hover beep, handles the loading state and
	/// keyboard input, and acts on keyDown.
	/// </summary>
	public virtual void LateUpdate() {
		if(reloading || Time.frameCount < 5) return;
		
		Screen.showCursor = true;
		Screen.lockCursor = false;
		
		if(reload) {
			reload = false;
			reloading = true;
			StartCoroutine(Reload());
		} else {
			if(Options.drawGUI) return;
			
			// The filename is taken only once, after a request that finished without error;
			// whitespace is stripped, including trailing newlines.
			if(versionWWW != null && versionFilename == string.Empty && versionWWW.isDone && string.IsNullOrEmpty(versionWWW.error)) versionFilename = PurgeWhitespace(versionWWW.text);
			
			// First stage done: on error it keeps a message; otherwise it asks the returned host
			// about the stored serial, when one exists, or else the typed code. hostWWW is cleared
			// either way, so this step runs once per lookup.
			if(hostWWW != null && hostWWW.isDone) {
				if(!string.IsNullOrEmpty(hostWWW.error)) {
					error = "Unable to lookup license server. Please try again, and contact support if the issue persists.\n" + hostWWW.error;
					isValidating = false;
				} else {
					var host = PurgeWhitespace(hostWWW.text);
					var getKey = serial != string.Empty ? serial : code1 + code2 + code3;
					var url = "http://" + host + "/license?code=" + getKey;
					
					www = new WWW(url);
				}
				
				hostWWW = null;
			} else if(www != null && www.isDone) {
				// Sender Authentication
				var getKey = serial != string.Empty ? serial : code1 + code2 + code3;
				// The expected reply is the Base64 form of SHA-256 over the UTF-8 bytes of the
				// key, "_s" and the fixed suffix. Only an exact match after whitespace is removed
				// counts as valid.
				var secret = getKey + "_s";
				
				if(!string.IsNullOrEmpty(www.error)) {
					error = "Failed to contact server. Please try again, and contact support if the issue persists.\n\n" + www.error;
				} else {
					var secretData = System.Text.Encoding.UTF8.GetBytes(secret + "LICENSE_SALT_PLACEHOLDER");
					HashAlgorithm secretHash = new SHA256Managed();
					byte[] secretHashData = secretHash.ComputeHash(secretData);
					var secretHashString = System.Convert.ToBase64String(secretHashData);
					
					string content = PurgeWhitespace(www.text);
					
					if(content == secretHashString) {
						// The checked key and its digest are stored, and reload restarts the scene
						// so Awake picks them up.
						PlayerPrefs.SetString(sKey, getKey);
						PlayerPrefs.SetString(hKey, content);
						PlayerPrefs.SetString(majorVersionKey, majorVersion);
						PlayerPrefs.SetString(versionKey, version);
						
						error = string.Empty;
						
						reload = true;
					} else {
						error = "License code not recognized! Please double check the entered code, and contact support if the issue persists.";
					}
				}
				
				// Clearing www and isValidating ends the validation in either case, and any error
				// is then shown by OnGUI.
				www = null;
				isValidating = false;
			}
			
			if(index != prevIndex) {
				audio.PlayOneShot(mouseOverBeep);
				prevIndex = index;
			}
			
			// LaunchGame clears doLoad on its first step, so the coroutine is started only once.
			if(didLoad) return;
			if(doLoad) StartCoroutine(LaunchGame());
			else {
				// Escape first closes the reset confirmation, then leaves fullscreen. Otherwise it
				// selects Exit and sets keyDown, which the switch below handles in this same
				// frame.
				if(Input.GetKeyDown(KeyCode.Escape)) {
					if(verifyObliteration) {
						index = 0;
						verifyObliteration = false;
						verifyString = string.Empty;
						keyDown = false;
					} else if(Screen.fullScreen) Zigfrak.SetWindowedMode();
					else {
						index = 4;
						keyDown = true;
					}
				}
				
				var saveGamePresent = PlayerPrefs.HasKey("player.0.name");
				
				if(keyDown) {
					audio.PlayOneShot(mouseDownBeep);
					
					// Case 2 toggles Options.drawGUI. While it is set, OnGUI and this method
					// return early, so the menu neither draws nor reacts.
					switch(index) {
					case 0:
						Options.drawGUI = false;
						if(saveGamePresent) doLoad = true;
						else enterName = true;
						break;
					case 1:
						Options.drawGUI = false;
						verifyObliteration = true;
						break;
					case 2:
						Options.drawGUI = !Options.drawGUI;
						break;
					case 3:
						SetPendingURL("http://www.zigfrak.example/");
						break;					
					case 4:
						Application.Quit();
						break;
					}
				}
				
				// The Return state is read after the switch, so a Return press takes effect in
				// this frame's OnGUI dialogs and in the next LateUpdate.
				keyDown = Input.GetKeyDown(KeyCode.Return);
				
				if(ignoreMouse && Input.mousePosition != prevMousePos) ignoreMouse = false;
				prevMousePos = Input.mousePosition;
				
				// Tab moves down like the down arrow. Without a save, index 1 is skipped: Down
				// from 0 goes to 2, and Up from 2 goes to 0.
				if(Input.GetKeyDown(KeyCode.DownArrow) || Input.GetKeyDown(KeyCode.Tab)) {
					index++;
					if(index == 1 && !saveGamePresent) index++;
					ignoreMouse = true;
				} else if(Input.GetKeyDown(KeyCode.UpArrow)) {
					index--;
					if(index == 1 && !saveGamePresent) index--;
					ignoreMouse = true;
				}
				
				// Wraps across the five entries: Up from 0 gives -1, then 4; Down from 4 gives 5,
				// then 0.
				var ct = 5;
				if(index < 0) index += ct;
				else if(index >= ct) index -= ct;
			}
		}
	}
	
	/// <summary>
	/// Removes every whitespace character matched by \s, including spaces, tabs and newlines.
	/// </summary>
	public static string PurgeWhitespace(string str) { return Regex.Replace(str, @"\s", string.Empty); }
	
	public virtual void SetPendingURL(string url) {
		pendingURL = url;
		
		// Don't show the full URL to the user - it's at least potentially sensitive
		shortPendingURL = Regex.Replace(url, @"\?.*", "?...");
	}
	
	public virtual void ClearPendingURL() {
		pendingURL = string.Empty;
		shortPendingURL = string.Empty;
	}

	/// <summary>
	/// Marks the game as loading and stores the current version (and the major version when
	/// licensed). It waits one frame so OnGUI can draw the loading bar, loads level 1 additively,
	/// then hides the bar and destroys this menu object.
	/// </summary>
	public virtual IEnumerator LaunchGame() {
		doLoad = false;
		didLoad = true;
		
		PlayerPrefs.SetString(versionKey, version);
		if(hash != string.Empty)
			PlayerPrefs.SetString(majorVersionKey, majorVersion);
		
		yield return null;
		
		async = Application.LoadLevelAdditiveAsync(1);
		yield return async;
		
		PlaceboLoadingBar.Hide();
		Destroy( gameObject );
	}
	
	/// <summary>
	/// Shows the loading bar and replaces the scene with level 0. reloading stays true, so this
	/// instance draws and updates nothing more, and any instance that awakes afterwards destroys it
	/// as current.
	/// </summary>
	public virtual IEnumerator Reload() {
		PlaceboLoadingBar.Show();
		yield return null;
		
		async = Application.LoadLevelAsync(0);
		yield return async;
	}
	
	private AsyncOperation async;
	
	private bool allowQuitting;
	
	/// <summary>
	/// The first quit request is cancelled so CleanupAndQuit can run; allowQuitting lets its own
	/// second request through.
	/// </summary>
	public virtual void OnApplicationQuit() {
		if(!allowQuitting) {
			Application.CancelQuit();
			StartCoroutine(CleanupAndQuit());
		}
	}
	
	/// <summary>
	/// Records whether the game was fullscreen before it switches to windowed mode. After one frame
	/// it saves 1 or 0 under the key Awake reads, then quits for real.
	/// </summary>
	public virtual IEnumerator CleanupAndQuit() {
		var wasFullScreen = Screen.fullScreen;
		Zigfrak.SetWindowedMode();
		
		yield return null;
		
		if(wasFullScreen) PlayerPrefs.SetInt(Zigfrak.fullscreenModeKey, 1);
		else PlayerPrefs.SetInt(Zigfrak.fullscreenModeKey, 0);
		
		allowQuitting = true;
		Application.Quit();
	}
}
