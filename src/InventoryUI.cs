/*
 * Draws the player's IMGUI screens: carried and equipped items, the docked station's missions,
 * vendor and bank, mission offers and details, the template planner, the production pipeline, the
 * command toolbar, and the capture and shipyard prompts. All of this state is static and shared,
 * so window callbacks and other scripts talk to each other through these fields. Each OnGUI call,
 * which only the player's instance makes, works out from these fields and the player's Inventory
 * which windows to open. Several callbacks only set flags, such as captureShip, escapeToShipyard
 * or unsetPendingTemplate, and OnGUI acts on them in a later call. LateUpdate turns toolbar key
 * presses into the same item uses the buttons make.
 */
using System.Collections.Generic;
using UnityEngine;

public partial class InventoryUI: MonoBehaviour{
	/// <summary>
	/// Awake sets this to the instance that woke most recently.
	/// </summary>
	public static InventoryUI current;
	/// <summary>
	/// The ship whose capture prompt is open; while set, the pause menu, consoles, heading and
	/// target panels stay hidden.
	/// </summary>
	public static CombatUnit captureShip;
	/// <summary>
	/// While true, OnGUI draws only the shipyard prompt, unless a capture prompt comes first. The
	/// inventory's Escape to Shipyard button sets it; Cancel and Awake clear it.
	/// </summary>
	public static bool escapeToShipyard;
	/// <summary>
	/// OnGUI checks this before the hideGUI test, so the commands window stays visible even while
	/// the rest of the GUI is hidden.
	/// </summary>
	public static bool drawCommands;
	/// <summary>
	/// The planner's Build sets this when sub-templates are queued, and Hide Pipeline clears it.
	/// </summary>
	public static bool drawPipeline;
	/// <summary>
	/// While true, both OnGUI and LateUpdate leave the command toolbar alone: it is not drawn and
	/// its keys are not read.
	/// </summary>
	public static bool drawingAlternateToolbar;
	public static bool drewPanels;
	public static bool isDragging;
	/// <summary>
	/// The planner sets this instead of clearing pendingTemplate itself. OnGUI then clears
	/// pendingTemplate at the start of its next call, before any window is laid out, so the set of
	/// windows does not change inside the pass where the button was pressed.
	/// </summary>
	public static bool unsetPendingTemplate;
	/// <summary>
	/// Selects the Equipped window's tab; EquipItem switches it to the tab for the kind of port the
	/// item needs.
	/// </summary>
	public static EquippedContext equippedContext;
	/// <summary>
	/// Selects the Docked window's tab. None, which CloseVendorWindows sets, falls through to the
	/// mission list in DrawDocked.
	/// </summary>
	public static DockingContext dockingContext;
	/// <summary>
	/// Groups thousands with the current culture's separator, so 1234567 becomes "1,234,567".
	/// </summary>
	public static string numberFormat = "{0:#,0}";
	/// <summary>
	/// GUILayout.Button looks these names up as styles in the current GUI.skin, which OnGUI sets to
	/// TargetAcquire.mySkin.
	/// </summary>
	public static string activeTabStyleName = "ActiveTab";
	public static string inactiveTabStyleName = "InactiveTab";
	/// <summary>
	/// Shown under the item limit, and only while pendingTemplateOverflow holds the pending
	/// template.
	/// </summary>
	public static string templateLimitWarning;
	public static Vector2 pipelineScrollPosition;
	public static Vector2 pendingTemplateScrollPos;
	/// <summary>
	/// The template planner's state: Template.SetPending rebuilds every dictionary below for
	/// pendingTemplate at pendingTemplateQuantity.
	/// </summary>
	public static Template pendingTemplate;
	/// <summary>
	/// The planner's "-" button never takes this below 1.
	/// </summary>
	public static int pendingTemplateQuantity = 1;
	/// <summary>
	/// A non-empty map makes Build queue the whole chain with QueueRecursively instead of adding to
	/// the pipeline directly.
	/// </summary>
	public static Dictionary<Template, int> pendingTemplatePrereqs = new Dictionary<Template, int>();
	/// <summary>
	/// The planner lists each of these maps as "Uses:" or "Missing:" lines, in a fixed order.
	/// </summary>
	public static Dictionary<Item, int> havePendingTemplateItems = new Dictionary<Item, int>();
	/// <summary>
	/// Each count is read as stacks when the item's stackSize is above 1.
	/// </summary>
	public static Dictionary<Item, int> missingTemplateItems = new Dictionary<Item, int>();
	/// <summary>
	/// Only the presence of a key is checked; the bool is never read here.
	/// </summary>
	public static Dictionary<Template, bool> pendingTemplateOverflow = new Dictionary<Template, bool>();
	public static Dictionary<Metric, int> pendingTemplateMetrics = new Dictionary<Metric, int>();
	public static Dictionary<Metric, int> missingMetrics = new Dictionary<Metric, int>();
	public static Dictionary<CurrencyType, int> pendingTemplateCurrency = new Dictionary<CurrencyType, int>();
	public static Dictionary<CurrencyType, int> missingCurrency = new Dictionary<CurrencyType, int>();
	// An offered mission not yet accepted, and an owned mission whose details are shown.
	static Mission pendingMission;
	static Mission inspectMission;

	/// <summary>
	/// A new player ship closes prompts left open by the ship before it.
	/// </summary>
	public virtual void Awake() {
		current = this;
		captureShip = null;
		escapeToShipyard = false;
	}

	public static Mission GetPendingMission() {
		return pendingMission;
	}

	/// <summary>
	/// OnGUI checks the offer before the inspected mission, so while an offer is set it takes that
	/// column's window slot.
	/// </summary>
	public static void SetPendingMission(Mission mission) {
		pendingMission = mission;
	}

	public static Mission GetInspectMission() {
		return inspectMission;
	}

	/// <summary>
	/// Null closes the details window.
	/// </summary>
	public static void SetInspectMission(Mission mission) {
		inspectMission = mission;
	}

	/// <summary>
	/// Undocking shuts the docked panels: the tab goes back to None and any inspected item closes.
	/// </summary>
	public void CloseVendorWindows() {
		dockingContext = DockingContext.None;
		Inventory.inspectItem = null;
	}

	/// <summary>
	/// Whole seconds, rounded up: 5 gives "5s", 65 gives "1m 5s", 3700 gives "1h 1m".
	/// </summary>
	public static string TimeRemainingLabel(float seconds) {
		// CeilToInt rounds up, so 4.2 seconds shows as "5s". Negative time, such as an expired
		// timer, is clamped to "0s".
		int total = Mathf.CeilToInt(seconds);
		if (total < 0) total = 0;
		if (total < 60) return total + "s";
		// For 65: 65 / 60 = 1 minute, and 65 % 60 = 5 seconds.
		if (total < 3600) return (total / 60) + "m " + (total % 60) + "s";
		// Seconds are dropped here: 3700 % 3600 = 100, and 100 / 60 = 1, giving "1h 1m". Likewise
		// 7199 gives "1h 59m".
		return (total / 3600) + "h " + (total % 3600 / 60) + "m";
	}

	/// <summary>
	/// Reports charges merged into a stack, e.g. "+25 charges of" the item; fuel is shown as time
	/// at 0.01 seconds a charge, as in Inventory.WriteItemLimitPhrase.
	/// </summary>
	public static void WriteAddedCharges(int charges, Item item) {
		// 6500 fuel charges are 65 seconds, written "+1m 5s of". 25 charges are 0.25 seconds,
		// which rounds up to "+1s of".
		if (item.type == ItemType.Fuel)
			StatusConsole.Write("+" + TimeRemainingLabel(charges * 0.01f) + " of", item);
		else
			StatusConsole.Write("+" + string.Format(numberFormat, charges) + " charges of", item);
	}

	/// <summary>
	/// A layout row: the label, then a bar width pixels wide, filled by current / total and black
	/// for the rest. As in LastChanceUI.DrawBar, the fill blends color1 to color2 above half and
	/// color0 to color1 below, and a fill under 12 pixels is drawn 12 wide, faded by width / 12.
	/// </summary>
	public static void DrawBar(string label, float current, float total, Color color0, Color color1, Color color2, int width) {
		// A total of zero or less shows an empty bar and never divides. Clamp01 keeps an overrun,
		// where current is above total, at a full bar.
		float percent = (total > 0) ? Mathf.Clamp01(current / total) : 0;
		GUILayout.BeginHorizontal();
		GUILayout.Label(label);
		// At 0.75 the colour is halfway from color1 to color2. At 0.25 it is halfway from color0
		// to color1.
		GUI.color = (percent >= 0.5f) ? Color.Lerp(color1, color2, (percent - 0.5f) * 2f) : Color.Lerp(color0, color1, percent * 2f);
		float fill = width * percent;
		// With width 200 and percent 0.03, fill is 6, so alpha is 0.5 and the fill is drawn 12
		// wide. The black remainder is then 188.
		if (fill < 12) {
			Color clr = GUI.color;
			clr.a = fill / 12f;
			GUI.color = clr;
			fill = 12;
		}
		GUILayout.Box(string.Empty, GUILayout.Width(fill), GUILayout.Height(24));
		GUI.color = Color.black;
		// Skipped when the fill, widened to 12, already covers the whole width.
		if (width - fill > 0) GUILayout.Box(string.Empty, GUILayout.Width(width - fill), GUILayout.Height(24));
		// Resetting to white keeps later controls from being tinted.
		GUI.color = Color.white;
		GUILayout.EndHorizontal();
	}

	/// <summary>
	/// Returns the command's name with its bound keys, e.g. "Name (F/G)", or with just the one key
	/// that is bound. A key of KeyCode.None counts as unbound, and a name found in neither map
	/// comes back bare.
	/// </summary>
	public static string LabelForCommand(Item item) {
		string result = string.Empty;
		KeyCode key = new KeyCode();
		string keyAsString = null;
			if (InputManager.commandKeys.ContainsKey(item.name)) {
				key = InputManager.commandKeys[item.name];
				// Adding to the null string yields just the key's name.
				if (key!=KeyCode.None) keyAsString += key;
			}
			string altKeyAsString = null;
			if (InputManager.altCommandKeys.ContainsKey(item.name)) {
				key = InputManager.altCommandKeys[item.name];
				if (key!=KeyCode.None) altKeyAsString += key;
			}
		if (!string.IsNullOrEmpty(keyAsString)&&!string.IsNullOrEmpty(altKeyAsString)) result = item.name+" ("+keyAsString+"/"+altKeyAsString + ")";
		else if (!string.IsNullOrEmpty(keyAsString)) result = item.name+" ("+keyAsString + ")";
		else if (!string.IsNullOrEmpty(altKeyAsString)) result = item.name+" ("+altKeyAsString + ")";
		else result = item.name;

		return result;
	}

	/// <summary>
	/// The player's screens. The capture and shipyard prompts own the screen while open; the
	/// commands menu shows while paused with the GUI hidden; the rest follow hideGUI, which
	/// PauseGame leaves off while the inventory is open.
	/// </summary>
	public virtual void OnGUI() {
		Inventory inventory = Zigfrak.playerInventory;
		// Only the player's instance draws, and only while the player's inventory allows the GUI.
		if (transform != Zigfrak.player || !inventory || !inventory.drawGUI)
			return;
		GUI.skin = TargetAcquire.mySkin;
		// Applies a clear that the planner asked for during the previous call.
		if (unsetPendingTemplate) {
			pendingTemplate = null;
			unsetPendingTemplate = false;
		}
		// The capture prompt replaces every other window, the commands window included.
		if (captureShip) {
			GUI.Window(10, WindowRect(0, 360, 160), DrawCaptureShip, "Capture Ship");
			return;
		}
		if (escapeToShipyard) {
			GUI.Window(11, WindowRect(0, 360, 160), DrawEscapeToShipyard, "Shipyard");
			return;
		}
		if (drawCommands)
			GUI.Window(12, WindowRect(1, 360, 480), DrawCommands, "Commands");
		// Opening the inventory overrides hideGUI, so all windows below still draw.
		if (Zigfrak.hideGUI && !inventory.drawInventory)
			return;
		if (!drawingAlternateToolbar && CommandToolbar.current)
			DrawToolbar();
		if (inventory.drawObjectives)
			DrawObjectives(inventory);
		// Each window has its own fixed id. Several share a column, for example equipped, use,
		// modify, inspect, planner and mission windows all sit in column 1, so these overlap when
		// open together.
		if (inventory.drawInventory)
			GUI.Window(1, WindowRect(0, 360, 480), DrawInventory, "Inventory");
		if (inventory.drawEquipped)
			GUI.Window(2, WindowRect(1, 360, 480), DrawEquipped, "Equipped");
		if (inventory.dock && inventory.dock.dockingState == DockingState.Docked && inventory.dock.targetDock)
			GUI.Window(3, WindowRect(2, 360, 480), DrawDocked, inventory.dock.targetDock.name);
		if (inventory.dock && inventory.dock.dockingState == DockingState.Confirming && inventory.dock.requestor)
			GUI.Window(15, WindowRect(2, 360, 160), DrawDockingRequest, "Docking Request");
		if (inventory.useItem)
			GUI.Window(4, WindowRect(1, 360, 320), DrawUseItem, inventory.useItem.name);
		if (inventory.modifyItem)
			GUI.Window(5, WindowRect(1, 360, 320), DrawModifyItem, inventory.modifyItem.name);
		if (Inventory.inspectItem)
			GUI.Window(6, WindowRect(1, 360, 320), DrawInspectItem, Inventory.inspectItem.name);
		if (inventory.drawTemplates)
			GUI.Window(7, WindowRect(2, 360, 480), DrawTemplates, "Templates");
		if (pendingTemplate)
			GUI.Window(8, WindowRect(1, 360, 480), DrawPendingTemplate, pendingTemplate.name);
		if (drawPipeline)
			GUI.Window(9, WindowRect(2, 360, 320), DrawPipeline, "Production Pipeline");
		// An offer and a mission's details share id 13/14's place; the offer wins.
		if (GetPendingMission())
			GUI.Window(13, WindowRect(1, 360, 400), DrawPendingMission, "Mission Offer");
		else if (GetInspectMission())
			GUI.Window(14, WindowRect(1, 360, 400), DrawInspectMission, GetInspectMission().displayName);
	}

	// Columns of windows across the screen, from the left.
	static Rect WindowRect(int column, int width, int height) {
		// For column 2 at width 360, x = 8 + 2 × 368 = 744; every window's top sits at 72.
		return new Rect(8 + column * (width + 8), 72, width, height);
	}

	// Quality and type, then the charges of a stack (fuel as time, at 0.01 seconds a charge).
	static string ItemLabel(Item item) {
		string label = item.quality + " " + item.type;
		// Mission items show their mission's state in place of quality.
		if (item.type == ItemType.Mission && item.MissionReference())
			label = item.MissionReference().missionState + " " + item.type;
		// stackIndex is the current count: a 100-stack holding 40 reads "40/100", and 500 fuel
		// charges read "5s".
		if (item.stackSize > 1 && item.type == ItemType.Fuel)
			label += " " + TimeRemainingLabel(item.stackIndex * 0.01f);
		else if (item.stackSize > 1)
			label += " " + item.stackIndex + "/" + item.stackSize;
		return label;
	}

	static string PriceLabel(int price, CurrencyType currencyType) {
		return string.Format(numberFormat, price) + " " + Item.LabelForCurrencyType(currencyType);
	}

	static void DrawCurrencies() {
		// Walks every currency, skipping None and any balance of zero.
		foreach (CurrencyType currencyType in System.Enum.GetValues(typeof(CurrencyType))) {
			int amount = Zigfrak.playerKC.GetCurrency(currencyType);
			if (currencyType == CurrencyType.None || amount == 0)
				continue;
			GUILayout.Label(Item.LabelForCurrencyType(currencyType) + ": " + string.Format(numberFormat, amount));
		}
	}

	// A button per item in its quality colour, with its label beside it.
	static bool ItemButton(string text, Item item) {
		GUILayout.BeginHorizontal();
		// Only the button is tinted; the label beside it is drawn in white.
		GUI.color = item.GUIColor();
		bool clicked = GUILayout.Button(text);
		GUI.color = Color.white;
		GUILayout.Label(ItemLabel(item));
		GUILayout.EndHorizontal();
		return clicked;
	}

	/// <summary>
	/// Carried items, each with the actions it allows; its name opens the inspect window, or a
	/// mission item's details.
	/// </summary>
	void DrawInventory(int id) {
		Inventory inventory = Zigfrak.playerInventory;
		DrawCurrencies();
		foreach (Item item in inventory.Slots()) {
			if (!item || item.hidden)
				continue;
			// A mission item opens the mission's details rather than the item inspector.
			if (ItemButton(item.name, item)) {
				if (item.type == ItemType.Mission)
					SetInspectMission(item.MissionReference());
				else
					Inventory.inspectItem = item;
			}
			GUILayout.BeginHorizontal();
			if (IsEquippable(item) && GUILayout.Button("Equip " + item.name))
				EquipItem(item, inventory);
			if (IsUsable(item) && GUILayout.Button((item.type == ItemType.Payload ? item.payloadUseVerb : "Use") + " " + item.name))
				UseItem(item, inventory);
			// Discombobulating queues the item in the production pipeline.
			if (item.canDiscomb && GUILayout.Button("Discombobulate " + item.name))
				ProductionPipeline.Add(item);
			// Mission items have no Jettison; they leave through Abort in the mission details.
			if (item.type != ItemType.Mission && GUILayout.Button("Jettison " + item.name))
				inventory.JettisonItem(item);
			GUILayout.EndHorizontal();
		}
		if (inventory.IsFull())
			GUILayout.Label("Inventory is full");
		// The next OnGUI call shows only the shipyard prompt.
		if (GUILayout.Button("Escape to Shipyard"))
			escapeToShipyard = true;
	}

	/// <summary>
	/// Hyperdrives and cloaks are usable only while in a port, the opposite of IsEquippable, so
	/// each shows either Use or Equip, never both.
	/// </summary>
	static bool IsUsable(Item item) {
		switch (item.type) {
		case ItemType.Payload: case ItemType.Toy: case ItemType.Template: case ItemType.Command:
		case ItemType.Container: case ItemType.Document: case ItemType.Modifier:
			return true;
		case ItemType.Hyperdrive: case ItemType.Cloak:
			return item.inUseByPort;
		}
		return false;
	}

	static bool IsEquippable(Item item) {
		switch (item.type) {
		case ItemType.Weapon: case ItemType.Ammo: case ItemType.Engine: case ItemType.Fuel: case ItemType.Hyperdrive:
		case ItemType.Armor: case ItemType.Overshield: case ItemType.Shield: case ItemType.Cloak:
			return !item.inUseByPort;
		}
		return false;
	}

	static void UseItem(Item item, Inventory inventory) {
		switch (item.type) {
		// Containers and documents open the use window; every other usable type is consumed
		// straight away.
		case ItemType.Container: case ItemType.Document:
			inventory.useItem = item;
			break;
		default:
			item.ConsumeFromInventory(inventory);
			break;
		}
	}

	/// <summary>
	/// Weapons, ammo and cloaks go through ConsumeFromInventory, which makes them pending, as it
	/// equips a hyperdrive; engines and fuel wait for a port too; armour and shields have one
	/// port. A pending item opens its equipped panel to choose the port.
	/// </summary>
	static void EquipItem(Item item, Inventory inventory) {
		switch (item.type) {
		case ItemType.Engine: case ItemType.Fuel:
			inventory.pendingItem = item;
			equippedContext = EquippedContext.Engines;
			break;
		case ItemType.Armor: case ItemType.Overshield: case ItemType.Shield:
			inventory.EquipInPort(item, inventory.transform);
			break;
		default:
			item.ConsumeFromInventory(inventory);
			equippedContext = (item.type == ItemType.Cloak) ? EquippedContext.Systems : EquippedContext.Weapons;
			break;
		}
		// Opens the Equipped window whenever an item is pending after the switch, even one left
		// over from an earlier choice.
		if (inventory.pendingItem)
			inventory.drawEquipped = true;
	}

	static void UnequipItem(Item item, Inventory inventory) {
		// UnequipUseItem acts on useItem, so the item is placed there first.
		inventory.useItem = item;
		inventory.UnequipUseItem();
	}

	void DrawInspectItem(int id) {
		Item item = Inventory.inspectItem;
		// OnGUI only opens this window while inspectItem is set.
		GUI.color = item.GUIColor();
		GUILayout.Label(ItemLabel(item), "Header");
		GUI.color = Color.white;
		if (item.description != string.Empty)
			GUILayout.Label(item.description, "Document");
		// A required level of 1 or less is not shown.
		if (item.requireLevel > 1)
			GUILayout.Label("Requires level " + item.requireLevel);
		// Durability appears only on a damaged item.
		if (item.durability < item.maxDurability)
			GUILayout.Label("Durability: " + item.Durability() + "%");
		if (item.SellPrice() > 0 && item.currencyType != CurrencyType.None)
			GUILayout.Label("Sells for " + PriceLabel(item.SellPrice(), item.currencyType));
		if (GUILayout.Button("Close"))
			Inventory.inspectItem = null;
	}

	// An open container's contents or a document's text.
	void DrawUseItem(int id) {
		Inventory inventory = Zigfrak.playerInventory;
		Item item = inventory.useItem;
		// A container keeps its contents in an Inventory on the same object.
		Inventory contents = item.GetComponent<Inventory>();
		if (item.type == ItemType.Document)
			GUILayout.Label(item.textAsset ? item.textAsset.text : item.description, "Document");
		else if (item.locked)
			GUILayout.Label("Locked");
		else if (contents) {
			foreach (Item content in contents.Slots())
				if (content && !content.hidden)
					GUILayout.Label(content.name + " (" + ItemLabel(content) + ")");
			if (GUILayout.Button("Loot All"))
				Inventory.LootAll(contents, inventory);
		}
		if (GUILayout.Button("Done"))
			inventory.useItem = null;
	}

	void DrawModifyItem(int id) {
		Inventory inventory = Zigfrak.playerInventory;
		Modifier modifier = inventory.modifyItem.GetComponent<Modifier>();
		foreach (Item item in inventory.Slots()) {
			// Skips the modifier itself and any item that cannot take a modifier.
			if (!item || item == inventory.modifyItem || !item.CanApplyModifier())
				continue;
			if (ItemButton("Modify " + item.name, item)) {
				// One modification per use; the window then closes.
				modifier.ModifyItemFromInventory(item, inventory);
				inventory.modifyItem = null;
			}
		}
		if (GUILayout.Button("Cancel"))
			inventory.modifyItem = null;
	}

	// One row per port: its item (used from here where its port makes it usable, as a cloak),
	// and while an item waits for a port, a button to put it there.
	static void DrawPort(string portName, Item item, Item pending, Transform port, Inventory inventory) {
		GUILayout.Label(portName + ": " + (item ? item.name + " (" + ItemLabel(item) + ")" : "Empty"));
		if (item && IsUsable(item) && GUILayout.Button("Use " + item.name))
			UseItem(item, inventory);
		if (item && GUILayout.Button("Unequip " + item.name))
			UnequipItem(item, inventory);
		// Rows drawn with a null port, such as fuel, ammo, armour and jump rows, only show and
		// unequip; they never offer Equip in.
		if (pending && port && GUILayout.Button("Equip in " + portName))
			inventory.EquipInPort(pending, port);
	}

	void DrawEquipped(int id) {
		Inventory inventory = Zigfrak.playerInventory;
		CombatUnit unit = inventory.combatUnit;
		Item pending = inventory.pendingItem;
		GUILayout.BeginHorizontal();
		foreach (EquippedContext context in new EquippedContext[] {EquippedContext.Weapons, EquippedContext.Engines, EquippedContext.Systems})
			if (GUILayout.Button(context.ToString(), (equippedContext == context) ? activeTabStyleName : inactiveTabStyleName))
				equippedContext = context;
		GUILayout.EndHorizontal();
		if (pending) {
			GUILayout.Label("Choose a port for " + pending.name);
			if (GUILayout.Button("Cancel"))
				inventory.pendingItem = null;
		}
		if (equippedContext == EquippedContext.Engines && inventory.enginePorts != null) {
			// Only engines and fuel are offered to engine ports.
			bool engineItem = pending && (pending.type == ItemType.Engine || pending.type == ItemType.Fuel);
			foreach (EnginePort port in inventory.enginePorts) {
				DrawPort(port.name, port.item, engineItem ? pending : null, port.transform, inventory);
				// Each engine port's fuel gets its own row beneath it.
				if (port.fuelInstance)
					DrawPort(port.name + " Fuel", port.fuelInstance, null, null, inventory);
			}
		} else if (equippedContext == EquippedContext.Systems) {
			// Armour and shields equip straight into their single port, so only the cloak port is
			// offered a pending item.
			if (unit.armorPort)
				DrawPort(unit.armorPort.name, unit.armorPort.item, null, null, inventory);
			if (unit.shieldPort)
				DrawPort(unit.shieldPort.name, unit.shieldPort.item, null, null, inventory);
			if (unit.cloakPort)
				DrawPort(unit.cloakPort.name, unit.cloakPort.item, (pending && pending.type == ItemType.Cloak) ? pending : null, unit.cloakPort.transform, inventory);
			if (inventory.jumpPort)
				DrawPort(inventory.jumpPort.name, inventory.jumpPort.item, null, null, inventory);
		} else if (inventory.weaponPorts != null) {
			bool weaponItem = pending && (pending.type == ItemType.Weapon || pending.type == ItemType.Ammo);
			foreach (WeaponPort port in inventory.weaponPorts) {
				DrawPort(port.name, port.item, weaponItem ? pending : null, port.transform, inventory);
				// A weapon's loaded ammo is found on the Gunner of the mounted instance.
				Gunner gunner = port.instance ? port.instance.GetComponent<Gunner>() : null;
				if (gunner && gunner.ammoItemInstance)
					DrawPort(port.name + " Ammo", gunner.ammoItemInstance, null, null, inventory);
			}
		}
	}

	/// <summary>
	/// The docked tabs: the station's missions, its vendor (once SlowUpdate finds the station
	/// trades with this faction) and the bank; any other ship's cargo can be looted, and a
	/// capturable ship taken.
	/// </summary>
	void DrawDocked(int id) {
		Inventory inventory = Zigfrak.playerInventory;
		// When the dock has no Inventory, only the tabs are drawn.
		Inventory station = inventory.dock.targetDock.inventory;
		CombatUnit unit = inventory.dock.targetDock.GetComponent<CombatUnit>();
		GUILayout.BeginHorizontal();
		DrawTab(DockingContext.Missions);
		if (inventory.dockedWithVendor)
			DrawTab(DockingContext.Vendor);
		if (station && station.isBank)
			DrawTab(DockingContext.Bank);
		GUILayout.EndHorizontal();
		if (!station)
			return;
		// A dock that is neither vendor nor bank, such as another ship, can be looted.
		if (!station.isVendor && !station.isBank && GUILayout.Button("Loot All"))
			Inventory.LootAll(station, inventory);
		int level = Zigfrak.playerKC.GetMetric(Metric.Level);
		// Capture needs a capturable unit with a ship to hand over, the required level and Xenoid
		// research, and a shipyard that does not yet hold that ship's name. A null shipyard map
		// counts as not held.
		if (unit && unit.isCapturable && unit.captureShip && unit.requireLevel <= level && unit.requireResearchPoints <= Zigfrak.playerKC.GetMetric(Metric.XenoidResearch)
			&& (CharacterMenu.shipyardMembers == null || !CharacterMenu.shipyardMembers.ContainsKey(unit.captureShip.name)) && GUILayout.Button("Capture " + unit.name))
			captureShip = unit;
		// A Vendor or Bank tab whose condition no longer holds falls back to the mission list, as
		// None does.
		if (dockingContext == DockingContext.Vendor && inventory.dockedWithVendor)
			DrawVendor(inventory, station);
		else if (dockingContext == DockingContext.Bank && station.isBank)
			DrawBank(inventory, Zigfrak.game.playerBank);
		else {
			List<Mission> available = station.AvailableMissions();
			if (available.Count == 0)
				GUILayout.Label("No missions available.");
			foreach (Mission mission in available)
				if (GUILayout.Button(mission.displayName))
					SetPendingMission(mission);
		}
	}

	/// <summary>
	/// A ship's polite knock (Dock.KnockPolitely) waits on the player: approved, the ship docks
	/// with the player; denied, the request lapses.
	/// </summary>
	void DrawDockingRequest(int id) {
		Dock dock = Zigfrak.playerDock;
		CombatUnit requestor = dock.requestor;
		GUILayout.Label(requestor.name + " requests permission to dock.");
		if (GUILayout.Button("Approve")) {
			// On approval, the requestor aims at the player and Knocks; the green message shows
			// only when Knock succeeds.
			dock.requestor = null;
			dock.dockingState = DockingState.None;
			requestor.ta.dockingTarget = Zigfrak.player;
			if (requestor.dock.Knock())
				StatusConsole.Write("Docking Request Approved", Zigfrak.game.green);
		}
		if (GUILayout.Button("Deny")) {
			// Deny leaves requestor set, but with the state no longer Confirming, OnGUI stops
			// drawing this window.
			dock.dockingState = DockingState.None;
			StatusConsole.Write("Docking Request Denied", Zigfrak.game.red);
		}
	}

	static void DrawTab(DockingContext context) {
		if (GUILayout.Button(context.ToString(), (dockingContext == context) ? activeTabStyleName : inactiveTabStyleName))
			dockingContext = context;
	}

	static void DrawVendor(Inventory inventory, Inventory vendor) {
		DrawCurrencies();
		GUILayout.BeginHorizontal();
		if (GUILayout.Button("Repair")) {
			// Repair and refuel cover carried and equipped items; each call takes the player's
			// inventory as its argument.
			inventory.RepairItems(inventory);
			inventory.equippedInventory.RepairItems(inventory);
		}
		if (GUILayout.Button("Refuel")) {
			inventory.Refuel(inventory);
			inventory.equippedInventory.Refuel(inventory);
		}
		GUILayout.EndHorizontal();
		foreach (Item item in vendor.Slots()) {
			if (!item || item.hidden || item.type == ItemType.Mission)
				continue;
			if (ItemButton("Buy " + item.name, item)) {
				// Buying is refused when the inventory is full, and nothing is charged.
				if (inventory.IsFull())
					StatusConsole.Write("Inventory is full");
				else
					Inventory.BuyItem(item, vendor, inventory);
			}
			GUILayout.Label(PriceLabel(item.BuyCost(), item.currencyType));
		}
		foreach (Item item in inventory.Slots()) {
			// Items with no currency cannot be sold.
			if (!item || item.hidden || item.type == ItemType.Mission || item.currencyType == CurrencyType.None)
				continue;
			if (ItemButton("Sell " + item.name, item))
				Inventory.SellItem(item, inventory, vendor);
			GUILayout.Label(PriceLabel(item.SellPrice(), item.currencyType));
		}
		// Bought-back items are priced at their sell price.
		foreach (Item item in PatternBuffer.current.inventory.Slots()) {
			if (!item)
				continue;
			if (ItemButton("Buy Back " + item.name, item))
				Inventory.BuybackItem(item, PatternBuffer.current.inventory, inventory);
			GUILayout.Label(PriceLabel(item.SellPrice(), item.currencyType));
		}
	}

	static void DrawBank(Inventory inventory, Inventory bank) {
		// Withdrawals are not checked against a full inventory here.
		foreach (Item item in bank.Slots())
			if (item && ItemButton("Withdraw " + item.name, item))
				Inventory.GiveItem(item, bank, inventory);
		foreach (Item item in inventory.Slots())
			if (item && !item.hidden && item.type != ItemType.Mission && ItemButton("Deposit " + item.name, item))
				Inventory.GiveItem(item, inventory, bank);
	}

	// The player's missions and their progress; the mission log's entries open their details.
	static void DrawObjectives(Inventory inventory) {
		if (inventory.missions.Count == 0)
			return;
		// A column 300 wide along the right edge, from 72 below the top to 72 above the bottom.
		GUILayout.BeginArea(new Rect(Screen.width - 308, 72, 300, Screen.height - 144));
		GUILayout.Label("Missions", "Header");
		foreach (Mission mission in inventory.missions) {
			if (!mission)
				continue;
			if (GUILayout.Button(mission.displayName + " (" + mission.missionState + ")"))
				SetInspectMission(mission);
			if (mission.progressString != string.Empty)
				GUILayout.Label(mission.progressString, "Document");
			MissionTimer timer = mission.GetComponent<MissionTimer>();
			// An expiry of 0 means the mission has no timer.
			if (timer && timer.expires != 0)
				GUILayout.Label(TimeRemainingLabel(timer.expires - Time.time) + " remaining", "Document");
		}
		GUILayout.EndArea();
	}

	static void DrawRewards(Mission mission) {
		if (mission.rewardCurrencyAmount > 0)
			GUILayout.Label("Reward: " + PriceLabel(mission.rewardCurrencyAmount, mission.rewardCurrencyType));
		if (!mission.hideRewardItems && mission.rewardItems != null)
			foreach (Item item in mission.rewardItems)
				if (item)
					GUILayout.Label("Reward: " + item.name);
		// Metric rewards are paired by index, and the shorter array sets the count. Experience is
		// shown as a share: 50 reads "50% of a level's Experience".
		if (mission.rewardMetricType != null)
			for (int i = 0; i < mission.rewardMetricType.Length && i < mission.rewardMetricAmount.Length; i++)
				GUILayout.Label("Reward: " + mission.rewardMetricAmount[i] + (mission.rewardMetricType[i] == Metric.Experience ? "% of a level's Experience" : " " + mission.rewardMetricType[i]));
	}

	/// <summary>
	/// An offer is a definition or a station's copy: accepting adds a fresh copy to the player,
	/// as MissionSelector does for missions it accepts itself.
	/// </summary>
	void DrawPendingMission(int id) {
		Mission mission = GetPendingMission();
		// Falls back to the object name when the mission has no display name.
		GUILayout.Label(mission.displayName != string.Empty ? mission.displayName : mission.name, "Header");
		if (!string.IsNullOrEmpty(mission.flavorText))
			GUILayout.Label(mission.flavorText, "Document");
		if (mission.timeLimit != 0)
			GUILayout.Label("Time limit: " + TimeRemainingLabel(mission.timeLimit));
		DrawRewards(mission);
		GUILayout.BeginHorizontal();
		if (GUILayout.Button("Accept")) {
			// The offer closes before the copy is made, so it closes whether or not adding
			// succeeds.
			SetPendingMission(null);
			// Unity names a copy with "(Clone)", so the original name is restored; CanHandIn
			// matches endpoints by this name.
			Mission accepted = (Mission) Instantiate(mission);
			accepted.name = mission.name;
			// If the inventory refuses the mission item, the copy is destroyed.
			if (!Zigfrak.playerInventory.AddItem(accepted.GetItem()))
				Destroy(accepted.gameObject);
		}
		if (GUILayout.Button("Decline"))
			SetPendingMission(null);
		GUILayout.EndHorizontal();
	}

	// Missions are handed in remotely or docked at an endpoint that lists them; HandinMission
	// checks that they are complete.
	static bool CanHandIn(Mission mission) {
		if (mission.remoteHandin)
			return true;
		Dock dock = Zigfrak.playerDock;
		// Endpoints are found only while docked.
		MissionEndpoint endpoint = (dock.dockingState == DockingState.Docked && dock.targetDock) ? dock.targetDock.GetComponent<MissionEndpoint>() : null;
		if (endpoint && endpoint.missions != null)
			foreach (Mission listed in endpoint.missions)
				if (listed && listed.name == mission.name)
					return true;
		return false;
	}

	void DrawInspectMission(int id) {
		Mission mission = GetInspectMission();
		// The mission's item may be missing; it is checked wherever it is used.
		Item item = mission.GetItem();
		GUILayout.Label(mission.missionState.ToString(), "Header");
		if (!string.IsNullOrEmpty(mission.flavorText))
			GUILayout.Label(mission.flavorText, "Document");
		// The item's description is skipped when it merely repeats the flavour text.
		if (item && item.description != string.Empty && item.description != mission.flavorText)
			GUILayout.Label(item.description, "Document");
		if (mission.progressString != string.Empty)
			GUILayout.Label(mission.progressString);
		DrawRewards(mission);
		GUILayout.BeginHorizontal();
		// Autocompleting missions never show Hand In.
		if (!mission.autocomplete && CanHandIn(mission) && GUILayout.Button("Hand In")) {
			MissionEndpoint.HandinMission(mission);
			// The details close only if hand-in removed the mission from the player's list.
			if (GetInspectMission() == mission && !Zigfrak.playerInventory.missions.Contains(mission))
				SetInspectMission(null);
		}
		// Abort is offered only while the player owns the mission's item.
		if (mission.isAbortable && item && item.owner == Zigfrak.player && GUILayout.Button("Abort")) {
			mission.AbortFromInventory(Zigfrak.playerInventory);
			SetInspectMission(null);
		}
		if (GUILayout.Button("Close Mission"))
			SetInspectMission(null);
		GUILayout.EndHorizontal();
	}

	// Known templates; choosing one opens the planner through the template's own use.
	void DrawTemplates(int id) {
		Inventory templates = Zigfrak.game.playerTemplates;
		foreach (Item item in templates.Slots())
			if (item && ItemButton("Plan " + item.name, item))
				item.ConsumeFromInventory(templates);
		if (GUILayout.Button("Hide Templates"))
			Zigfrak.playerInventory.drawTemplates = false;
	}

	/// <summary>
	/// The planner for pendingTemplate at pendingTemplateQuantity. Sub-templates that must be
	/// built first are queued before it; otherwise Add checks the materials for one and the rest
	/// join the batch.
	/// </summary>
	void DrawPendingTemplate(int id) {
		Template template = pendingTemplate;
		// The template item's subItem is the product being built.
		Item item = template.TemplateItem();
		GUILayout.Label("Makes " + item.subItem.name, "Header");
		GUILayout.BeginHorizontal();
		// The button is drawn on every pass; the quantity check only stops the decrement at 1.
		if (GUILayout.Button("-") && pendingTemplateQuantity > 1) {
			pendingTemplateQuantity--;
			// SetPending rebuilds the planner's maps after each change of quantity.
			template.SetPending();
		}
		GUILayout.Label("Quantity: " + pendingTemplateQuantity);
		if (GUILayout.Button("+")) {
			pendingTemplateQuantity++;
			template.SetPending();
		}
		GUILayout.EndHorizontal();
		if (pendingTemplateOverflow.ContainsKey(template)) {
			GUILayout.Label("Item limit: " + item.subItem.itemLimit);
			if (templateLimitWarning != null)
				GUILayout.Label(templateLimitWarning);
		}
		foreach (KeyValuePair<Template, int> prereq in pendingTemplatePrereqs)
			GUILayout.Label("Builds first: " + prereq.Value + " " + prereq.Key.TemplateItem().subItem.name);
		foreach (KeyValuePair<Item, int> have in havePendingTemplateItems)
			GUILayout.Label("Uses: " + have.Value + " " + have.Key.name);
		foreach (KeyValuePair<Metric, int> metric in pendingTemplateMetrics)
			GUILayout.Label("Uses: " + metric.Value + " " + metric.Key);
		foreach (KeyValuePair<CurrencyType, int> currency in pendingTemplateCurrency)
			GUILayout.Label("Uses: " + PriceLabel(currency.Value, currency.Key));
		foreach (KeyValuePair<Item, int> missing in missingTemplateItems)
			GUILayout.Label("Missing: " + missing.Value + (missing.Key.stackSize > 1 ? " stacks of " : " ") + missing.Key.name);
		foreach (KeyValuePair<Metric, int> metric in missingMetrics)
			GUILayout.Label("Missing: " + metric.Value + " " + metric.Key);
		foreach (KeyValuePair<CurrencyType, int> currency in missingCurrency)
			GUILayout.Label("Missing: " + PriceLabel(currency.Value, currency.Key));
		GUILayout.BeginHorizontal();
		if (GUILayout.Button("Build")) {
			// With prerequisites, the whole chain is queued and the pipeline window opens.
			if (pendingTemplatePrereqs.Count != 0) {
				template.QueueRecursively(pendingTemplateQuantity);
				drawPipeline = true;
				unsetPendingTemplate = true;
			} else if (ProductionPipeline.Add(item)) {
				for (int i = 1; i < pendingTemplateQuantity; i++)
					ProductionPipeline.AddBatched(item);
				unsetPendingTemplate = true;
			}
		}
		if (GUILayout.Button("Cancel"))
			unsetPendingTemplate = true;
		GUILayout.EndHorizontal();
	}

	void DrawPipeline(int id) {
		Item current = ProductionPipeline.currentItem;
		if (current) {
			// Real time keeps counting while the game's time scale is changed or paused.
			float now = Time.realtimeSinceStartup;
			// Starting at 10 and ending at 40, at 25 the bar reads 15 of 30, half full, and turns
			// yellow.
			DrawBar(current.name + " " + TimeRemainingLabel(ProductionPipeline.endTime - now), now - ProductionPipeline.startTime, ProductionPipeline.endTime - ProductionPipeline.startTime, Zigfrak.game.red, Zigfrak.game.yellow, Zigfrak.game.green, 200);
			if (GUILayout.Button("Cancel " + current.name))
				ProductionPipeline.Remove(current);
		} else
			GUILayout.Label("Nothing in production.");
		// Iterates a copy, because Remove changes the pipeline's list.
		foreach (Item item in new List<Item>(ProductionPipeline.items))
			if (item && GUILayout.Button("Cancel " + item.name))
				ProductionPipeline.Remove(item);
		if (GUILayout.Button("Hide Pipeline"))
			drawPipeline = false;
	}

	/// <summary>
	/// The command toolbar along the bottom: a slot's button (its key, then its item) or its key
	/// uses the item as the inventory's Use does; a mini-game draws its own toolbar instead.
	/// </summary>
	public virtual void LateUpdate() {
		if (transform != Zigfrak.player || drawingAlternateToolbar || !CommandToolbar.current)
			return;
		// Slot i answers to toolbar key i; GetKeyDown fires once per press.
		for (int i = 0; i < InputManager.toolbarKeys.Count; i++)
			if (CommandToolbar.current.items[i] && Input.GetKeyDown(InputManager.toolbarKeys[i]))
				UseItem(CommandToolbar.current.items[i], Zigfrak.playerInventory);
	}

	static void DrawToolbar() {
		GUILayout.BeginArea(new Rect(8, Screen.height - 40, Screen.width - 16, 32));
		GUILayout.BeginHorizontal();
		for (int i = 0; i < CommandToolbar.current.items.Length; i++) {
			Item item = CommandToolbar.current.items[i];
			// Trim drops the leading space when slot i has no key label.
			if (item && GUILayout.Button((InputManager.toolbarKeysAsStrings[i] + " " + item.name).Trim()))
				UseItem(item, Zigfrak.playerInventory);
		}
		GUILayout.EndHorizontal();
		GUILayout.EndArea();
	}

	// Each command with its keys, as bound in the options.
	void DrawCommands(int id) {
		// Nothing is listed when no command console exists; only the Hide button shows.
		if (CommandConsole.current)
			foreach (Item item in CommandConsole.current.slots)
				if (item)
					GUILayout.Label(LabelForCommand(item));
		if (GUILayout.Button("Hide Commands"))
			drawCommands = false;
	}

	void DrawCaptureShip(int id) {
		GUILayout.Label("Take command of " + captureShip.name + "? Your crew and cargo move over.", "Document");
		GUILayout.BeginHorizontal();
		if (GUILayout.Button("Capture")) {
			// captureShip is cleared before Capture, so the prompt closes either way.
			CombatUnit target = captureShip;
			captureShip = null;
			Zigfrak.playerUnit.Capture(target);
		}
		if (GUILayout.Button("Cancel"))
			captureShip = null;
		GUILayout.EndHorizontal();
	}

	// Leaving goes through the Exit command, which saves the slot and loads the shipyard.
	void DrawEscapeToShipyard(int id) {
		GUILayout.Label("Save and return to the shipyard?", "Document");
		GUILayout.BeginHorizontal();
		if (GUILayout.Button("Return to Shipyard")) {
			// SendMessage calls OnKeypress on the Exit item's components, as pressing its key
			// would.
			foreach (Item item in CommandConsole.current.slots)
				if (item && item.GetComponent<Exit>())
					item.SendMessage("OnKeypress");
		}
		if (GUILayout.Button("Cancel"))
			escapeToShipyard = false;
		GUILayout.EndHorizontal();
	}
}
