/*
 * Keeps the game's key bindings in static tables: positive and negative keys (each with an
 * optional alternate) per movement axis, 24 toolbar slots and per-command keys, plus display
 * labels. Start runs once on the first instance, fills defaults, overlays any values saved in
 * PlayerPrefs and then builds the toolbar labels; the order matters because LoadKeys writes into
 * toolbar slots and command names that must already exist. GetAxis turns the current key state
 * into -1, 0 or 1, and SaveKeys writes the tables back under "keybind.<table>.<name>" keys. The
 * toolbar labels only change when StringifyToolbarKeys runs again.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text.RegularExpressions;

[System.Serializable]
public class InputManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to run Start; any later instance finds it non-null and destroys
    /// its own GameObject.
    /// </summary>
    public static InputManager current;
    /// <summary>
    /// Primary key per axis that makes GetAxis return 1; negKeys holds the key for -1, and the alt
    /// tables hold a second key for each direction.
    /// </summary>
    public static Dictionary<Axis, KeyCode> keys = new Dictionary<Axis, KeyCode>();
    /// <summary>
    /// An axis missing from a table has no key there; by default only ForwardVector and
    /// HorizontalAxis have alternates.
    /// </summary>
    public static Dictionary<Axis, KeyCode> altKeys = new Dictionary<Axis, KeyCode>();
    public static Dictionary<Axis, string> positiveLabels = new Dictionary<Axis, string>();
    public static Dictionary<Axis, KeyCode> negKeys = new Dictionary<Axis, KeyCode>();
    public static Dictionary<Axis, KeyCode> negAltKeys = new Dictionary<Axis, KeyCode>();
    public static Dictionary<Axis, string> negativeLabels = new Dictionary<Axis, string>();
    /// <summary>
    /// LoadKeys, SaveKeys and StringifyToolbarKeys index 0 to 23 directly, so this list must hold
    /// exactly 24 slots; slot i is stored as keybind.toolbar.i.
    /// </summary>
    public static List<KeyCode> toolbarKeys = new List<KeyCode>();
    /// <summary>
    /// Display text matching toolbarKeys by index, empty for an unbound slot.
    /// </summary>
    public static List<string> toolbarKeysAsStrings = new List<string>();
    /// <summary>
    /// LoadKeys only restores command names already present here, so this must be filled before it
    /// runs.
    /// </summary>
    public static Dictionary<string, KeyCode> commandKeys = new Dictionary<string, KeyCode>();
    public static Dictionary<string, KeyCode> altCommandKeys = new Dictionary<string, KeyCode>();
    public static DefinedKeys pendingKeys = DefinedKeys.None;
    public static Axis pendingAxis = Axis.None;
    public static AltAxisLabel pendingAxisLabel = AltAxisLabel.None;
    public static string pendingKeysLabel;
    public static int pendingToolbarIndex;
    public static string pendingCommandName;
    public static DefinedKeys undefineKeys = DefinedKeys.None;
    public static Axis undefineAxis = Axis.None;
    public static AltAxisLabel undefineAxisLabel = AltAxisLabel.None;
    public static string undefineKeysLabel;
    public static int undefineToolbarIndex;
    public static string undefineCommandName;
    public static List<KeyCode> modifierKeys = new List<KeyCode>();
    public static List<KeyCode> mouseKeys = new List<KeyCode>();

    public void Start()
    {
        if (current) // Only one input manager, please.
        {
            Destroy(gameObject);
            return;
        }

        current = this;
        DontDestroyOnLoad(gameObject);
        DontDestroyOnLoad(this);

        // Cleared before adding because Dictionary.Add throws on a key that already exists.
        positiveLabels.Clear();
        positiveLabels.Add(Axis.ForwardVector, "Forward Thrust");
        positiveLabels.Add(Axis.SideVector, "Strafe Left");
        positiveLabels.Add(Axis.TwistAxis, "Roll Left");
        positiveLabels.Add(Axis.HorizontalAxis, "Turn Left");
        positiveLabels.Add(Axis.VerticalAxis, "Pitch Up");
        negativeLabels.Clear();
        negativeLabels.Add(Axis.ForwardVector, "Reverse Thrust");
        negativeLabels.Add(Axis.SideVector, "Strafe Right");
        negativeLabels.Add(Axis.TwistAxis, "Roll Right");
        negativeLabels.Add(Axis.HorizontalAxis, "Turn Right");
        negativeLabels.Add(Axis.VerticalAxis, "Pitch Down");

        CommandConsole.current.PopulateCommandKeys();
        // Defaults come first and saved values overwrite them; LoadKeys assigns toolbarKeys by
        // index, which needs the 24 default slots to exist already.
        SetDefaultKeys();
        LoadKeys();
        // Labels are built last so they reflect the loaded bindings.
        StringifyToolbarKeys();
    }

    /// <summary>
    /// Clears and refills the axis, toolbar, modifier and mouse tables, discarding any rebinding,
    /// then has CommandConsole refill the command keys.
    /// </summary>
    public static void SetDefaultKeys()
    {
        keys.Clear();
        keys.Add(Axis.ForwardVector, KeyCode.W);
        keys.Add(Axis.SideVector, KeyCode.A);
        keys.Add(Axis.TwistAxis, KeyCode.Z);
        keys.Add(Axis.HorizontalAxis, KeyCode.Q);
        keys.Add(Axis.VerticalAxis, KeyCode.UpArrow);

        altKeys.Clear();
        // Mouse1 is the right mouse button, so holding it also thrusts forward;
        // StringifyToolbarKeys labels it Right Click.
        altKeys.Add(Axis.ForwardVector, KeyCode.Mouse1);
        altKeys.Add(Axis.HorizontalAxis, KeyCode.LeftArrow);

        negKeys.Clear();
        negKeys.Add(Axis.ForwardVector, KeyCode.S);
        negKeys.Add(Axis.SideVector, KeyCode.D);
        negKeys.Add(Axis.TwistAxis, KeyCode.X);
        negKeys.Add(Axis.HorizontalAxis, KeyCode.E);
        negKeys.Add(Axis.VerticalAxis, KeyCode.DownArrow);

        negAltKeys.Clear();
        negAltKeys.Add(Axis.HorizontalAxis, KeyCode.RightArrow);

        toolbarKeys.Clear();
        toolbarKeys.Add(KeyCode.F1);
        toolbarKeys.Add(KeyCode.F2);
        toolbarKeys.Add(KeyCode.F3);
        toolbarKeys.Add(KeyCode.F4);
        toolbarKeys.Add(KeyCode.F5);
        toolbarKeys.Add(KeyCode.F6);
        toolbarKeys.Add(KeyCode.F7);
        toolbarKeys.Add(KeyCode.F8);
        toolbarKeys.Add(KeyCode.F9);
        toolbarKeys.Add(KeyCode.F10);
        toolbarKeys.Add(KeyCode.F11);
        toolbarKeys.Add(KeyCode.F12);
        toolbarKeys.Add(KeyCode.Alpha1);
        toolbarKeys.Add(KeyCode.Alpha2);
        toolbarKeys.Add(KeyCode.Alpha3);
        toolbarKeys.Add(KeyCode.Alpha4);
        toolbarKeys.Add(KeyCode.Alpha5);
        toolbarKeys.Add(KeyCode.Alpha6);
        toolbarKeys.Add(KeyCode.Alpha7);
        toolbarKeys.Add(KeyCode.Alpha8);
        toolbarKeys.Add(KeyCode.Alpha9);
        toolbarKeys.Add(KeyCode.Alpha0);
        toolbarKeys.Add(KeyCode.Minus);
        toolbarKeys.Add(KeyCode.Equals);

        modifierKeys.Clear();
        modifierKeys.Add(KeyCode.LeftShift);
        modifierKeys.Add(KeyCode.RightShift);
        modifierKeys.Add(KeyCode.LeftControl);
        modifierKeys.Add(KeyCode.RightControl);
        modifierKeys.Add(KeyCode.LeftAlt);
        modifierKeys.Add(KeyCode.RightAlt);
        modifierKeys.Add(KeyCode.LeftCommand);
        modifierKeys.Add(KeyCode.LeftWindows);
        modifierKeys.Add(KeyCode.RightCommand);
        modifierKeys.Add(KeyCode.RightWindows);

        mouseKeys.Clear();
        mouseKeys.Add(KeyCode.Mouse1);
        mouseKeys.Add(KeyCode.Mouse2);
        mouseKeys.Add(KeyCode.Mouse3);
        mouseKeys.Add(KeyCode.Mouse4);
        mouseKeys.Add(KeyCode.Mouse5);
        mouseKeys.Add(KeyCode.Mouse6);

        CommandConsole.current.PopulateCommandKeys();
    }

    public static float GetAxis(Axis axis)
    {
        var keycode = new KeyCode();
        // Checks run positive before negative and primary before alternate, and the first held key
        // wins, so holding W and S together returns 1 rather than cancelling to 0.
        if (keys.ContainsKey(axis))
        {
            keycode = keys[axis];
            if (Input.GetKey(keycode))
            {
                return 1;
            }
        }
        if (altKeys.ContainsKey(axis))
        {
            keycode = altKeys[axis];
            if (Input.GetKey(keycode))
            {
                return 1;
            }
        }
        if (negKeys.ContainsKey(axis))
        {
            keycode = negKeys[axis];
            if (Input.GetKey(keycode))
            {
                return -1;
            }
        }
        if (negAltKeys.ContainsKey(axis))
        {
            keycode = negAltKeys[axis];
            if (Input.GetKey(keycode))
            {
                return -1;
            }
        }
        // No bound key for this axis is held, or the axis has no bindings at all.
        return 0;
    }

    public static void LoadKeys()
    {
        // Loading is skipped entirely unless this one entry exists, leaving every table at its
        // defaults.
        if (!PlayerPrefs.HasKey("keybind.keys.ForwardVector")) return; // Precursor not found - using defaults.
        string key;
        // Walks every Axis value, not just bound ones, so a saved binding can add an axis to a
        // table that had none by default.
        foreach (Axis axis in System.Enum.GetValues(typeof(Axis)))
        {
            key = "keybind.keys." + axis;
            if (PlayerPrefs.HasKey(key))
            {
                keys[axis] = (KeyCode)PlayerPrefs.GetInt(key);
            }
            key = "keybind.altKeys." + axis;
            if (PlayerPrefs.HasKey(key))
            {
                altKeys[axis] = (KeyCode)PlayerPrefs.GetInt(key);
            }
            key = "keybind.negKeys." + axis;
            if (PlayerPrefs.HasKey(key))
            {
                negKeys[axis] = (KeyCode)PlayerPrefs.GetInt(key);
            }
            key = "keybind.negAltKeys." + axis;
            if (PlayerPrefs.HasKey(key))
            {
                negAltKeys[axis] = (KeyCode)PlayerPrefs.GetInt(key);
            }
        }
        for (var i = 0; i < 24; i++)
        {
            key = "keybind.toolbar." + i;
            // There is no HasKey check here: PlayerPrefs.GetInt returns 0 for a missing entry,
            // which casts to KeyCode.None and later shows as an empty label.
            toolbarKeys[i] = (KeyCode)PlayerPrefs.GetInt(key);
        }
        // The names are copied to a list first because assigning through the dictionary indexer
        // while enumerating its Keys would invalidate the enumerator; alternates are restored only
        // for names in commandKeys.
        foreach (string commandName in new List<string>(commandKeys.Keys))
        {
            key = "keybind.commandKeys." + commandName;
            if (PlayerPrefs.HasKey(key))
            {
                commandKeys[commandName] = (KeyCode)PlayerPrefs.GetInt(key);
            }
            key = "keybind.altCommandKeys." + commandName;
            if (PlayerPrefs.HasKey(key))
            {
                altCommandKeys[commandName] = (KeyCode)PlayerPrefs.GetInt(key);
            }
        }
    }

    public static void SaveKeys()
    {
        string key;
        // Only entries present in each table are written, stored as the KeyCode's int value to
        // match the cast back in LoadKeys.
        foreach (Axis axis in keys.Keys)
        {
            key = "keybind.keys." + axis;
            PlayerPrefs.SetInt(key, (int)keys[axis]);
        }
        foreach (Axis axis in altKeys.Keys)
        {
            key = "keybind.altKeys." + axis;
            PlayerPrefs.SetInt(key, (int)altKeys[axis]);
        }
        foreach (Axis axis in negKeys.Keys)
        {
            key = "keybind.negKeys." + axis;
            PlayerPrefs.SetInt(key, (int)negKeys[axis]);
        }
        foreach (Axis axis in negAltKeys.Keys)
        {
            key = "keybind.negAltKeys." + axis;
            PlayerPrefs.SetInt(key, (int)negAltKeys[axis]);
        }
        // All 24 slots are written, an unbound slot as 0 (KeyCode.None).
        for (var i = 0; i < 24; i++)
        {
            key = "keybind.toolbar." + i;
            PlayerPrefs.SetInt(key, (int)toolbarKeys[i]);
        }
        foreach (string commandName in commandKeys.Keys)
        {
            key = "keybind.commandKeys." + commandName;
            PlayerPrefs.SetInt(key, (int)commandKeys[commandName]);
        }
        foreach (string commandName in altCommandKeys.Keys)
        {
            key = "keybind.altCommandKeys." + commandName;
            PlayerPrefs.SetInt(key, (int)altCommandKeys[commandName]);
        }
    }

    public static void StringifyToolbarKeys()
    {
        toolbarKeysAsStrings.Clear();
        for (var i = 0; i < 24; i++)
        {
            var keyCode = toolbarKeys[i];
            // An unbound slot still gets an entry so indices stay aligned with toolbarKeys.
            if (keyCode == KeyCode.None)
            {
                toolbarKeysAsStrings.Add(string.Empty);
            }
            else
            {
                // Beautified from https://stackoverflow.com/questions/15946177/split-a-string-on-capital-letters
                var split = Regex.Replace(keyCode.ToString(), @"(\B[A-Z])", " $1");
                // The regex inserts a space before each capital that is not at the start of a
                // word, so UpArrow becomes Up Arrow and F1 stays F1; a few names are then
                // replaced, and Alpha1 (length 6) drops its first five letters to give 1.
                if (split == "Mouse1")
                    split = "Right Click";
                else if (split == "Mouse2")
                    split = "Middle Click";
                else if (split == "Minus")
                    split = "-";
                else if (split == "Equals")
                    split = "=";
                else if (split.Length > 5 && split.Substring(0, 5) == "Alpha")
                    split = split.Substring(5, split.Length - 5);

                toolbarKeysAsStrings.Add(split);
            }
        }
    }
}
