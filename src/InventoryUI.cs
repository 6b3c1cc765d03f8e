using System.Collections.Generic;
using UnityEngine;

public partial class InventoryUI: MonoBehaviour{
	public static InventoryUI current;
	/// <summary>
	/// The ship whose capture prompt is open; while set, the pause menu, consoles, heading and
	/// target panels stay hidden.
	/// </summary>
	public static CombatUnit captureShip;
	public static bool escapeToShipyard;
	public static bool drawCommands;
	public static bool drawPipeline;
	public static bool drawingAlternateToolbar;
	public static bool drewPanels;
	public static bool isDragging;
	public static bool unsetPendingTemplate;
	public static EquippedContext equippedContext;
	public static DockingContext dockingContext;
	public static string numberFormat = "{0:#,0}";
	public static string activeTabStyleName = "ActiveTab";
	public static string inactiveTabStyleName = "InactiveTab";
	public static string templateLimitWarning;
	public static Vector2 pipelineScrollPosition;
	public static Vector2 pendingTemplateScrollPos;
	/// <summary>
	/// The template planner's state: Template.SetPending rebuilds every dictionary below for
	/// pendingTemplate at pendingTemplateQuantity.
	/// </summary>
	public static Template pendingTemplate;
	public static int pendingTemplateQuantity = 1;
	public static Dictionary<Template, int> pendingTemplatePrereqs = new Dictionary<Template, int>();
	public static Dictionary<Item, int> havePendingTemplateItems = new Dictionary<Item, int>();
	public static Dictionary<Item, int> missingTemplateItems = new Dictionary<Item, int>();
	public static Dictionary<Template, bool> pendingTemplateOverflow = new Dictionary<Template, bool>();
	public static Dictionary<Metric, int> pendingTemplateMetrics = new Dictionary<Metric, int>();
	public static Dictionary<Metric, int> missingMetrics = new Dictionary<Metric, int>();
	public static Dictionary<CurrencyType, int> pendingTemplateCurrency = new Dictionary<CurrencyType, int>();
	public static Dictionary<CurrencyType, int> missingCurrency = new Dictionary<CurrencyType, int>();
	// An offered mission not yet accepted, and an owned mission whose details are shown.
	static Mission pendingMission;
	static Mission inspectMission;

	public virtual void Awake() {
		current = this;
	}

	public static Mission GetPendingMission() {
		return pendingMission;
	}

	public static void SetPendingMission(Mission mission) {
		pendingMission = mission;
	}

	public static Mission GetInspectMission() {
		return inspectMission;
	}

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
		int total = Mathf.CeilToInt(seconds);
		if (total < 0) total = 0;
		if (total < 60) return total + "s";
		if (total < 3600) return (total / 60) + "m " + (total % 60) + "s";
		return (total / 3600) + "h " + (total % 3600 / 60) + "m";
	}

	/// <summary>
	/// Reports charges merged into a stack, e.g. "+25 charges of" the item; fuel is shown as time
	/// at 0.01 seconds a charge, as in Inventory.WriteItemLimitPhrase.
	/// </summary>
	public static void WriteAddedCharges(int charges, Item item) {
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
		float percent = (total > 0) ? Mathf.Clamp01(current / total) : 0;
		GUILayout.BeginHorizontal();
		GUILayout.Label(label);
		GUI.color = (percent >= 0.5f) ? Color.Lerp(color1, color2, (percent - 0.5f) * 2f) : Color.Lerp(color0, color1, percent * 2f);
		float fill = width * percent;
		if (fill < 12) {
			Color clr = GUI.color;
			clr.a = fill / 12f;
			GUI.color = clr;
			fill = 12;
		}
		GUILayout.Box(string.Empty, GUILayout.Width(fill), GUILayout.Height(24));
		GUI.color = Color.black;
		if (width - fill > 0) GUILayout.Box(string.Empty, GUILayout.Width(width - fill), GUILayout.Height(24));
		GUI.color = Color.white;
		GUILayout.EndHorizontal();
	}

	public static string LabelForCommand(Item item) {
		string result = string.Empty;
		KeyCode key = new KeyCode();
		string keyAsString = null;
			if (InputManager.commandKeys.ContainsKey(item.name)) {
				key = InputManager.commandKeys[item.name];
				// Appending an enum to a null string yields just the enum's name, e.g. "E";
				// unbound (None) leaves the string null so it counts as missing below.
				if (key!=KeyCode.None) keyAsString += key;
			}
			string altKeyAsString = null;
			if (InputManager.altCommandKeys.ContainsKey(item.name)) {
				key = InputManager.altCommandKeys[item.name];
				if (key!=KeyCode.None) altKeyAsString += key;
			}
		// Brackets appear only when at least one key is bound.
		if (!string.IsNullOrEmpty(keyAsString)&&!string.IsNullOrEmpty(altKeyAsString)) result = item.name+" ("+keyAsString+"/"+altKeyAsString + ")";
		else if (!string.IsNullOrEmpty(keyAsString)) result = item.name+" ("+keyAsString + ")";
		else if (!string.IsNullOrEmpty(altKeyAsString)) result = item.name+" ("+altKeyAsString + ")";
		else result = item.name;

		return result;
	}
}
