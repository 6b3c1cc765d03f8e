/*
 * Keeps a scrolling on-screen log of status lines, held in static lists so any code can call the
 * Write overloads without a reference to the component. Write appends a StatusMessage to messages,
 * or bumps the repeat count of the newest one when the same text arrives twice in a row.
 * WriteBuffered instead gathers counted entries in buffer, which LateUpdate flushes through Write
 * about 1.25 seconds after the first one arrives. Each LateUpdate then drops expired or surplus
 * lines and copies the survivors into m, which OnGUI draws as a bottom-aligned column with a drop
 * shadow, a fade-out and clickable item names.
 */
using UnityEngine;
using Boo.Lang.Runtime;
using System.Collections.Generic;

[System.Serializable]
public class StatusConsole : MonoBehaviour
{
    /// <summary>
    /// Live log in arrival order, oldest first; Write appends to it and LateUpdate prunes it.
    /// </summary>
    public static List<StatusMessage> messages;
    /// <summary>
    /// Pending counted entries from WriteBuffered, matched by text plus item name, waiting for
    /// FlushBuffer.
    /// </summary>
    public static List<StatusMessage> buffer;
    /// <summary>
    /// Lines that survived the last LateUpdate pruning; OnGUI draws this list rather than messages,
    /// so a line written during a frame first shows after the next LateUpdate.
    /// </summary>
    private static List<StatusMessage> m;
    /// <summary>
    /// Scratch list reused each LateUpdate so that messages is not modified while it is being
    /// iterated.
    /// </summary>
    private static List<StatusMessage> removeMessages;
    /// <summary>
    /// Seconds a line stays visible; AlphaForMessageTime fades it out during the last of these
    /// seconds.
    /// </summary>
    public float ttl = 30.0f;
    public bool drawGUI = true;
    public GUISkin mySkin;
    /// <summary>
    /// At most this many of the newest lines are kept; LateUpdate drops the older ones.
    /// </summary>
    private int numMessages = 16;
    private int lineWidth = 600;
    /// <summary>
    /// Pixels left free below the log; OnGUI raises this to 92 while the inventory panels and
    /// target portraits are both shown.
    /// </summary>
    private int lowerMargin = 4;
    /// <summary>
    /// One-shot flag: the next new (not consolidated) message takes it, gets the warning icon and
    /// triggers the red screen flash, and the flag is cleared.
    /// </summary>
    public static bool isAlert;

    /// <summary>
    /// Lines used by Annoy, one picked at random per call.
    /// </summary>
    private static string[] annoyMessages = new string[] { 
        "Your support will help further the game's development!", 
        "Register Zigfrak, or I will release the marmosets!", 
        "Register Zigfrak, or walk the plank! Yarrrr!", 
        "Registering will make you cool! All the kids are doing it.", 
        "The first hit is free, but then you gotta pay.", 
        "Register Zigfrak and enjoy an increased level cap!", 
        "Register Zigfrak for access to additional ships and missions!", 
        "I don't always register games, but when I do, it's Zigfrak!", 
        "I'd walk a mile for a Zigfrak...", 
        "Can't tell if freeloading... or legitimately evaluating.", 
        "Not paying for Zigfrak makes polar bears cry!", 
        "You feel strangely compelled to pay for Zigfrak...", 
        "Please register Zigfrak... I'm so hungry... Think of the children...", 
        "Register Zigfrak - for great karma!", 
        "Register Zigfrak - your only hope for a future!", 
        "Registered Zigfrak for some... flogging for others!", 
        "Register Zigfrak to appease your future Xenoid overlords!", 
        "Register Zigfrak, or I will be forced to endure crippling sobriety!", 
        "I don't wanna live in a world without Zigfrak!", 
        "Register Zigfrak - help defend me against future lawsuits!", 
        "Register in the next five minutes to receive free bonus karma!", 
        "Register Zigfrak, or I will be forced to declare Martian Law!", 
        "Register Zigfrak! Marduk commands it!", 
        "Last week, five people didn't register. Their bodies were never found.", 
        "Zigfrak: For shinier, bouncier hair!", 
        "Register Zigfrak today to beat the holiday rush!", 
        "In Soviet Russia, Zigfrak register *you*!", 
        "Register Zigfrak, and gain access to high-level items!" };

    /// <summary>
    /// Text, plus the item name when an item is given, of the most recent Write call; the next call
    /// compares against it to detect repeats.
    /// </summary>
    private static string lastMessage = string.Empty;
    /// <summary>
    /// Grey used when no color is passed, and for the repeat counter in the foreground pass.
    /// </summary>
    public static Color defaultColor = new Color(0.75f, 0.75f, 0.75f);
    /// <summary>
    /// Realtime deadline at which a non-empty buffer gets flushed.
    /// </summary>
    private float bufferFlushTime;

    public static void Annoy()
    {
        // Random.Range with int arguments excludes the upper bound, so every index from 0 to
        // Length-1 can be picked.
        var annoyMessage = annoyMessages[Random.Range(0, annoyMessages.Length)];
        Write(annoyMessage, Color.cyan);
    }

    /// <summary>
    /// Replaces both lists, but m keeps its old lines until the next LateUpdate rebuilds it from
    /// the now empty messages. lastMessage is not reset, yet a repeated write after this still
    /// becomes a new line because messages is empty.
    /// </summary>
    public static void Clear()
    {
        messages = new List<StatusMessage>();
        buffer = new List<StatusMessage>();
    }

    /// <summary>
    /// Creates the shared static lists; Write and WriteBuffered also create messages and buffer on
    /// demand if they run before this.
    /// </summary>
    public virtual void Awake()
    {
        m = new List<StatusMessage>();
        messages = new List<StatusMessage>();
        buffer = new List<StatusMessage>();
        removeMessages = new List<StatusMessage>();
    }

    public virtual void LateUpdate()
    {
        // While the buffer is empty the deadline keeps sliding to 1.25 seconds ahead. The flush
        // therefore happens 1.25 seconds after the first buffered entry, and later entries in that
        // window merge into it.
        if (buffer == null || buffer.Count == 0)
        {
            bufferFlushTime = Time.realtimeSinceStartup + 1.25f;
        }
        else if (Time.realtimeSinceStartup > bufferFlushTime)
        {
            bufferFlushTime = Time.realtimeSinceStartup + 1.25f;
            FlushBuffer();
        }

        float cutoff = Time.realtimeSinceStartup - ttl;
        m.Clear();
        StatusMessage sm = new StatusMessage();
        // Number of surplus lines at the front of the list; with 20 messages and 16 allowed,
        // indices 0 to 3 are removed. A zero or negative value removes none.
        int maxOldestMessage = messages.Count - numMessages;

        removeMessages.Clear();
        for (var i = 0; i < messages.Count; i++)
        {
            sm = messages[i];
            // A line goes when it is surplus or when its timestamp is ttl or more seconds old;
            // with ttl 30, a line written at 100 is removed once realtime reaches 130.
            if (i < maxOldestMessage || sm.time <= cutoff)
            {
                removeMessages.Add(sm);
            }
            else
            {
                // While the HUD is hidden, a location caption is showing or an active cutscene
                // runs, the timestamp moves forward by the frame time so lines do not age while
                // they cannot be seen. StatusMessage is a struct, so the changed copy has to be
                // written back into messages.
                if (Zigfrak.hideGUI || LocationText.current || CutScene.current != null && CutScene.current.gameObject.active)
                    sm.time += Time.deltaTime;
                messages[i] = sm;
                m.Add(sm);
            }
        }
        // Removal waits until after the loop so the indices used above stay valid.
        foreach (StatusMessage m in removeMessages)
            messages.Remove(m);
    }

    public virtual float AlphaForMessageTime(float mtime)
    {
        // Alpha stays 1 until the last second of the line's life, then falls linearly to 0. With
        // ttl 30 and a line written at 100, alpha is 1 at 129, 0.5 at 129.5, and 0 from 130 on.
        float fadetime = Time.realtimeSinceStartup - (mtime + ttl - 1.0f);
        fadetime = 1.0f - Mathf.Clamp(fadetime, 0.0f, 1.0f);
        return fadetime;
    }

    public virtual void OnGUI()
    {
        // Only layout, repaint and mouse button events draw; each of them runs the same
        // early-return checks, so the controls built during Layout match those of the later
        // events.
        switch (Event.current.type)
        {
            case EventType.Layout:
            case EventType.Repaint:
            case EventType.MouseDown:
            case EventType.MouseUp:
                if (InventoryUI.captureShip || InventoryUI.escapeToShipyard)
                    return;

                if (LocationText.current)
                    return;

                if (Zigfrak.game.cameraController.cameraMode == CameraMode.Cinema)
                    return;

                if (!(Zigfrak.player))
                    return;

                if (Zigfrak.hideGUI)
                    return;

                if (!drawGUI)
                    return;

                // m is created in Awake; this return covers OnGUI running before that.
                if (m == null) return;

                GUI.skin = mySkin;

                // Local that shadows the field: 92 pixels clear of the panels and portraits when
                // both are showing, otherwise the configured margin.
                int lowerMargin = (InventoryUI.drewPanels && TargetAcquireUI.showPortraits) ? 92 : this.lowerMargin;

                // The first pass draws every line in black, one pixel right of and below the
                // second pass, which gives a drop shadow. The leading FlexibleSpace pushes the
                // lines to the bottom of the area.
                GUILayout.BeginArea(new Rect(5, 1, this.lineWidth, Screen.height - lowerMargin));
                GUILayout.FlexibleSpace();

                Color backColor;
                foreach (StatusMessage m in StatusConsole.m)
                {
                    GUI.color = Color.black;
                    // The shadow's opacity is 87.5% of the message's fade alpha.
                    float alpha = AlphaForMessageTime(m.time) * 0.875f;
                    backColor = GUI.color;
                    backColor.a = alpha;
                    GUI.color = backColor;

                    GUILayout.BeginHorizontal();

                    if (m.isAlert)
                    {
                        GUILayout.Label(Zigfrak.game.warningIcon, GUILayout.ExpandWidth(false));
                    }
                    GUILayout.Label(m.text, "Header", GUILayout.ExpandWidth(false));

                    // The item is drawn as a clickable name only while the referenced object still
                    // exists and still has the name recorded at write time; otherwise the stored
                    // name is printed as plain text.
                    if (m.item && m.item.name == m.itemName)
                    {
                        GUI.color = m.item.ShadowColor();
                        backColor = GUI.color;
                        backColor.a = alpha * 0.5f;
                        GUI.color = backColor;
                        GUILayout.Label(" [", "Header", GUILayout.ExpandWidth(false));
                        backColor = GUI.color;
                        backColor.a = alpha;
                        GUI.color = backColor;
                        // Clicking the name opens the item for inspection by assigning
                        // Inventory.inspectItem.
                        if (GUILayout.Button(m.item.name, "Header", GUILayout.ExpandWidth(false)))
                        {
                            Inventory.inspectItem = m.item;
                        }
                        backColor = GUI.color;
                        backColor.a = alpha * 0.5f;
                        GUI.color = backColor;
                        GUILayout.Label("]", "Header", GUILayout.ExpandWidth(false));
                    }
                    else if (!string.IsNullOrEmpty(m.itemName))
                    {
                        GUILayout.Label(" [" + m.itemName + "]", "Header", GUILayout.ExpandWidth(false));
                    }

                    // repeated counts the extra copies, so three identical writes in a row give
                    // repeated 2 and display (x3).
                    if (m.repeated != 0)
                    {
                        GUI.color = Color.black;
                        backColor = GUI.color;
                        backColor.a = alpha;
                        GUI.color = backColor;
                        GUILayout.Label(" (x" + (m.repeated + 1) + ")", "Header", GUILayout.ExpandWidth(false));
                    }

                    GUILayout.FlexibleSpace();
                    GUILayout.EndHorizontal();
                }
                GUILayout.EndArea();

                GUI.color = Color.white;
                float defaultAlpha = 1f;
                backColor = GUI.color;
                backColor.a = defaultAlpha;
                GUI.color = backColor;
                // The second pass draws the visible text at the unshifted position, on top of the
                // shadow.
                GUILayout.BeginArea(new Rect(4, 0, this.lineWidth, Screen.height - lowerMargin));
                GUILayout.FlexibleSpace();
                foreach (StatusMessage m in StatusConsole.m)
                {
                    // Over the first second after a write, or after a repeat (which refreshes
                    // time), the text blends from white to its own color; half a second in, it is
                    // halfway.
                    float fadetime = Mathf.Clamp(Time.realtimeSinceStartup - m.time, 0f, 1f);
                    GUI.color = Color.Lerp(Color.white, m.color, fadetime);
                    float alpha = AlphaForMessageTime(m.time) * 0.875f;
                    backColor = GUI.color;
                    backColor.a = alpha;
                    GUI.color = backColor;
                    GUILayout.BeginHorizontal();

                    if (m.isAlert)
                    {
                        // The warning icon is drawn in white at the line's alpha, and the text
                        // color is restored afterwards.
                        Color tempColor = GUI.color;
                        GUI.color = Color.white;
                        var defaultColorAlpha = alpha;
                        backColor = GUI.color;
                        backColor.a = defaultColorAlpha;
                        GUI.color = backColor;
                        GUILayout.Label(Zigfrak.game.warningIcon, GUILayout.ExpandWidth(false));
                        GUI.color = tempColor;
                    }
                    GUILayout.Label(m.text, "Header", GUILayout.ExpandWidth(false));

                    if (m.item && m.item.name == m.itemName)
                    {
                        // The item name uses the item's GUIColor with the same white-to-color
                        // blend.
                        GUI.color = Color.Lerp(Color.white, m.item.GUIColor(), fadetime);
                        backColor = GUI.color;
                        backColor.a = alpha * 0.5f;
                        GUI.color = backColor;
                        GUILayout.Label(" [", "Header", GUILayout.ExpandWidth(false));
                        backColor = GUI.color;
                        backColor.a = alpha;
                        GUI.color = backColor;
                        if (GUILayout.Button(m.item.name, "Header", GUILayout.ExpandWidth(false)))
                        {
                            Inventory.inspectItem = m.item;
                        }
                        backColor = GUI.color;
                        backColor.a = alpha * 0.5f;
                        GUI.color = backColor;
                        GUILayout.Label("]", "Header", GUILayout.ExpandWidth(false));
                    }
                    else if (!string.IsNullOrEmpty(m.itemName))
                    {
                        GUILayout.Label(" [" + m.itemName + "]", "Header", GUILayout.ExpandWidth(false));
                    }

                    if (m.repeated != 0)
                    {
                        GUI.color = defaultColor;
                        backColor = GUI.color;
                        backColor.a = alpha;
                        GUI.color = backColor;
                        GUILayout.Label(" (x" + (m.repeated + 1) + ")", "Header", GUILayout.ExpandWidth(false));
                    }

                    GUILayout.FlexibleSpace();
                    GUILayout.EndHorizontal();
                    // Reset to opaque white after each line so the next line's tint starts from a
                    // known color.
                    GUI.color = Color.white;
                    defaultAlpha = 1f;
                    backColor = GUI.color;
                    backColor.a = defaultAlpha;
                    GUI.color = backColor;
                }
                GUI.color = Color.white;
                GUILayout.EndArea();
                // Lower depth values draw in front of other OnGUI scripts.
                GUI.depth = -90;
                break;
        }
    }

    /// <summary>
    /// Returns without writing when item is null; Write(text) is the overload for lines without an
    /// item.
    /// </summary>
    public static void Write(string text, Item item)
    {
        if (!(item))
            return;
        Write(text, defaultColor, item);
    }

    public static void Write(string text)
    {
        Write(text, defaultColor, (Item)null);
    }

    /// <summary>
    /// Hidden items produce no line at all. A write whose text, plus item name, matches the
    /// previous call adds no line and refreshes the newest one instead.
    /// </summary>
    public static void Write(string text, Color color, Item item)
    {
        if (messages == null) messages = new List<StatusMessage>();


        if (item && item.hidden) return;

        // Don't show identical text multiple times; increment the rep counter instead
        bool consolidateMessages = false;
        if (item)
        {
            // Item writes compare on the text joined with the item name, so the same text for
            // different items is not merged.
            string itemEquivalentString = text + item.name;
            if (itemEquivalentString == lastMessage) consolidateMessages = true;

            lastMessage = itemEquivalentString;
        }
        else
        {
            if (text == lastMessage) consolidateMessages = true;

            lastMessage = text;
        }

        // If pruning has already emptied messages, a repeat still starts a fresh line.
        if (consolidateMessages && messages.Count != 0)
        {
            // Freshen existing message
            StatusMessage msg = messages[messages.Count - 1];
            // Resetting time restarts both the fade-in and the ttl countdown; the struct copy must
            // be stored back.
            msg.time = Time.realtimeSinceStartup;
            msg.repeated++;
            messages[messages.Count - 1] = msg;
        }
        else
        {
            // New message
            StatusMessage msg = new StatusMessage(text);
            msg.time = Time.realtimeSinceStartup;
            msg.color = color;
            // Takes the one-shot alert flag and flashes the screen red at full fader alpha.
            if (isAlert)
            {
                isAlert = false;
                msg.isAlert = true;
                PositionManager.current.fader.color = Zigfrak.game.red;
                PositionManager.current.fader.alpha = 1f;
            }

            if (item)
            {
                msg.item = item;
                msg.itemName = item.name;
                // Debuff items always mark the line as an alert, but without the screen flash.
                if (item.isDebuff)
                    msg.isAlert = true;
            }

            messages.Add(msg);
        }

    }

    public static void Write(string text, Color color)
    {
        Write(text, color, (Item)null);
    }

    /// <summary>
    /// Same as the overload below, with the second quantity zero.
    /// </summary>
    public static void WriteBuffered(string text, int quantity, Item item, Color color)
    {
        WriteBuffered(text, quantity, 0, item, color);
    }

    /// <summary>
    /// text is a composite format string: FlushBuffer fills {0} with the summed quantity and {1}
    /// with quantity2. Two calls with "Gained {0} ore" and quantities 3 and 4 flush as "Gained 7
    /// ore".
    /// </summary>
    public static void WriteBuffered(string text, int quantity, int quantity2, Item item, Color color)
    {
        if (buffer == null) buffer = new List<StatusMessage>();

        bool consolidateMessages = false;
        string itemEquivalentString = null;
        if (item) itemEquivalentString = text + item.name;

        for (int i = 0; i < buffer.Count; i++)
        {
            StatusMessage msg = buffer[i];

            // An entry matches on text plus item name when both the new call and the entry carry
            // an item, and on text alone otherwise.
            if (item && !string.IsNullOrEmpty(msg.itemName))
            {
                string compareString = msg.text + msg.itemName;
                consolidateMessages = compareString == itemEquivalentString;
            }
            else
                consolidateMessages = msg.text == text;

            // Only the first match takes the quantities, and its item is replaced by the one just
            // passed. The loop stops here, so consolidateMessages stays true.
            if (consolidateMessages)
            {
                msg.quantity += quantity;
                msg.quantity2 += quantity2;
                msg.item = item;
                buffer[i] = msg;
                break;
            }
        }

        // consolidateMessages holds the result of the last comparison, which is true only when the
        // loop broke on a match.
        if (!consolidateMessages)
        {
            StatusMessage msg = new StatusMessage(text);
            msg.time = Time.realtimeSinceStartup;
            msg.color = color;
            msg.quantity = quantity;
            msg.quantity2 = quantity2;

            if (item)
            {
                msg.item = item;
                msg.itemName = item.name;
            }

            buffer.Add(msg);
        }
    }

    /// <summary>
    /// Formats and writes each buffered entry in order, then empties the buffer. Write may still
    /// merge a flushed line into the previous one when the formatted text repeats.
    /// </summary>
    public static void FlushBuffer()
    {
        StatusMessage m = new StatusMessage();
        foreach (StatusMessage s in buffer)
        {
            m = s;
            Write(string.Format(m.text, m.quantity, m.quantity2), m.color, m.item);
        }
        buffer.Clear();
    }
}

[System.Serializable]
public struct StatusMessage
{
    public float time;
    public string text;
    public Color color;
    public Item item;
    public string itemName;
    public bool isAlert;
    public int quantity;
    public int quantity2;
    public int repeated;

    /// <summary>
    /// this() zeroes every field first, so time, the quantities, repeated and item start at their
    /// defaults.
    /// </summary>
    public StatusMessage(string message) : this()
    {
        text = message;
        color = Color.white;
        itemName = string.Empty;
        isAlert = false;
    }
}
