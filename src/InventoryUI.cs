using UnityEngine;

public partial class InventoryUI: MonoBehaviour{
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
