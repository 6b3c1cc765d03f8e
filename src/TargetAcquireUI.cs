/*
 * Draws the player's targeting display: markers and nameplates over targets, pickups and
 * interactables, direction arrows for off-screen objects, curved health, shield, armor and XP
 * bars, and a clickable strip of nearby targets. Each LateUpdate clears and refills the static
 * overlayInfo dictionary through ComputeOverlays and ComputeOverlay, storing a screen position,
 * color, label and sizes for each object. OnGUI only reads that dictionary, drawing during
 * Repaint. A coroutine calls _SlowUpdate every 0.125 seconds to rebuild the static target list and
 * its color, which DrawTargetOrder shows while TargetAcquire.drawTargetOrderTimer is still in the
 * future. Keyboard input in LateUpdate steps through targets or closes the list, and ignoreMouse
 * stops mouse hover from keeping the list open until the mouse moves.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

[Serializable]
public class TargetAcquireUI : MonoBehaviour {
	/// <summary>
	/// Found in Awake; td and kc come from the combat unit of this same TargetAcquire.
	/// </summary>
	TargetAcquire ta;
	TakeDamage td;
	KillCount kc;

	/// <summary>
	/// Static list of transforms for the target strip. _SlowUpdate builds a new list and assigns it
	/// whole, so DrawTargetOrder always reads a complete list.
	/// </summary>
	static List<Transform> targetOrder;
	/// <summary>
	/// Green by default and red when the list comes from the hate order or its first entry belongs
	/// to a hated faction.
	/// </summary>
	static Color listColor;
	/// <summary>
	/// Mouse position from the previous LateUpdate, used to notice mouse movement that clears
	/// ignoreMouse.
	/// </summary>
	Vector3 prevMousePos;
	/// <summary>
	/// Set by keyboard target stepping; while true, hovering a name in the strip does not extend
	/// the list timer.
	/// </summary>
	bool ignoreMouse;
	
	/// <summary>
	/// Center of the five-entry window drawn by DrawTargetOrder, which sets it from ta.targetIndex
	/// on each call.
	/// </summary>
	int index;
	
	/// <summary>
	/// Half-transparent black, used as the backing color for labels, bars and arrows.
	/// </summary>
	Color shadowColor = Color.black * 0.5f;
	float defaultAlpha = 0.875f;
	/// <summary>
	/// Set each LateUpdate by ComputeOverlays; false on the map, while docked or while time is
	/// paused.
	/// </summary>
	bool showPlates;
	/// <summary>
	/// Used to fade plates by their distance from the middle of the screen; refreshed in Awake and
	/// on each slow update.
	/// </summary>
	static Vector2 screenCenter;

	static int portraitWidth = 150;
	static string healthLabel = "HP";
	static string shieldLabel = "SH";
	static string levelLabel = "L";
	static string targetString = "Target";

	/// <summary>
	/// Style names are looked up in the active skin, which OnGUI sets to TargetAcquire.mySkin
	/// before any drawing.
	/// </summary>
	static string barStyleName = "Pill";
	static string civilianStyleName = "Civilian";
	static string distanceStyleName = "Distance";
	static string scoreStyleName = "Score";
	static string markerStyleName = "Marker";
	static string disabledUnitLabel = "Disabled";
	static string dockedUnitLabel = "Docked";

	/// <summary>
	/// Recomputed each LateUpdate: true while docked or while the map is shown.
	/// </summary>
	static public bool showPortraits;
	/// <summary>
	/// Keyed by transform and rebuilt every LateUpdate. A key being present is what makes an object
	/// drawn, and the first ComputeOverlay call for a transform in a frame fixes its entry.
	/// </summary>
	static Dictionary<Transform, OverlayInfo> overlayInfo = new Dictionary<Transform, OverlayInfo>();

	/// <summary>
	/// Requires a TargetAcquire on the same object whose combat unit is set; otherwise the
	/// component lookups fail here.
	/// </summary>
	public virtual void Awake () {
		ta = GetComponent<TargetAcquire>();
		CombatUnit combatUnit = ta.GetCombatUnit();
		td = combatUnit.td;
		kc = combatUnit.kc;
		screenCenter = new Vector2(Screen.width*0.5f, Screen.height*0.5f);
	}

	/// <summary>
	/// Returns without drawing during ship capture, for non-player units, when the GUI is hidden,
	/// while location text is shown, or when no skin is loaded.
	/// </summary>
	public virtual void OnGUI () {
		if (InventoryUI.captureShip)
			return;
		if (!ta.isPlayer)
			return;
		if (Zigfrak.hideGUI)
			return;
		if (LocationText.current)
			return;
		if (!TargetAcquire.mySkin)
			return;
	
		GUI.skin = TargetAcquire.mySkin;
	
		// The compass dictionaries are emptied every repaint and then refilled through
		// AddCompassMarker from DrawOverlay, so they only hold objects drawn in this frame.
		if (Event.current.type == EventType.Repaint) {
			ZigCompass.colors.Clear();
			ZigCompass.hPositions.Clear();
			ZigCompass.vPositions.Clear();

			if (showPlates)
				DrawNameplates();
			
			GUI.contentColor = Color.white;
			DrawPlayerWindow();
		}
		
		// Runs for every event type, not just Repaint, because the GUILayout buttons in the strip
		// need layout and mouse events to detect clicks and hovers.
		if (showPlates)
			DrawTargetOrder();
		
		GUI.depth = 100;
	}

	public virtual void DrawNameplates () {
		if (!Event.current.type.Equals(EventType.Repaint))
			return;

		foreach (Transform thisTransform in overlayInfo.Keys) {
			if (thisTransform == null || !thisTransform.gameObject.active)
				continue;
			
			DrawOverlay(thisTransform);
		}
	}

	/// <summary>
	/// Has two independent parts: stats around the crosshair at screen center, and a portrait panel
	/// showing the player and, if there is one, the current target.
	/// </summary>
	public virtual void DrawPlayerWindow () {
		var x = default(int);
		var y = default(int);
		var length = default(int);
		var halfLength = default(int);

		// The crosshair stats use a 96 pixel bar length, so the bars sit around the exact screen
		// center.
		if (showPlates && Options.showStatsWithXHairs && ta.ShouldShowStats()) {
			x = (int)(Screen.width * 0.5f);
			y = (int)(Screen.height * 0.5f);
			length = 96;
			halfLength = (int)(length * 0.5f);
			DrawStats(td, x, y, length, halfLength, TargetBox.alpha * ta.StatsAlpha());
		}
		
		if (showPortraits) {
			var pY = default(int);
			var pT = default(int);
			
			x = 72;
			length = 64;
			halfLength = (int)(length * 0.5f);

			// With inventory panels drawn, the portraits sit near the bottom and the name 16
			// pixels above them. Otherwise the portrait top is at 4 and the name is one length
			// below it, at 68.
			if (InventoryUI.drewPanels) {
				pY = Screen.height - 69;
				pT = pY - 16;
				y = Screen.height - 52;
			}
			else {
				pY = 4;
				pT = pY + length;
				y = 36;
			}
				
			GUI.color = shadowColor;
			GUI.Label(new Rect(x - length + 1, pT + 1, length * 2, length), Zigfrak.playerName, civilianStyleName);
			GUI.color = Color.white;
			GUI.Label(new Rect(x - length, pT, length * 2, length), Zigfrak.playerName, civilianStyleName);
			
			// Draws the thumbnail 12 pixels larger on each side than the 64 pixel bar area.
			GUI.Label(new Rect(x - halfLength - 12, pY - 12, length + 24, length + 24), Zigfrak.playerUnit.thumbnail);

			// Player bars centered on x = 72, y = pY + 32, the middle of the portrait.
			DrawStats(td, x, halfLength + pY, length, halfLength, defaultAlpha);
			TargetAcquire targetTa = ta.GetTargetTA();
			if (targetTa && targetTa.gameObject.active) {
				Reputation standing = Zigfrak.playerTA.ReputationForFaction(targetTa.faction);
				// Only Hated and Friendly change the color; any other standing keeps the white set
				// above.
				switch (standing) {
					case Reputation.Hated :
						GUI.color = Zigfrak.game.red;
						break;
					case Reputation.Friendly :
						GUI.color = Zigfrak.game.green;
						break;
				}
				// The target marker is drawn at half alpha, then alpha goes back to 1 while
				// keeping the standing color for the name below.
				GUI.color = new Color(GUI.color.r, GUI.color.g, GUI.color.b, 0.5f);
				GUI.Label(new Rect(x + length + 4, pY, length, length), Zigfrak.game.targetMarker);
				GUI.color = new Color(GUI.color.r, GUI.color.g, GUI.color.b, 1);
				
				string targetName = targetTa.name;
				if (InventoryUI.drewPanels)
					targetName = Regex.Replace(targetName, @"(.{15}\w+)\s.*", "$1...");
				// prevColor holds the standing color, so the name itself is drawn red or green
				// while its shadow is half-black.
				Color prevColor = GUI.color;
				GUI.color = shadowColor;
				GUI.Label(new Rect(x + halfLength + 5, pT + 1, length * 2, length), targetName, civilianStyleName);
				GUI.color = prevColor;
			    GUI.Label(new Rect(x + halfLength + 4, pT, length * 2, length), targetName, civilianStyleName);
				GUI.color = Color.white;
				CombatUnit combatUnit = targetTa.GetCombatUnit();
				if (combatUnit)
					GUI.Label(new Rect(x + length + 4 - 12, pY - 12, length + 24, length + 24), combatUnit.thumbnail);
				// Target bars are centered right of the marker: 72 + 64 + 32 + 4 = 172.
				x = x + length + halfLength + 4;
				DrawStats(targetTa.GetTakeDamage(), x, halfLength + pY, length, halfLength, defaultAlpha);
			}
		}
	}

	/// <summary>
	/// Draws the stacked bars of one unit around (x, y). The player's bars go left of x and any
	/// other unit's go right. space starts at 72.5% of length for the player (69 for length 96) or
	/// 22.5% otherwise (21), and each extra bar moves it outward by marginWidth, which is 15% of
	/// length (14 for 96), plus small gaps.
	/// </summary>
	public virtual void DrawStats (TakeDamage thisTD, int x, int y, int length, int halfLength, float alpha) {
		int marginWidth = (int)(length * 0.15f);
		// PingPong moves between 0 and 1 and back every 2 seconds (every second for blackRed),
		// which makes low bars pulse toward red.
		Color whiteRed = Color.Lerp(Color.white, Zigfrak.game.red, Mathf.PingPong(Time.time, 1));
		Color blackRed = Color.Lerp(shadowColor, Zigfrak.game.red*0.75f, Mathf.PingPong(Time.time*2, 1));
	    bool isLeft = thisTD == Zigfrak.playerTD;
		int space = (int)(!isLeft ? length*0.225f : length*0.725f);
		var healthTex = !isLeft ? Zigfrak.game.rightHealthTexture : Zigfrak.game.leftHealthTexture;
	    var shieldTex = !isLeft ? Zigfrak.game.rightShieldTexture : Zigfrak.game.leftShieldTexture;
		int offsetX;
		bool showXP = false;
		int level = Zigfrak.playerKC.GetMetric(Metric.Level);
		float lastAmt = 0;
		// The XP bar appears only for the player below the level cap, and only when the option is
		// on.
		if (isLeft && level < KillCount.levelCap && Options.showXPWithStats) {
			lastAmt = Zigfrak.playerKC.LastUpdate(Metric.Experience);
			// Shows XP for 8 seconds after the last experience update. A zero update time means
			// experience has never changed, so no bar is shown.
			if (lastAmt != 0 && !(lastAmt + 8 <= Time.time))
				showXP = true;
		}
		
		Color prevColor = GUI.color;

		if (showXP) {
			// Fades the XP bar out in its last second. For example, 7.5 seconds after the update
			// gives 0.5 and 8 seconds gives 0.
			float timeAmt = Mathf.Clamp(lastAmt + 8 - Time.time, 0, 1);
			
			int xp = kc.GetMetric(Metric.Experience);
			// Fraction of the experience needed for the next level. For example, 250 of 1000 gives
			// 0.25, shown as "25%".
			float amt = xp*1.0f/kc.xpForLevel;
			DrawCurvedBar(amt, shadowColor, (Zigfrak.game.magenta + Zigfrak.game.blue) * 0.5f, Zigfrak.game.indigo, (Zigfrak.game.magenta + Color.white) * 0.5f, x - space, y - halfLength, halfLength, length, healthTex, alpha*timeAmt);

			GUI.color = shadowColor;
			Color prevUIColor = GUI.color;
			GUI.color = new Color(GUI.color.r, GUI.color.g, GUI.color.b, GUI.color.a*timeAmt);
			GUI.Label (new Rect(x-39, y - halfLength - 7, 80, 20), levelLabel + level, civilianStyleName);
			GUI.Label (new Rect(x-39, y + halfLength - 5, 80, 20), Mathf.Floor(amt*100) + "%", civilianStyleName);
			GUI.color = Color.white;
			prevUIColor = GUI.color;
			prevUIColor.a = timeAmt*0.75f;
			GUI.color = prevUIColor;
			GUI.Label (new Rect(x-40, y - halfLength - 8, 80, 20), levelLabel + level, civilianStyleName);
			GUI.Label (new Rect(x-40, y + halfLength - 6, 80, 20), Mathf.Floor(amt*100) + "%", civilianStyleName);

			GUI.color = prevColor;
			
			// Moves the health bar and every later bar outward past the XP bar.
			space += marginWidth + 2;
		}
		
		float health = thisTD.health/thisTD.maxHealth;
		offsetX = !isLeft ? x + space : x - space;

		// A disabled unit, or one below a quarter of its health, gets the pulsing red bar instead
		// of the red-yellow-green gradient.
		if (thisTD.IsUnitDisabled() || !(health >= 0.25f))
			DrawCurvedBar(health, blackRed, whiteRed, whiteRed, whiteRed, offsetX, y - halfLength, halfLength, length, healthTex, alpha);
		else
			DrawCurvedBar(health, shadowColor, Zigfrak.game.red, Zigfrak.game.yellow, Zigfrak.game.green, offsetX, y - halfLength, halfLength, length, healthTex, alpha);

		CombatUnit thisCombatUnit = thisTD.GetCombatUnit();
		Item armorItem = null;
		// Only an Armor item gets its bar between health and shield; an Overshield item is handled
		// after the shield.
		if (thisCombatUnit && thisCombatUnit.armorPort && thisCombatUnit.armorPort.item && thisCombatUnit.armorPort.item.type == ItemType.Armor) {
			armorItem = thisCombatUnit.armorPort.item;
			space += marginWidth + 2;
			offsetX = !isLeft ? x + space : x - space;
			DrawArmorBar(armorItem, offsetX, y, length, halfLength, alpha, blackRed, whiteRed, healthTex);
			
			space += 1;
		}

		// Skips the shield bar when maxShield is zero, which also avoids dividing by zero below.
		if (thisTD.maxShield != 0) {
			space += marginWidth;
			offsetX = !isLeft ? x + space : x - space;
		    float shield = (float) thisTD.shield/thisTD.maxShield;

			// A shield below 40% switches to the pulsing red colors.
			if (shield >= 0.4f)
		        DrawCurvedBar(shield, shadowColor, Zigfrak.game.blue, (Zigfrak.game.blue+Zigfrak.game.cyan)*0.5f, Zigfrak.game.cyan, offsetX, y - halfLength, halfLength, length, shieldTex, alpha);
			else
		        DrawCurvedBar(shield, blackRed, whiteRed, whiteRed, whiteRed, offsetX, y - halfLength, halfLength, length, shieldTex, alpha);
		}
		
		if (thisCombatUnit && thisCombatUnit.armorPort && thisCombatUnit.armorPort.item && thisCombatUnit.armorPort.item.type == ItemType.Overshield) {
			armorItem = thisCombatUnit.armorPort.item;
			space += marginWidth + 3;
			offsetX = !isLeft ? x + space : x - space;
			DrawArmorBar(armorItem, offsetX, y, length, halfLength, alpha, blackRed, whiteRed, shieldTex);
		}
	}

	/// <summary>
	/// Tints the durability bar with the color of the item's damage type (white for none). Below
	/// 25% durability it uses the pulsing red pair passed in by DrawStats.
	/// </summary>
	public virtual void DrawArmorBar (Item armorItem, int xOffset, int y, int length, int halfLength, float alpha, Color darkRed, Color brightRed, Texture2D[] barTex) {
		DamageType damageType = armorItem.GetDamageType();
		Color color = default(Color);
		if (damageType == DamageType.None)
			color = Color.white;
		else
			color = TakeDamage.DamageColor(damageType);

		float durability = (float) armorItem.durability/armorItem.maxDurability;
		if (durability >= 0.25f)
		    DrawCurvedBar(durability, shadowColor, color, color, color, xOffset, y - halfLength, halfLength, length, barTex, alpha);
		else
			DrawCurvedBar(durability, darkRed, brightRed, brightRed, brightRed, xOffset, y - halfLength, halfLength, length, barTex, alpha);
	}

	/// <summary>
	/// Starts the loop that calls _SlowUpdate every 0.125 seconds, so the target list and screen
	/// center lag by at most that long.
	/// </summary>
	public virtual void OnEnable () {
		StartCoroutine(SlowUpdate());
	}

	IEnumerator SlowUpdate () {
		while (true) {
			yield return new WaitForSeconds(0.125f);
			_SlowUpdate();
		}
	}

	/// <summary>
	/// Rebuilds overlay data before OnGUI runs in the same frame, and then handles keyboard control
	/// of the target strip.
	/// </summary>
	public virtual void LateUpdate () {
		ComputeOverlays();
		
		showPortraits = (Zigfrak.playerDock && Zigfrak.playerDock.dockingState == DockingState.Docked) || (PositionManager.current && PositionManager.current.showMap);
		// Any docking state other than None blocks target-strip input.
		if (Zigfrak.playerDock && Zigfrak.playerDock.dockingState != DockingState.None)
			return;
		// Input is handled only while the strip is open, that is while the timer is still in the
		// future.
		if (!(Time.time <= TargetAcquire.drawTargetOrderTimer))
			return;
		
		if (ignoreMouse && Input.mousePosition != prevMousePos)
			ignoreMouse = false;
		prevMousePos = Input.mousePosition;
		
		// Return closes the strip at once. The arrow keys step through targets and set
		// ignoreMouse, so a cursor resting over a name does not keep the strip open.
		if (Input.GetKeyDown(KeyCode.Return)) {
			TargetAcquire.drawTargetOrderTimer = 0;
		} else if (Input.GetKeyDown(KeyCode.Tab)) {
			ignoreMouse = true;
		}
		else if (Input.GetKeyDown(KeyCode.DownArrow) || Input.GetKeyDown(KeyCode.RightArrow)){
			ta.NextTarget();
			ignoreMouse = true;
		} else if (Input.GetKeyDown(KeyCode.UpArrow) || Input.GetKeyDown(KeyCode.LeftArrow)) {
			ta.PrevTarget();
			ignoreMouse = true;
		}
	}

	/// <summary>
	/// Clears first so that objects which vanished or were filtered out drop out even when this
	/// method returns early.
	/// </summary>
	public virtual void ComputeOverlays () {
		overlayInfo.Clear();
		
		if (!Zigfrak.game)
			return;
		if (Zigfrak.game.positionManager.showMap)
			showPlates = false;
		else if (Zigfrak.playerDock && Zigfrak.playerDock.dockingState == DockingState.Docked)
			showPlates = false;
		else if (Time.timeScale == 0)
			showPlates = false;
		else
			showPlates = true;
		
		// With plates hidden, nothing is computed, so nameplates and the target strip both draw
		// nothing.
		if (!showPlates)
			return;
	    // Target-order entries are added only while the strip is open, because DrawTargetOrder
	    // skips transforms with no overlay entry.
	    if (Time.time <= TargetAcquire.drawTargetOrderTimer) {	
	        foreach(TargetInfo targetInfo in ta.targetOrder) {
	            if (targetInfo.transform == null || !targetInfo.transform.gameObject.active)
	                continue;
	            if (overlayInfo.ContainsKey(targetInfo.transform))
	                continue;
	            ComputeOverlay(targetInfo.transform, null, null, targetInfo.ta);
	        }
	    }
			
		// Passes run in a fixed order: target order, current target, pickups, interactables, hate
		// order, then target box. Because a transform's first entry is kept, an earlier pass
		// decides how an object is shown.
		TargetAcquire targetTa = ta.GetTargetTA();
		if (targetTa && targetTa.gameObject.active && !overlayInfo.ContainsKey(targetTa.transform))
			ComputeOverlay(targetTa.transform, null, null, targetTa);

		foreach (Pickup thisPickup in TargetAcquire.pickups) {
			if (thisPickup == null || !thisPickup.gameObject.active || thisPickup.item == null)
				continue;

			ComputeOverlay(thisPickup.transform, thisPickup, null, null);
		}

		foreach (Interactable thisInteract in TargetAcquire.interacts) {
			if (thisInteract == null || !thisInteract.gameObject.active)
				continue;
			if (thisInteract.wasUsed)
				continue;
			
			ComputeOverlay(thisInteract.transform, null, thisInteract, null);
		}

		if (ta.hateOrder != null)
		foreach (TargetInfo hateInfo in ta.hateOrder) {
			if (hateInfo.transform == null || !hateInfo.transform.gameObject.active)
				continue;
			if (overlayInfo.ContainsKey(hateInfo.transform))
				continue;
			ComputeOverlay(hateInfo.transform, null, null, hateInfo.ta);
		}
		
		// Target-box entries skip untargetable units and the player's current target or combat
		// target.
		if (TargetBox.current) {
			for (int i = 0, l = TargetBox.current.targets.Length; i < l; i++) {
				if (TargetBox.current.targets[i] == null || !TargetBox.current.targets[i].gameObject.active)
					continue;
				if (overlayInfo.ContainsKey(TargetBox.current.targets[i].transform))
					continue;
				if (TargetBox.current.targets[i].ta && !TargetBox.current.targets[i].ta.targetable)
					continue;
				if (TargetBox.current.targets[i].transform == Zigfrak.playerTA.target || TargetBox.current.targets[i].transform == Zigfrak.playerTA.combatTarget)
					continue;
				
				ComputeOverlay(TargetBox.current.targets[i].transform, null, null, TargetBox.current.targets[i].ta);
			}
		}
	}

	/// <summary>
	/// Does nothing while docked or before the game object exists, and leaves the previous list in
	/// place.
	/// </summary>
	void _SlowUpdate () {
		if (Zigfrak.playerDock && Zigfrak.playerDock.dockingState == DockingState.Docked)
			return;
		if (!Zigfrak.game)
			return;
		
		
		screenCenter = new Vector2(Screen.width*0.5f, Screen.height*0.5f);
		
		List<Transform> newList = new List<Transform>();
		listColor = Zigfrak.game.green;
		// Source priority: the target box selection, then the hate order when in combat or
		// preferring hated targets, then the plain target order. If none apply, the list stays
		// empty.
		if (TargetBox.current && TargetBox.current.targets != null && TargetBox.current.targets.Length > 0) {
			// The list color comes from the first target-box entry's faction; only Hated turns it
			// red.
			if (TargetBox.current.targets[0]) {
				TargetAcquire tempTa = TargetBox.current.targets[0].GetComponent<TargetAcquire>();
				if (tempTa) {
					Reputation standing = Zigfrak.playerTA.ReputationForFaction(tempTa.faction);
					switch (standing) {
						case Reputation.Hated:
							listColor = Zigfrak.game.red;
							break;
					}
				}
			}
			for (int i = 0, l = TargetBox.current.targets.Length; i < l; i++) {
				if (!TargetBox.current.targets[i])
					continue;
				if (TargetBox.current.targets[i].ta && !TargetBox.current.targets[i].ta.targetable)
					continue;
				newList.Add(TargetBox.current.targets[i].transform);
    		}
		} else {
			if (((td && td.InCombat()) || ta.targetPref == TargetPref.Hated) && ta.hateOrder != null && ta.hateOrder.Count > 0) {
				listColor = Zigfrak.game.red;
				index = ta.hateIndex;
				foreach (TargetInfo info in ta.hateOrder) {
					if (!info.transform)
						continue;
					if (info.ta && !info.ta.targetable)
						continue;
					
					newList.Add(info.transform);
				}
			} else if (ta.targetOrder != null && ta.targetOrder.Count > 0) {
				// Color comes from the faction of the first entry in the target order.
				TargetInfo target = ta.targetOrder[0];
				Reputation standing = Zigfrak.playerTA.ReputationForFaction(target.ta.faction);
				switch (standing) {
					case Reputation.Hated:
						listColor = Zigfrak.game.red;
						break;
				}
				foreach (TargetInfo info in ta.targetOrder) {
					if (!info.transform)
						continue;
					if (info.ta && !info.ta.targetable)
						continue;
					
					newList.Add(info.transform);
				}
			}
		}
		
		targetOrder = newList;
	}

	/// <summary>
	/// Reads the data computed in LateUpdate; the indexer needs the key to exist, which holds
	/// because DrawNameplates only passes keys from overlayInfo.
	/// </summary>
	void DrawOverlay (Transform thisTransform) {
		if (!thisTransform || !thisTransform.gameObject.active)
			return;

		OverlayInfo thisInfo = overlayInfo[thisTransform];
		TargetAcquire st = thisInfo.ta;
		Pickup pickup = thisInfo.pickup;
		Interactable interact = thisInfo.interact;
		
		string label = thisInfo.label;
		Color colorToUse = thisInfo.color;
		GUI.color = colorToUse;
		
		Vector3 screenPos = thisInfo.screenPos;
		var x = thisInfo.x;
		var y = thisInfo.y;
		float distAmt = thisInfo.distAmt;
			
		// Compass markers are added when the heading option is on, except for resource pickups
		// while the player was recently in combat and for interactables that do not draw
		// off-screen.
		if (!(pickup != null && pickup.item != null && pickup.item.type == ItemType.Resource && td.RecentlyInCombat()) && Options.showHeading)
			if (!interact || interact.drawOffscreen)
				AddCompassMarker(thisTransform);
			
		// An object that is off-screen gets at most a direction arrow, never a plate.
		if (DrawOffscreen(thisTransform, screenPos, pickup, interact, st, distAmt)) {
			GUI.color = Color.white;
			return;
		}

		Color shadowColor = this.shadowColor;
		bool drawDistance = thisInfo.drawDistance;
		int space = thisInfo.space;
		int offset = thisInfo.offset;
		int distSpace = thisInfo.distSpace;
		
		float plateAlpha = thisInfo.plateAlpha;
		float distAlpha = thisInfo.distAlpha;
		
		int minLength = thisInfo.minLength;
		int maxLength = thisInfo.maxLength;
		int length = thisInfo.length;
		int halfLength = thisInfo.halfLength;
		Rect rect = thisInfo.rect;
		
		// The marker is drawn at half the plate color's alpha.
		Color markerColor = GUI.color;
		markerColor.a *= 0.5f;
		GUI.color = markerColor;
		Texture2D marker = thisInfo.marker;
		GUI.Label(rect, marker);
		GUI.color = colorToUse;
		
		// Targetable units other than the player's target or combat target get only the marker;
		// labels are drawn only for that target and for pickups and interactables.
		if (!pickup && !interact && thisTransform != Zigfrak.playerTA.target && thisTransform != Zigfrak.playerTA.combatTarget) {
			GUI.color = Color.white;
			return;
		}
		
		if (pickup && pickup.item) {
			GUI.color = pickup.item.ShadowColor();
			GUI.color = new Color(GUI.color.r, GUI.color.g, GUI.color.b, 0.5f);
		}
		else
			GUI.color = shadowColor;
		
		// The shadow alpha is scaled by plateAlpha, and the shadow is drawn one pixel down and
		// right of the label drawn below it.
		GUI.color = new Color(GUI.color.r, GUI.color.g, GUI.color.b, GUI.color.a*plateAlpha);
		GUI.Label(new Rect(x-124, y+halfLength+1, 250, 48), label, civilianStyleName);
		
		// The distance shadow takes distAlpha directly as its alpha instead of multiplying it.
		if (drawDistance) {
			GUI.color = new Color(GUI.color.r, GUI.color.g, GUI.color.b, distAlpha);
			GUI.Label(new Rect(x+distSpace+1, y+1, 80, 24), thisInfo.distLabel, distanceStyleName);
			GUI.Label(new Rect(x+distSpace+1, y+13, 80, 24), thisInfo.velocityLabel, distanceStyleName);
		}
		GUI.color = colorToUse;
	
		GUI.Label(new Rect(x-125, y+halfLength, 250, 48), label, civilianStyleName);
		
		if (drawDistance) {
			GUI.color = thisInfo.distColor;
			GUI.Label(new Rect(x+distSpace, y, 80, 24), thisInfo.distLabel, distanceStyleName);
			GUI.color = thisInfo.velocityColor;
			GUI.Label(new Rect(x+distSpace, y+12, 80, 24), thisInfo.velocityLabel, distanceStyleName);
		}

		GUI.color = Color.white;

		// The current target gets stats and a level label and returns here, so it never reaches
		// the interaction bar.
		if (st) {
			if (thisTransform == Zigfrak.playerTA.combatTarget || thisTransform == Zigfrak.playerTA.target) {
				TakeDamage thisTD = st.GetTakeDamage();
				if (Options.showStatsWithTargetMarker) {
					if (st.ShouldShowStats())
						DrawStats(thisTD, x, y, length, halfLength, defaultAlpha*plateAlpha*st.StatsAlpha());
					
					KillCount thisKC = st.GetKillCount();
					if (thisKC) {
						int playerLevel = Zigfrak.playerKC.GetMetric(Metric.Level);
						int targetLevel = thisKC.GetMetric(Metric.Level);
						// A skull replaces the level for a combat target more than 20 levels above
						// the player. With the player at level 10, a level 31 target shows the
						// skull and a level 30 target shows "L30".
						if (thisTransform == Zigfrak.playerTA.combatTarget && targetLevel > playerLevel+20) {
							GUI.color = colorToUse;
							GUI.color = new Color(GUI.color.r, GUI.color.g, GUI.color.b, GUI.color.a*0.625f);
							GUI.Label (new Rect(x-8, y-halfLength-8, 16, 16), Zigfrak.game.skullTexture, civilianStyleName);
						} else {
							GUI.color = shadowColor;
							GUI.Label (new Rect(x-39, y-halfLength-7, 80, 20), levelLabel + targetLevel, civilianStyleName);
							GUI.color = colorToUse;
							GUI.Label (new Rect(x-40, y-halfLength-8, 80, 20), levelLabel + targetLevel, civilianStyleName);
						}
						GUI.color = Color.white;
					}
				}
				return;
			}
		}
		
		// Interaction progress is elapsed time over interactTime. For example, 1.5 s of 3 s gives
		// a half bar; DrawCurvedBar clamps values past 1.
		if (interact && interact.interacting) {
			if (interact.interactTime > 0) {
				float amt = (Time.time - interact.interactedTime)/interact.interactTime;
				DrawCurvedBar(amt, shadowColor, Zigfrak.game.orange, Zigfrak.game.yellow, Zigfrak.game.green, x+space, y-halfLength, halfLength, length, Zigfrak.game.rightHealthTexture, defaultAlpha*plateAlpha);
			}
		}
	}

	/// <summary>
	/// Builds and stores the overlay entry for one object. Exactly one of pickup, interact or
	/// thisTA is expected, checked in that order: TargetAcquire first, then a tractorable pickup
	/// with an item, then an interactable. Anything else stores nothing.
	/// </summary>
	public virtual void ComputeOverlay (Transform thisTransform, Pickup pickup, Interactable interact, TargetAcquire thisTA) {
		if (!thisTransform || !thisTransform.gameObject.active)
			return;
		
		// The first entry for a transform in a frame is kept.
		if (overlayInfo.ContainsKey(thisTransform))
			return;
		
		Color colorToUse = Color.white;
		var dist = Mathf.Floor(Vector3.Distance(thisTransform.position, Zigfrak.player.position));
		string label = thisTransform.name;

		Vector3 screenPos = Zigfrak.game.mainCamera.WorldToScreenPoint(thisTransform.position);

		// Skips positions that cannot be cast to int, which would otherwise give meaningless x and
		// y values.
		if (screenPos.x >= int.MaxValue || screenPos.x <= int.MinValue)
			return;
		if (screenPos.y >= int.MaxValue || !(screenPos.y > int.MinValue))
			return;
			
		var x = (int)screenPos.x;
		// Screen space has its origin at the bottom, while GUI space has it at the top, so y is
		// flipped.
		var y = (int)(Screen.height - screenPos.y);
		
		TakeDamage thisTD = null;
		
		OverlayInfo thisInfo = default(OverlayInfo);
		
		if (thisTA) {
			thisInfo = new OverlayInfo(thisTA);
			
			thisTD = thisTA.GetTakeDamage();
			
			if (thisTD.mineable)
				colorToUse = Zigfrak.game.yellow;
			else {
				// Only Hated and Friendly recolor; other standings stay white.
				Reputation standing = Zigfrak.playerTA.ReputationForFaction(thisTA.faction);
				switch (standing) {
					case Reputation.Hated :
						colorToUse = Zigfrak.game.red;
						break;
					case Reputation.Friendly :	
						colorToUse = Zigfrak.game.green;
						break;
				}
			}
		} else if (pickup && pickup.item && pickup.tractorable) {
			thisInfo = new OverlayInfo(pickup);
			colorToUse = pickup.item.GUIColor();
		} else if (interact) {
			thisInfo = new OverlayInfo(interact);
			float maxDist = interact.MaxDistance();
			// The interactable's label and color reflect one state: unavailable or wrong scenario,
			// in progress, out of range, or ready to use.
			if (!interact.isInteractable || (interact.requireScenario && interact.requireScenario.name != Mission.scenario.name))
				colorToUse = interact.color;
			else if (interact.interacting && interact.interactTime > 0) {
				colorToUse = Zigfrak.game.cyan;
				if (interact.onUseString == string.Empty)
					label += "\n[Interacting...]";
				else
					label += "\n["+ interact.onUseString +"]";
			} else if (dist > maxDist) {
				colorToUse = interact.color;
				label += "\n[Out of range]";
			} else {
				colorToUse = (Color.white + interact.color)*0.5f;
				label += "\n[Click to "+ interact.verb +"]";
			}
		}   else
			return;
		
		// distAmt is the distance over 100000. For example, 25000 gives 0.25 and plateAlpha =
		// Lerp(1.25, 0, 0.25) = 0.9375. From about 80000 on, the alpha stays at its 0.25 floor.
		float distAmt = dist/100000;
		float plateAlpha = Mathf.Clamp(Mathf.Lerp(1.25f, 0, distAmt), 0.25f, 1);
		bool drawDistance = false;
		
		int screenDist = (int)Vector2.Distance(new Vector2(x, y), screenCenter);
		float screenAmt = screenDist/200.0f;
		// Objects near the screen center become more opaque, but never less opaque than their
		// distance allows. For example, 100 px from center gives Lerp(4, 0, 0.5) = 2, which clamps
		// to 1; at 180 px, 0.4 is raised to the distance alpha.
		plateAlpha = Mathf.Clamp(Mathf.Lerp(4, 0, screenAmt), plateAlpha, 1);
		colorToUse.a = plateAlpha;
		float distAlpha = default(float);
		// The distance and velocity readout appears only beyond 3000 units and within 200 px of
		// center. Its alpha is full up to 175 px (8 × (1 − 0.875) = 1) and fades to 0 at 200 px.
		if (dist > 3000 && screenDist < 200) {
			drawDistance = true;
			distAlpha = Mathf.Clamp(Mathf.Lerp(8, 0, screenAmt), 0, 1)*plateAlpha;
		}
		
		float offset = 0;
		// Marker size shrinks with distance but is capped at 48. It is 48 up to 50000 units, 40 at
		// 75000 and 32 from 100000 on; maxLength doubles it.
		var minLength = (int)Mathf.Clamp(Mathf.Lerp(64, 32, distAmt), 32, 48);
		var maxLength = minLength*2;
		var length = minLength;
		var halfLength = (int)(length*0.5f);
		Rect rect = new Rect(x - halfLength, y - halfLength, length, length);
		Texture2D marker = null;
		
		if (thisTA) {
			// The current target's marker grows by half (48 to 72) and is fully opaque.
			if (thisTransform == ta.target || thisTransform == ta.combatTarget) {
				plateAlpha = 1;
				colorToUse.a = plateAlpha;
				minLength = (int)(minLength * 1.5f);
				length = minLength;
				halfLength = (int)(length*0.5f);
				rect = new Rect (x - halfLength, y - halfLength, length, length);
			} if (ta.hateList.ContainsKey(thisTransform)) {
				TargetInfo hateInfo = ta.hateList[thisTransform];
				offset = Time.time - hateInfo.time;
				if (offset <= 1f) {
					length = (int)Mathf.Lerp(maxLength, minLength, offset);
				    halfLength = (int)(length*0.5f);
				    rect = new Rect (x - halfLength, y - halfLength, length, length);
				    colorToUse = Color.Lerp(Zigfrak.game.yellow, colorToUse, offset);
					colorToUse.a = plateAlpha;
				}
			}
			
			marker = Zigfrak.game.targetMarker;
			
		} else if (pickup) {
			marker = Zigfrak.game.pickupMarker;
			if (pickup.item.type == ItemType.Powerup) {
				// Powerup markers pulse from 50 to 70 px twice a second, since (Time.time % 0.5) ×
				// 2 runs from 0 to 1.
				length = (int)Mathf.Lerp(50, 70, (Time.time%0.5f)*2);
				halfLength =  (int)(length*0.5f);
				rect = new Rect (x - halfLength, y - halfLength, length, length);
			}
		} else if (interact) {
			if (interact.interacting) {
				minLength = (int)(minLength * 1.5f);
				length = minLength;
				halfLength = (int)(length*0.5f);
				rect = new Rect (x - halfLength, y - halfLength, length, length);
				plateAlpha = 1;
				colorToUse.a = plateAlpha;
			}
			// For half a second after use, the interactable's marker shrinks from maxLength and
			// fades from green.
			offset = Time.time - interact.interactedTime;
			if (offset <= 0.5f) {
				length = (int)Mathf.Lerp(maxLength, minLength, offset*2);
				halfLength = (int)(length*0.5f);
				rect = new Rect (x - halfLength, y - halfLength, length, length);
				colorToUse = Color.Lerp(Zigfrak.game.green, colorToUse, offset*2);
				colorToUse.a = plateAlpha;
			}
			
			if (interact.interacting)
				marker = Zigfrak.game.targetMarker;
			else
				marker = Zigfrak.game.interactMarker;
		}
		
		Color shadowColor = colorToUse;
		
		var space = (int)(length*0.225f);
		var offset2 = (int)(length*0.15f);
		
		string distLabel = ShortNumber(dist);
		Vector3 otherRelVel;
		if (thisTransform.rigidbody)
			otherRelVel = Zigfrak.player.rigidbody.velocity - thisTransform.rigidbody.velocity;
		else
			otherRelVel = Zigfrak.player.rigidbody.velocity;
		// Adds one second of relative velocity to the current separation. If the result is shorter
		// than the distance now, the objects are closing and the speed is shown as negative. For
		// example, closing at 50/s shows "-50/sec".
		Vector3 otherVector = Zigfrak.player.position-thisTransform.position+otherRelVel;
		float distVel = otherRelVel.magnitude;
		if (otherVector.magnitude < dist)
			distVel *= -1;
		string velocityLabel = ShortNumber(distVel) + "/sec";
		
		int level = Zigfrak.playerKC.GetMetric(Metric.Level);
		int xeno = Zigfrak.playerKC.GetMetric(Metric.XenoidResearch);
		if (thisTD) {
			var thisCombatUnit = thisTD.GetCombatUnit();
			var color = default(Color);
			// An asterisk marks a capturable unit whose level and research requirements the player
			// meets and whose capture ship is not already in the shipyard members.
			if (thisCombatUnit && thisCombatUnit.isCapturable && thisCombatUnit.requireLevel <= level && thisCombatUnit.requireResearchPoints <= xeno && !CharacterMenu.shipyardMembers.ContainsKey(thisCombatUnit.captureShip.name))
				label += "*";
			
			// At most one status line is added from mineable, docked or disabled, or armor
			// resistance; a shield resistance line can follow.
			if (thisTD.mineable)
				label += "\n[Mineable]";
			else if (thisTD.IsUnitDisabled())
				if (thisCombatUnit && thisCombatUnit.dock && thisCombatUnit.dock.dockingState == DockingState.Docked)
					label += "\n["+ dockedUnitLabel +"]";
				else
					label += "\n["+ disabledUnitLabel +"]";
			else if (thisCombatUnit && thisCombatUnit.armorPort && thisCombatUnit.armorPort.item) {
				var thisArmor = thisCombatUnit.armorPort.item.GetComponent<Armor>();
				if (thisArmor.resistanceType != DamageType.None) {
					label += "\n[" + thisArmor.resistanceType + " " + thisCombatUnit.armorPort.item.type + "]";
					color = TakeDamage.DamageColor(thisArmor.resistanceType);
					color.a = colorToUse.a;
					// The plate color pulses between its own color and the resistance type's
					// color.
					colorToUse = Color.Lerp(colorToUse, color, Mathf.PingPong(Time.realtimeSinceStartup, 1));
				}
			}
			if (thisTD.hasShield && thisTD.hasShield.resistanceType != DamageType.None) {
					label += "\n[" + thisTD.hasShield.resistanceType + " Shield]";
					color = TakeDamage.DamageColor(thisTD.hasShield.resistanceType);
					color.a = colorToUse.a;
					colorToUse = Color.Lerp(colorToUse, color, Mathf.PingPong(Time.realtimeSinceStartup, 1));
			}
		}
		
		var spaceOffset = default(int);
		// distSpace places the distance text beyond the stat bars, with an extra half space when
		// the unit has a shield bar.
		if (thisTD && thisTA.ShouldShowStats()) {
			if (thisTD.maxShield == 0)
				spaceOffset = halfLength + space;
			else
				spaceOffset = (int)(halfLength + space + space*0.5f);
		} else if (interact) {
			if (interact.interacting)
				spaceOffset = halfLength + space;
			else
				spaceOffset = halfLength;
		} else
			spaceOffset = halfLength;
		
		var distLabel2 = default(string);
		var distColor = default(Color);
		var velocityLabel2 = default(string);
		var velocityColor2 = default(Color);
		if (drawDistance) {
			float maxDist = 100000;
			// Distance color runs green to yellow up to 100000 units and yellow to orange between
			// 100000 and 200000.
			if (dist < maxDist)
				distColor = Color.Lerp(Zigfrak.game.green, Zigfrak.game.yellow, dist/maxDist);
			else
				distColor = Color.Lerp(Zigfrak.game.yellow, Zigfrak.game.orange, (dist-maxDist)/maxDist);
			distColor.a = distAlpha;
			distLabel2 = "d: " + distLabel;
			
			float maxVel = 5000;
			// Velocity color runs from white to red when closing and to blue when separating,
			// reaching full color at 5000 per second.
			if (distVel < 0)
				velocityColor2 = Color.Lerp(Color.white, Zigfrak.game.red, distVel*-1/maxVel);
			else
				velocityColor2 = Color.Lerp(Color.white, Zigfrak.game.blue, distVel/maxVel);
			velocityColor2.a = distAlpha;
			velocityLabel2 = "v: " + velocityLabel;
		}
		
		// An on-screen object in front of the camera with no line of sight gets the X marker, and
		// its status lines are replaced.
		if (screenPos.z > 0 && screenPos.x > 0 && screenPos.x < Screen.width && screenPos.y > 0 && screenPos.y < Screen.height &&
			!Guidance.HaveLineOfSight(Zigfrak.player, thisTransform, null)) {
			marker = Zigfrak.game.xMarker;
			label = thisTransform.name + "\n[No Line of Sight]";
		}
		
		thisInfo.color = colorToUse;
		if (thisTA && thisTA.unitPrefix != string.Empty)
			thisInfo.label = thisTA.unitPrefix +" "+ label;
		else
			thisInfo.label = label;
		thisInfo.screenPos = screenPos;
		thisInfo.x = x;
		thisInfo.y = y;
		thisInfo.length = length;
		thisInfo.halfLength = halfLength;
		thisInfo.minLength = minLength;
		thisInfo.maxLength = maxLength;
		thisInfo.rect = rect;
		thisInfo.marker = marker;
		thisInfo.space = space;
		thisInfo.offset = offset2;
		thisInfo.distLabel = distLabel2;
		thisInfo.distColor = distColor;
		thisInfo.distSpace = spaceOffset;
		thisInfo.distAmt = distAmt;
		thisInfo.drawDistance = drawDistance;
		thisInfo.velocityLabel = velocityLabel2;
		thisInfo.velocityColor = velocityColor2;
		thisInfo.plateAlpha = plateAlpha;
		thisInfo.distAlpha = distAlpha;
		
		overlayInfo[thisTransform] = thisInfo;
	}

	/// <summary>
	/// textures holds the bar frames, with the last one used as the background. The fill frame is
	/// amt × (Length − 1), truncated; with 11 textures, 0.37 picks frame 3, and a full bar picks
	/// the same last texture.
	/// </summary>
	public static void DrawCurvedBar (float amt, Color bgColor, Color color0, Color color1, Color color2, int x, int y, int width, int height, Texture2D[] textures, float alpha) {
		GUI.color = bgColor;
		int frame;
		// The background alpha is the background color's own alpha times alpha, while the fill
		// below uses alpha alone.
		float bgAlpha = GUI.color.a * alpha;
		Color localColor = GUI.color;
		
		localColor.a = bgAlpha;
		GUI.color = localColor;

		GUI.Label(new Rect(x, y, width, height), textures[textures.Length - 1]);

		// Fills of 1% or less draw only the background.
		if (amt <= 0.01f) {
			GUI.color = Color.white;
			return;
		}

		// The fill color runs from color0 at 0 to color1 at 0.5 and color2 at 1.
		if (amt < 0.5f)
			GUI.color = Color.Lerp(color0, color1, amt*2.0f);
		else
			GUI.color = Color.Lerp(color1, color2, (amt-0.5f)*2.0f);

		Color barColor = GUI.color;
		
		barColor.a = alpha;
		GUI.color = barColor;

		amt = Mathf.Clamp(amt, 0, 1);
		frame = (int) (amt * (textures.Length - 1));

		GUI.Label(new Rect(x, y, width, height), textures[frame]);

		GUI.color = Color.white;
	}

	/// <summary>
	/// Shortens a number for labels. 2500000 gives "2.50M", 12345 gives "12.3K", 999.7 gives "999",
	/// and exactly 1000 stays "1000" because the checks are strict. Negative values work the same
	/// way, and the decimal formatting follows the current culture.
	/// </summary>
	public static string ShortNumber (float number) {
		string label = null;
		if (number > 1000000 || number < -1000000) {
			number /= 1000000;
			label = string.Format("{0:0.00}", number) + "M";
		} else if (number > 1000 || number < -1000) {
			number /= 1000;
			label = string.Format("{0:0.0}", number) + "K";
		} else {
			number = Mathf.Floor(number);
			label += number;
		}
		return label;
	}

	/// <summary>
	/// Returns whether the object is outside the screen, keeping a 24 px margin, and draws its
	/// direction arrow when one is wanted. Callers skip the plate whenever this returns true.
	/// </summary>
	bool DrawOffscreen (Transform thisTransform, Vector3 thisScreenPos, Pickup pickup, Interactable interact, TargetAcquire thisTA, float distAmt) {
		bool isOffscreen = false;
		thisScreenPos.y = Screen.height - thisScreenPos.y;
		
		// For a point behind the camera, x is mirrored and y is put back to screen space. This
		// reflects the GUI position through the screen center, since such points project inverted.
		if (thisScreenPos.z <= 0) {
			isOffscreen = true;
			thisScreenPos.x = Screen.width - thisScreenPos.x;
			thisScreenPos.y = Screen.height - thisScreenPos.y;
		}
		
		if (thisScreenPos.x < 24)
			isOffscreen = true;
		else if (thisScreenPos.x > Screen.width-24)
			isOffscreen = true;
		
		if (thisScreenPos.y < 24)
			isOffscreen = true;
		else if (thisScreenPos.y > Screen.height-24)
			isOffscreen = true;

		// Resource pickups during combat are reported as off-screen but get no arrow.
		if (pickup != null && pickup.item != null && pickup.item.type == ItemType.Resource && td.RecentlyInCombat())
			return isOffscreen;
		
		// While the target strip is open, only the target and combat target get arrows.
		if (thisTransform && Time.time <= TargetAcquire.drawTargetOrderTimer && thisTransform != ta.combatTarget && thisTransform != ta.target)
			return isOffscreen;

		if (isOffscreen) {
			// Returns true so that no plate is drawn, even though no arrow is drawn either.
			if (interact && !interact.drawOffscreen)
				return true;
			
			float alpha = 1;
			Color prevColor = GUI.color;
			GUI.color = new Color(prevColor.r, prevColor.g, prevColor.b, alpha);

			Vector3 centerScreen = new Vector3(Screen.width*0.5f, Screen.height*0.5f, 0);
			Vector3 screenVect = centerScreen - new Vector3(thisScreenPos.x, thisScreenPos.y, 0);
			Vector3 baseVect = new Vector3(0, 1, 0);
			// The angle is measured against the GUI's downward axis and turned into a full 0–360
			// rotation by the sign of the cross product. Rotating the GUI by it around the center
			// makes an arrow drawn above the center point at the object; for example, an object to
			// the right gives 90.
			float direction = Vector3.Angle(screenVect, baseVect);
			Vector3 cross = Vector3.Cross (screenVect, baseVect);
			if (cross.z > 0)
				direction = 360.0f - direction;
			
			// Farther objects push the arrow up to 100 px further from the center.
			var offset = (int)Mathf.Lerp(0, 100, distAmt);
			Vector2 pivot = new Vector2(Screen.width*0.5f, Screen.height*0.5f);
			GUIUtility.RotateAroundPivot(direction, pivot);
			Color prevUIColor = GUI.color;
			Rect uiRect = default(Rect);
		    int length = default(int);
		    int minLength = default(int);
		    int halfLength = default(int);
			if (pickup) {
				GUI.color = pickup.item.ShadowColor();
				GUI.color = new Color(GUI.color.r, GUI.color.g, GUI.color.b, 0.5f);
				if (pickup.item.type == ItemType.Powerup) {
					length = (int)Mathf.Lerp(50, 70, (Time.time%0.5f)*2);
					halfLength =  (int)(length*0.5f);
					minLength = (int)(halfLength*0.5f);
					uiRect = new Rect (Screen.width*0.5f - minLength, Screen.height*0.5f - offset - 200, halfLength, length);
				} else
					uiRect = new Rect (Screen.width*0.5f - 8, Screen.height*0.5f - offset - 200, 16, 32);
				GUI.Label(uiRect, Zigfrak.game.directionArrow);
				GUI.color = prevUIColor;
				GUI.Label(uiRect, Zigfrak.game.directionArrow);
			} else if (interact) {
				GUI.color = shadowColor;
				uiRect = new Rect (Screen.width*0.5f - 12, Screen.height*0.5f - offset - 175, 24, 48);
				GUI.Label(uiRect, Zigfrak.game.directionArrow);
				GUI.color = prevUIColor;
				GUI.Label(uiRect, Zigfrak.game.directionArrow);
			} else {
				length = 80;
				halfLength = 40;
				minLength = 20;
				// An enemy added to the hate list less than a second ago gets an arrow that starts
				// at double size and shrinks back to normal.
				if (ta.hateList.ContainsKey(thisTransform)) {
					TargetInfo hateInfo = ta.hateList[thisTransform];
					var offset2 = Time.time - hateInfo.time;
					if (offset2 <= 1f) {
						int maxLength = length;
						int maxHalfLength = halfLength;
						length = (int)Mathf.Lerp(maxLength*2, maxLength, offset2);
						halfLength = (int)Mathf.Lerp(maxHalfLength*2, maxHalfLength, offset2);
						minLength = (int)(halfLength*0.5f);
					    GUI.color = Color.Lerp(Zigfrak.game.yellow, GUI.color, offset2);
						float alpha_ = 0.5f;
						Color prevColor_ = GUI.color;
						prevColor_.a = alpha_;
						GUI.color = prevColor_;
					}
				}

				GUI.color = shadowColor;
				uiRect = new Rect (Screen.width*0.5f - minLength, Screen.height*0.5f - offset - 150, halfLength, length);
				GUI.Label(uiRect, Zigfrak.game.directionArrow);
				GUI.color = prevUIColor;
				GUI.Label(uiRect, Zigfrak.game.directionArrow);
			}
			
			// RotateAroundPivot changes GUI.matrix, which persists, so the rotation must be undone
			// or every later draw would be rotated.
			GUIUtility.RotateAroundPivot(-direction, pivot);
		}
		
		return isOffscreen;
	}

	/// <summary>
	/// Records the object's heading and pitch relative to the camera's parent frame, along with the
	/// current GUI color, in the compass dictionaries. It only does so during Repaint.
	/// </summary>
	public static void AddCompassMarker (Transform thisTransform) {
		if (!Event.current.type.Equals(EventType.Repaint))
			return;

		if (Camera.main) {
			ZigCompass.colors[thisTransform] = GUI.color;
			Transform thisFrame = Camera.main.transform.parent;
			
			Vector3 forward = new Vector3(thisFrame.forward.x, 0, thisFrame.forward.z);
			Vector3 targetVector = new Vector3(thisFrame.position.x, 0, thisFrame.position.z)-new Vector3(thisTransform.position.x, 0, thisTransform.position.z);
			// The vector runs from the object to the frame, so 180 minus its angle to forward is
			// the bearing. An object straight ahead gives 0, and the sign of the cross product
			// turns it into a 0–360 value.
			float angle = 180-Vector3.Angle(forward, targetVector);
			Vector3 cp = Vector3.Cross(forward, targetVector);
			if (cp.y > 0)
				angle = 360 - angle;
		
		    ZigCompass.hPositions[thisTransform] = angle%360;
		
		    // The same calculation in the vertical (y, z) plane gives the pitch angle.
		    forward = new Vector3(0, thisFrame.forward.y, thisFrame.forward.z);
		    targetVector = new Vector3(0, thisFrame.position.y, thisFrame.position.z) - new Vector3(0, thisTransform.position.y, thisTransform.position.z);
		    angle = 180-Vector3.Angle(forward, targetVector);
		    cp = Vector3.Cross(forward, targetVector);
		    if (cp.x > 0)
		        angle = 360 - angle;
		
		    ZigCompass.vPositions[thisTransform] = angle%360;
		}
	}

	/// <summary>
	/// Draws two GUILayout rows above the bottom of the screen: names in a 40 px strip and 192 px
	/// thumbnails above it. Each row shows at most five entries, two on either side of the selected
	/// index.
	/// </summary>
	public virtual void DrawTargetOrder () {
		if (Zigfrak.playerDock && Zigfrak.playerDock.dockingState != DockingState.None)
			return;
		if (targetOrder == null)
			return;
		
		index = ta.targetIndex;
		if (!(Time.time <= TargetAcquire.drawTargetOrderTimer))
			return;

		int length = 192;
		
		GUI.contentColor = listColor;
		
		int i;
		Transform targetTransform;
		targetTransform = null;
		
		GUILayout.BeginArea(new Rect(0, Screen.height-140, Screen.width, 40));
		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();
		
		for (i = 0; i < targetOrder.Count; i++) {
			// With index 0 only entries 0 to 2 are drawn; with index 5, entries 3 to 7.
			if (i > index+2 || i < index-2)
				continue;
			targetTransform = targetOrder[i];
			if (!targetTransform || !targetTransform.gameObject.active)
				continue;
			// Entries with no overlay computed this frame are skipped; the thumbnail loop applies
			// the same filters so the two rows line up.
			if (!overlayInfo.ContainsKey(targetTransform))
				continue;
			
			if (targetTransform == ta.target || targetTransform == ta.combatTarget) {
				float alpha = 0.875f;
				Color prevColor = GUI.color;
				GUI.color = new Color(prevColor.r, prevColor.g, prevColor.b, alpha);
			} else {
				float alpha = 0.25f;
				Color prevColor = GUI.color;
				GUI.color = new Color(prevColor.r, prevColor.g, prevColor.b, alpha);
			}
			
			OverlayInfo thisInfo = overlayInfo[targetTransform];
			string name = thisInfo.label;
			// The instance ID is used as the tooltip so that GUI.tooltip shows which button the
			// mouse is over.
			string toolname = targetTransform.GetInstanceID() + string.Empty;
			GUIContent nameContent = new GUIContent(name, toolname);
			// Clicking a name selects it and closes the strip shortly after, leaving 0.125 s.
			if (GUILayout.Button(nameContent, scoreStyleName, GUILayout.Width(length))) {
				ta.SetTarget(targetTransform);
				TargetAcquire.drawTargetOrderTimer = Time.time + 0.125f;
			}
			else if (!ignoreMouse && GUI.tooltip == toolname && targetTransform != ta.target && targetTransform != ta.combatTarget)
				TargetAcquire.drawTargetOrderTimer = Time.time + 1;
		}
		
		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();
		GUILayout.EndArea();
		
		GUI.contentColor = Color.white;
		
		GUILayout.BeginArea(new Rect(0, Screen.height-(125+length), Screen.width, length));
		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();
		
		for (i = 0; i < targetOrder.Count; i++) {
			if (i > index+2 || i < index-2)
				continue;
			targetTransform = targetOrder[i];
			if (!targetTransform || !targetTransform.gameObject.active)
				continue;
			if (!overlayInfo.ContainsKey(targetTransform))
				continue;
			
			if (targetTransform == ta.target || targetTransform == ta.combatTarget) {
				float alpha = 1f;
				Color prevColor = GUI.color;
				GUI.color = new Color(prevColor.r, prevColor.g, prevColor.b, alpha);
			} else {
				float alpha = 0.25f;
				Color prevColor = GUI.color;
				GUI.color = new Color(prevColor.r, prevColor.g, prevColor.b, alpha);
			}
			
			CombatUnit thisCombatUnit = targetTransform.GetComponent<CombatUnit>();
			if (thisCombatUnit && thisCombatUnit.thumbnail)
				GUILayout.Label(thisCombatUnit.thumbnail, GUILayout.Width(length), GUILayout.Height(length));
			else
				GUILayout.Label(string.Empty, GUILayout.Width(length), GUILayout.Height(length));
		}
		
		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();
		GUILayout.EndArea();
		GUI.color = Color.white;
	}
}
