using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class CombatConsole : MonoBehaviour {
    public static List<CombatMessage> messages;
    private static List<CombatMessage> m;     //the trimmed messages
    private static List<CombatMessage> removeMessages;

    private static Transform lastTarget;
    private static string lastMessage = string.Empty;
    public static string defaultStyle = "Hit";
    public static Color defaultColor = Color.white;

	/// <summary>
	/// A message fades over the last second of this ttl, so with 1.5 it stays at full alpha for
	/// half a second.
	/// </summary>
	private float ttl = 1.5f;                       //seconds until message disappears
	public bool drawGUI = true;
	public GUISkin mySkin;

	/// <summary>
	/// Only the newest 75 messages are drawn; with 80 queued, the first 5 are dropped.
	/// </summary>
	private int numMessages = 75;                   //max messages to hold and trim from (prevent global lines messing with our combat clarity)
	/// <summary>
	/// Set once per LateUpdate so every Write in a frame stamps the same time.
	/// </summary>
	private static float time;                      //global time for performance

	public void Awake() {
	    m = new List<CombatMessage>();
	    messages = new List<CombatMessage>();
	    removeMessages = new List<CombatMessage>();
	}

	public static void Clear() {
	    messages = new List<CombatMessage>();
	}


    public void LateUpdate() {
        time = Time.realtimeSinceStartup;
        float minTime = time - ttl;
        m.Clear();

        //trim and calc
        CombatMessage message;
        // Negative when fewer than numMessages exist, so no message is cut by count.
        int firstMessage = messages.Count - numMessages;
        removeMessages.Clear();

        for(int i = 0; i < messages.Count; i++) {
            message = messages[i];
            if(i >= firstMessage && message.time > minTime) {   //minTime is to trim values too old
                // Rises from 0 to 2 over the ttl; at 0.75 s of a 1.5 s ttl it is 1.
                message.yOffset = (time - message.time) / ttl * 2;
                m.Add(message);
            }
            else removeMessages.Add(message);                   //prevents other messages from being drawn without removing them from the main list
        }

        //remove the trimmed messages
        foreach(CombatMessage removed in removeMessages) messages.Remove(removed);
    }


    public void OnGUI() {
        if(Zigfrak.hideGUI || LocationText.current != null) return;
        if(InventoryUI.escapeToShipyard) return;
        if(Zigfrak.game.cameraController.cameraMode == CameraMode.Cinema) return;
        if(!drawGUI) return;
        if(m == null) return;
        GUI.skin = mySkin;
        
        foreach(CombatMessage message in m) {
            // Goes from 0 to 1 over the first half second, fading from white to the message color.
            float timeScale = Mathf.Clamp(Time.realtimeSinceStartup - message.time, 0, 0.5f) * 2;

            Color c = Color.Lerp(Color.white, message.color, timeScale);                    //lerp white to initial color for very brief time
            c.a = AlphaForMessageTime(message.time);

            Vector3 p = message.screenPos;
            float yOffset = message.yOffset;
            Vector2 skew = message.skew;


            //always draw the numbers
            if(message.amount == 0) {

                //draw a shadow for contrast
                GUI.contentColor = Color.black;
                Color gc = GUI.contentColor;
                gc.a = c.a;
                GUI.contentColor = gc;
                // Info text is centred on a 200 px box, shifted by its skew, and drifts up by up
                // to 50 px.
                GUI.Label(new Rect(p.x-100 + 1 + skew.x, Screen.height + 1 - p.y - yOffset*25 - skew.y, 200, 200), message.text, message.style);
                GUI.contentColor = c;

                GUI.Label(new Rect(p.x-100 + skew.x, Screen.height - p.y - yOffset*25 - skew.y, 200, 200), message.text, message.style);
            }
            //draw DMG style
            else {
                // Damage numbers drift outward along their skew, up to three times the starting
                // skew at the end of life.
                float xOff = skew.x + (skew.x * yOffset);
                float yOff = skew.y + (skew.y * yOffset);
                
                //draw a shadow for contrast
                GUI.contentColor = Color.black;
                Color gc = GUI.contentColor;
                gc.a = c.a;
                GUI.contentColor = gc;
                GUI.Label(new Rect(p.x + xOff - 50 + 1, Screen.height + 1 - p.y + yOff, 100, 100), message.text, message.style);
                GUI.contentColor = c;

                GUI.Label(new Rect(p.x + xOff - 50, Screen.height - p.y + yOff, 100, 100), message.text, message.style);
            }

            GUI.contentColor = CombatConsole.defaultColor;
        }

        // Negative depth draws this GUI above components with higher depth.
        GUI.depth = -10000;
    }


    //console functions
    //-----------------
    public static void Write(string text, Transform target) {
        Write(text, CombatConsole.defaultColor, target, null);
    }

    public static void Write(string text, Color color, Transform target) {
        Write(text, color, target, null);
    }

    public static void Write(string text, Color color, Transform target, string style) {
        //return if there's nothing to write about
        if(!target) return;
        if(!Camera.main) return;
        // Only the single most recent text and target pair is remembered, so the same text is
        // allowed again once something else is written.
        if(text == lastMessage && target == lastTarget) return; //prevent dupes because enter/exit trigger calls

        //translate the world position
        Vector3 v = Camera.main.WorldToScreenPoint(target.position);

        //return if the position is offscreen
        if(v.z < 1) return;
        // Info messages are dropped off screen, while damage numbers only skip points behind the
        // camera.
        if(v.x < 0 || v.x >= Screen.width) return;
        if(v.y < 0 || v.y >= Screen.height) return;

        lastMessage = text;
        lastTarget = target;
        if(messages == null) messages = new List<CombatMessage>();


        CombatMessage message = new CombatMessage(text);
        message.time = time;
        message.color = color;
        if(!string.IsNullOrEmpty(style)) message.style = style;

        // Random vertical spread in the range -25 to 25 px keeps stacked notices apart.
        message.skew.y = 25 - (Random.value * 50);
        message.screenPos = v;

        messages.Add(message);
    }

    public static void Write(int amount, Transform target) {
        Write(amount, CombatConsole.defaultColor, target, null);
    }

    public static void Write(int amount, Color color, Transform target, string style) {
        if(!target) return;
        if(!Camera.main) return;
        if(amount == 0) return;

        //translate the world position
        Vector3 v = Camera.main.WorldToScreenPoint(target.position);

        //return if the position is behind the camera
        if(v.z < 1) return;

        if(messages == null) messages = new List<CombatMessage>();
        string t = null;
        // Positive amounts are damage and show as "-"; negative ones are healing and show as "+".
        if(amount > 0) t = "-"+TargetAcquireUI.ShortNumber(amount);
        else t = "+"+TargetAcquireUI.ShortNumber(amount * -1);

        CombatMessage message = new CombatMessage(t);
        message.amount = amount;
        message.time = time;
        message.color = color;
        if(!string.IsNullOrEmpty(style)) message.style = style;

        message.skew.x = 25 - (Random.value * 50);
        message.skew.y = 25 - (Random.value * 50);
        message.screenPos = v;

        messages.Add(message);
    }
    //-----------------

    //calc alpha between beginning and end of messages's display life
    public virtual float AlphaForMessageTime(float mtime) {
        // Alpha starts falling one second before the message expires: with ttl 1.5 it is 0.75
        // until 0.5 s, then reaches 0 at 1.5 s.
        float lifetime = time - (mtime + ttl - 1);
        lifetime = 1 - Mathf.Clamp(lifetime, 0, 1);
        return lifetime * 0.75f;
    }
}
