/*
 * Keeps a scrolling message log in a column near the right edge of the screen. Static Write
 * overloads add StatusMessage entries stamped with Time.time. Write(TextAsset) instead queues each
 * line of a text asset into a buffer, and the SlowUpdate coroutine drains it one line per delay so
 * long texts appear gradually. LateUpdate drops messages older than ttl or beyond the newest 48
 * and copies the rest into m. OnGUI draws m as a black shadow pass and then a coloured pass, with
 * item names as buttons that select the item for inspection.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;
using Hashtable = System.Collections.Hashtable;
using Boo.Lang.Runtime;
using UnityScript.Lang;

[Serializable]
public class TextConsole : MonoBehaviour
{
    /// <summary>
    /// All messages, oldest first; static so Write works without a component reference.
    /// </summary>
    public static List<StatusMessage> messages;
    /// <summary>
    /// Visible subset, rebuilt in LateUpdate and read by OnGUI.
    /// </summary>
    private static List<StatusMessage> m;
    private static List<StatusMessage> removeMessages;
    /// <summary>
    /// Lifetime in seconds of game time, so with a time scale of 0 messages stop aging.
    /// </summary>
    public int ttl = 60;
    public bool drawGUI = true;
    public GUISkin mySkin;
    public string styleName = "Console";
    private int numMessages = 48;
    public int lineWidth = 500;
    public int lowerMargin = 150;
    public int rightMargin = 550;
    /// <summary>
    /// Seconds between lines released from the buffer; 0.125 gives eight lines a second.
    /// </summary>
    public float delay = 0.125f;
    /// <summary>
    /// Lines waiting to be written; static and initialised here, so Write(TextAsset) can queue
    /// lines before any instance exists.
    /// </summary>
    private static List<String> buffer = new List<String>();

    public virtual void OnEnable()
    {
        // Starts the drain loop each time the component is enabled.
        StartCoroutine(SlowUpdate());
    }

    private IEnumerator<WaitForSeconds> SlowUpdate()
    {
        while (true)
        {
            yield return new WaitForSeconds(delay);
            _SlowUpdate();
        }
    }

    private void _SlowUpdate()
    {
        // One line per tick keeps the order: the oldest queued line is removed first and passed to
        // Write as plain white text.
        if (buffer.Count == 0) return;
        string s = buffer[0];
        buffer.RemoveAt(0);
        Write(s);
    }

    public static void Clear()
    {
        messages = new List<StatusMessage>();
        // Also discards queued lines so a cleared log is not refilled from the buffer.
        buffer.Clear();
    }
    public virtual void Awake()
    {
        m = new List<StatusMessage>();
        messages = new List<StatusMessage>();
        removeMessages = new List<StatusMessage>();
    }
    public virtual void LateUpdate()
    {
        // Cut-off stamp: with ttl 60 and Time.time 200, messages stamped at 140 or earlier are
        // removed.
        float t = Time.time - (ttl);
        m.Clear();
        StatusMessage mes = default(StatusMessage);
        // With 50 messages start is 2, so the two oldest go; under 48 messages it is negative and
        // only age prunes.
        int start = messages.Count - (numMessages);
        removeMessages.Clear();
        for (int i = 0; (i < messages.Count); i++)
        {
            mes = messages[i];
            if (i < start || (!(mes.time > t)))
                removeMessages.Add(mes);
            else
            {
                // While the GUI is hidden or a location title shows, the stamp moves forward by
                // the frame time so messages do not age unseen; the changed entry is stored back
                // on the next line.
                if (Zigfrak.hideGUI || LocationText.current) mes.time = mes.time + Time.deltaTime;
                messages[i] = mes;
                m.Add(mes);
            }
        }
        foreach( StatusMessage e in removeMessages ) messages.Remove(e);
    }

    public virtual float AlphaForMessageTime(float mtime)
    {
        // Full alpha until one second before expiry, then linear to 0: with ttl 60 and mtime 10,
        // alpha is 0.5 at 69.5 and 0 at 70. Callers multiply by 0.875, so lines never draw fully
        // opaque.
        float alpha = Time.time - (mtime + ttl - 1);
        alpha = 1 - Mathf.Clamp(alpha, 0, 1);
        return alpha;
    }
    public new virtual void OnGUI()
    {
        if (InventoryUI.captureShip || InventoryUI.escapeToShipyard) return;
        if (LocationText.current) return;
        if (Zigfrak.game == null) return;
        if (Zigfrak.game.cameraController.cameraMode == CameraMode.Cinema) return;
        if (!Zigfrak.player) return;
        if (Zigfrak.hideGUI) return;
        if (!(drawGUI)) return;
        if (m == null) return;
        GUI.skin = mySkin;
        // The column starts rightMargin pixels from the right edge (550 by default), is lineWidth
        // wide and ends lowerMargin pixels above the bottom; this shadow pass sits one pixel lower
        // than the coloured pass.
        GUILayout.BeginArea(new Rect((Screen.width - (rightMargin)), 1, lineWidth, (Screen.height - lowerMargin)));
        foreach (StatusMessage mess in m)
        {
            GUI.color = Color.black;
            float alpha = AlphaForMessageTime(mess.time) * 0.875f;
            GUI.color = new Color(GUI.color.r, GUI.color.g, GUI.color.b, alpha);
            GUILayout.BeginHorizontal();
            GUILayout.Label(mess.text, styleName, GUILayout.ExpandWidth(false));
            // The button form is used only while the item still exists and its name still matches
            // the name stored at write time; otherwise the stored name is shown as plain bracketed
            // text.
            if (mess.item && mess.item.name == mess.itemName)
            {
                GUI.color = Color.black;
                // Brackets are drawn at half the text's alpha.
                float alpha2 = alpha * 0.5f;
                GUI.color = new Color(GUI.color.r, GUI.color.g, GUI.color.b, alpha2);
                GUILayout.Label(" [", styleName, GUILayout.ExpandWidth(false));
                float alpha3 = AlphaForMessageTime(mess.time) * 0.875f;
                GUI.color = new Color(GUI.color.r, GUI.color.g, GUI.color.b, alpha3);
                if (GUILayout.Button(mess.item.name, styleName, GUILayout.ExpandWidth(false)))
                    Inventory.inspectItem = mess.item;
                
                float alpha4 = alpha * 0.5f;
                GUI.color = new Color(GUI.color.r, GUI.color.g, GUI.color.b, alpha4);
                GUILayout.Label("]", styleName, GUILayout.ExpandWidth(false));
            }
            else if ((!(String.IsNullOrEmpty(mess.itemName))))
                GUILayout.Label(" [" + mess.itemName + "]", styleName, GUILayout.ExpandWidth(false));
            if (mess.repeated != 0)
            {
                float alpha4 = AlphaForMessageTime(mess.time) * 0.875f;
                GUI.color = new Color(GUI.color.r, GUI.color.g, GUI.color.b, alpha4);
                // A repeated count of r is shown as x(r+1), so 2 reads "(x3)".
                GUILayout.Label(" (x" + (mess.repeated + 1) + ")", styleName, GUILayout.ExpandWidth(false));
            }
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
        }
        GUILayout.EndArea();
        GUI.color = Color.white;
        float alpha5 = 1;
        GUI.color = new Color(GUI.color.r, GUI.color.g, GUI.color.b, alpha5);
        GUILayout.BeginArea(new Rect((Screen.width - (rightMargin)), 0, lineWidth, (Screen.height - lowerMargin)));
        foreach (StatusMessage me in m)
        {
            GUI.color = me.color;
            float alpha = AlphaForMessageTime(me.time) * 0.875f;
            GUI.color = new Color(GUI.color.r, GUI.color.g, GUI.color.b, alpha);
            GUILayout.BeginHorizontal();
            GUILayout.Label(me.text, styleName, GUILayout.ExpandWidth(false));
            if (me.item && me.item.name == me.itemName)
            {
                // Brackets and name take the item's GUIColor instead of the message colour.
                GUI.color = me.item.GUIColor();
                float alpha2 = alpha * 0.5f;
                GUI.color = new Color(GUI.color.r, GUI.color.g, GUI.color.b, alpha2);
                GUILayout.Label(" [", styleName, GUILayout.ExpandWidth(false));
                float alpha3 = alpha;
                GUI.color = new Color(GUI.color.r, GUI.color.g, GUI.color.b, alpha3);
                if (GUILayout.Button(me.item.name, styleName, GUILayout.ExpandWidth(false)))
                    Inventory.inspectItem = me.item;
                
                float alpha4 = alpha * 0.5f;
                GUI.color = new Color(GUI.color.r, GUI.color.g, GUI.color.b, alpha4);
                GUILayout.Label("]", styleName, GUILayout.ExpandWidth(false));
            }
            else if ((!(String.IsNullOrEmpty(me.itemName))))
                GUILayout.Label(" [" + me.itemName + "]", styleName, GUILayout.ExpandWidth(false));
            if (me.repeated != 0)
            {
                GUI.color = Color.white;
                float alpha3 = alpha;
                GUI.color = new Color(GUI.color.r, GUI.color.g, GUI.color.b, alpha3);
                GUILayout.Label(" (x" + (me.repeated + 1) + ")", styleName, GUILayout.ExpandWidth(false));
            }
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
            GUI.color = Color.white;
            float alphaReset = 1;
            GUI.color = new Color(GUI.color.r, GUI.color.g, GUI.color.b, alphaReset);
        }
        GUI.color = Color.white;
        GUILayout.EndArea();
        // Lower depth values draw in front of GUI with higher depth.
        GUI.depth = -90;
    }
    public static new void Write(String text, Item item)
    {
        if (!(item)) return;
        Write(text, Color.white, item);
    }

    public static void Write(TextAsset textAsset)
    {
        // Lines are queued rather than written at once; a trailing newline yields a final empty
        // line that is also queued and later written.
        String text = textAsset.text;
        String[] str = Regex.Split(text, "\\n");
        int i = 0;
        while (i < str.Length)
        {
            buffer.Add(str[i]);
            i++;
        }
    }
    public static new void Write(String text)
    {
        Write(text, Color.white, null);
    }
    public static void Write(String text, Color color, Item item)
    {
        // Creates the list when called before any Awake.
        if (messages == null) messages = new List<StatusMessage>();
        // Messages about hidden items are dropped entirely; unlike SubtitleConsole, there is no
        // suppression of repeats here.
        if (item && item.hidden) return;
        StatusMessage newm = new StatusMessage(text);
        newm.time = Time.time;
        newm.color = color;
        if ((item))
        {
            newm.item = item;
            // itemName lets OnGUI detect a renamed item and still show the name after the item is
            // destroyed.
            newm.itemName = item.name;
        }
        messages.Add(newm);
    }
    public static new void Write(String text, Color color)
    {
        Write(text, color, null);
    }
    public virtual void Main() { }
}
