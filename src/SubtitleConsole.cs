/*
 * Shows short-lived subtitle lines centred near the bottom of the screen. Static Write overloads
 * append timestamped StatusMessage entries to a shared list and skip a message identical to the
 * one before it. Each frame LateUpdate prunes that list by age and by count and copies the
 * survivors into m. OnGUI then draws m twice, first a black shadow pass and then a coloured pass.
 * Ages are measured with Time.realtimeSinceStartup, so they keep running when the time scale
 * changes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;
using Hashtable = System.Collections.Hashtable;
using Boo.Lang.Runtime;
using UnityScript.Lang;

[Serializable]
public class SubtitleConsole : MonoBehaviour
{
    /// <summary>
    /// Every written message, oldest first; static so any code can call Write without a reference
    /// to the component.
    /// </summary>
    public static List<StatusMessage> messages;
    /// <summary>
    /// Visible messages, rebuilt by LateUpdate each frame and read by OnGUI, so drawing never walks
    /// the list being pruned.
    /// </summary>
    private static List<StatusMessage> m;
    /// <summary>
    /// Scratch list of entries to drop; removal waits until after the loop because removing while
    /// indexing would skip elements.
    /// </summary>
    private static List<StatusMessage> removeMessages;
    public float ttl = 4f;
    public bool drawGUI = true;
    public GUISkin mySkin;
    /// <summary>
    /// Cap on kept messages; only the newest 8 survive pruning.
    /// </summary>
    private int numMessages = 8;
    public int lineHeight = 30;
    /// <summary>
    /// Text of the last accepted message, with the item name appended when an item was given, used
    /// to drop immediate repeats.
    /// </summary>
    private static String lastMessage = String.Empty;
    /// <summary>
    /// Real-time moment of the next registration reminder; 0 leaves the reminder off.
    /// </summary>
    private float annoyTimer = 0;
    public static Boolean isAlert = false; // this is for fader

    public virtual void Awake()
    {
        m = new List<StatusMessage>();
        messages = new List<StatusMessage>();
        removeMessages = new List<StatusMessage>();

        // The reminder is armed only when MasterMenu.hash is empty, first firing 480 seconds after
        // this point.
        if (MasterMenu.hash == String.Empty) annoyTimer = Time.realtimeSinceStartup + 480;
    }
    public static void Clear()
    {
        // Resetting lastMessage as well lets the same text be shown again right after a clear.
        messages = new List<StatusMessage>();
        lastMessage = String.Empty;
    }
    
    public virtual void LateUpdate()
    {
        if (annoyTimer > 0 && Time.realtimeSinceStartup > annoyTimer) // remind user to register
        {
            Write("Don't forget to register Zigfrak!", Color.green);
            StatusConsole.Write("Don't forget to register Zigfrak!", Color.green);
            StatusConsole.Annoy();
            // Re-arms the reminder so it repeats every 480 seconds.
            annoyTimer = Time.realtimeSinceStartup + 480;
        }

        // Messages stamped at or before t are older than ttl: with ttl 4 and a current time of
        // 100, anything stamped at 96 or earlier is dropped.
        float t = Time.realtimeSinceStartup - (ttl);
        m.Clear();
        StatusMessage mes = default(StatusMessage);
        // Index below which entries exceed the cap: with 10 messages start is 2, so indices 0 and
        // 1 go; with fewer than 8 messages it is negative and nothing is dropped by count.
        int start = messages.Count - (numMessages);
        removeMessages.Clear();
        for (int i = 0; (i < messages.Count); i++)
        {
            mes = messages[i];
            if (i < start || (!(mes.time > t)))
                removeMessages.Add(mes);
            else
            {
                // While the GUI is hidden, a location title or target order is showing, or an
                // active cut scene runs, the stamp is pushed forward by the frame time so the
                // message does not age unseen.
                if (Zigfrak.hideGUI || LocationText.current || Time.realtimeSinceStartup < TargetAcquire.drawTargetOrderTimer || CutScene.current != null && CutScene.current.gameObject.active)
                    mes.time = mes.time + Time.deltaTime;
                // Stored back into the list so the shifted stamp is kept for later frames.
                messages[i] = mes;
                m.Add(mes);
            }
        }
        foreach( StatusMessage e in removeMessages ) messages.Remove(e);
    }

    public virtual void OnGUI()
    {
        if (Zigfrak.hideGUI || LocationText.current) return;
        if (InventoryUI.escapeToShipyard) return;
        if (Zigfrak.game.cameraController.cameraMode == CameraMode.Cinema) return;
        if (!(Time.realtimeSinceStartup >= TargetAcquire.drawTargetOrderTimer)) return;
        if (!(drawGUI)) return;
        if (m == null) return;
        GUI.skin = mySkin;
        // The flexible space pushes the lines to the bottom of an area ending 120 pixels above the
        // screen's lower edge; this first pass is offset one pixel right and down and drawn in
        // black as a shadow.
        GUILayout.BeginArea(new Rect(1, 1, Screen.width, (Screen.height - 120)));
        GUI.contentColor = Color.black;
        GUILayout.FlexibleSpace();
        
        foreach (StatusMessage mess in m)
        {
            float alpha = AlphaForMessageTime(mess.time);
            GUI.contentColor = new Color(GUI.contentColor.r, GUI.contentColor.g, GUI.contentColor.b, alpha);
            GUILayout.BeginHorizontal();
            GUILayout.FlexibleSpace();
            GUILayout.Label(mess.text, "Attention", GUILayout.Height(lineHeight), GUILayout.ExpandWidth(false));
            if (mess.item)
            {
                // The item name's shadow uses the item's ShadowColor with the same fade alpha.
                GUI.contentColor = mess.item.ShadowColor();
                float alpha2 = AlphaForMessageTime(mess.time);
                GUI.contentColor = new Color(GUI.contentColor.r, GUI.contentColor.g, GUI.contentColor.b, alpha2);
                GUILayout.Label(" [", "Attention", GUILayout.Height(lineHeight), GUILayout.ExpandWidth(false));
                GUILayout.Label(mess.item.name, "Attention", GUILayout.Height(lineHeight), GUILayout.ExpandWidth(false));
                GUILayout.Label("]", "Attention", GUILayout.Height(lineHeight), GUILayout.ExpandWidth(false));
            }
            else if ((!(String.IsNullOrEmpty(mess.itemName))))
                GUILayout.Label(" [" + mess.itemName + "]", "Attention", GUILayout.Height(lineHeight), GUILayout.ExpandWidth(false));
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
        }
        GUI.contentColor = Color.white;
        GUILayout.EndArea();

        // The second pass, at the origin, draws the readable text over the shadow.
        GUILayout.BeginArea(new Rect(0, 0, Screen.width, (Screen.height - 120)));
        GUILayout.FlexibleSpace();

        foreach (StatusMessage me in m)
        {
            // Seconds since the message was written, clamped to 0..1, so the colour blends from
            // white to the message colour over its first second.
            float t2 = Mathf.Clamp(((Time.realtimeSinceStartup) - (me.time)), 0, 1);
            GUI.contentColor = Color.Lerp(Color.white, me.color, t2);
            float alpha = AlphaForMessageTime(me.time);
            GUI.contentColor = new Color(GUI.contentColor.r, GUI.contentColor.g, GUI.contentColor.b, alpha);
            GUILayout.BeginHorizontal();
            GUILayout.FlexibleSpace();
            GUILayout.Label(me.text, "Attention", GUILayout.Height(lineHeight), GUILayout.ExpandWidth(false));
            if (me.item)
            {
                GUI.contentColor = Color.Lerp(Color.white, me.item.GUIColor(), t2);
                float alpha2 = AlphaForMessageTime(me.time);
                GUI.contentColor = new Color(GUI.contentColor.r, GUI.contentColor.g, GUI.contentColor.b, alpha2);
                GUILayout.Label(" [", "Attention", GUILayout.Height(lineHeight), GUILayout.ExpandWidth(false));
                // Only this pass makes the item name clickable; a click sets Inventory.inspectItem
                // to that item.
                if (GUILayout.Button(me.item.name, "Attention", GUILayout.Height(lineHeight), GUILayout.ExpandWidth(false)))
                    Inventory.inspectItem = me.item;
                
                GUILayout.Label("]", "Attention", GUILayout.Height(lineHeight), GUILayout.ExpandWidth(false));
            }
            else if ((!(String.IsNullOrEmpty(me.itemName))))
                GUILayout.Label(" [" + me.itemName + "]", "Attention", GUILayout.Height(lineHeight), GUILayout.ExpandWidth(false));
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
            GUI.contentColor = Color.white;
            float alpha3 = 1;
            GUI.contentColor = new Color(GUI.contentColor.r, GUI.contentColor.g, GUI.contentColor.b, alpha3);
        }
        GUI.contentColor = Color.white;
        GUILayout.EndArea();
        // Lower depth values draw in front of GUI with higher depth.
        GUI.depth = -90;
    }
    
    /// <summary>
    /// Returns without writing when the item is null or destroyed, since Unity's object truthiness
    /// treats both as false.
    /// </summary>
    public static new void Write(String text, Item item)
    {
        if (!(item)) return;
        Write(text, Color.white, item);
    }
    public static new void Write(String text)
    {
        Write(text, Color.white, null);
    }
    /// <summary>
    /// Every other overload ends here. A message equal to lastMessage is dropped, so writing the
    /// same text with the same item twice in a row keeps only the first, while a different message
    /// in between allows it again.
    /// </summary>
    public static void Write(String text, Color color, Item item)
    {
        String s;
        if (item)
        {
            s = text + " " + item.name;
            if (s == lastMessage) return;
            lastMessage = s;
        }
        else
        {
            if (text == lastMessage) return;
            lastMessage = text;
        }
        // Covers calls made before any Awake has created the list.
        if (messages == null) Clear();
        StatusMessage newm = new StatusMessage(text);
        // isAlert is a one-shot request: the next accepted message flashes PositionManager's fader
        // in its colour at full alpha, and the flag clears. A message dropped as a repeat returns
        // earlier and leaves the flag set.
        if (isAlert)
        {
            if (PositionManager.current)
            {
                PositionManager.current.fader.color = color;
                PositionManager.current.fader.alpha = 1f;
            }
            isAlert = false;
            newm.isAlert = true;
        }
        newm.time = Time.realtimeSinceStartup;
        newm.color = color;
        // The name is copied into itemName so OnGUI can still show it in brackets after the item
        // is gone.
        if ((item))
        {
            newm.item = item;
            newm.itemName = item.name;
        }
        messages.Add(newm);
    }
    public static new void Write(String text, Color color)
    {
        Write(text, color, null);
    }
    /// <summary>
    /// Fades a message out over the last second of its life: with ttl 4 and mtime 10, alpha is 1
    /// until 13, 0.5 at 13.5 and 0 from 14 on.
    /// </summary>
    public virtual float AlphaForMessageTime(float mtime)
    {
        float alpha = Time.realtimeSinceStartup - (mtime + ttl - 1);
        alpha = 1 - Mathf.Clamp(alpha, 0, 1);
        return alpha;
    }
    public virtual void Main() { }
}
