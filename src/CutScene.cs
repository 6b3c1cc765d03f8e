/*
 * Runs a timed cinematic. Update waits until the player is placed and active, then Begin
 * deactivates the player, switches the camera to cinema and may start music. OnGUI animates in the
 * title and text panel and offers a skip button. Once endTime passes, Update restores the player
 * and camera, sets the fader, grants the end item and destroys the scene. Escape or the skip
 * button ends it early by setting endTime to now.
 */
using UnityEngine;

[System.Serializable]
public class CutScene : MonoBehaviour {
    public float length = 10;
    public string text;

    public GUISkin mySkin;
    public Texture2D mask;
    public string title = string.Empty;

    public AudioClip music;
    private MusicBox musicBox;
    public Item spawnItemAtEnd;

    public bool deparent = true;

    private float startTime;
    private float endTime;


    /// <summary>
    /// Non-null from Begin until the scene finishes in Update.
    /// </summary>
    public static CutScene current;                      //accessed by player mouse container to route control

    private bool escaping;
    private bool started;


    public void ResetStates() {
        startTime = 0;
        endTime = 0;
        started = false;
        escaping = false;
    }

    public void Begin() {
        startTime = Time.time;
        endTime = startTime + length;
        current = this;
        if(deparent) transform.parent = null;

        if(Zigfrak.player) {
            Zigfrak.playerDock.SetUndocked();
            Zigfrak.player.gameObject.SetActiveRecursively(false);
        }

        if(Mission.scenario) Mission.scenario.gameObject.SetActiveRecursively(true);
        CameraModeToggler.current.SetToCinema();

        started = true;

        if(music) {
            GameObject o = new GameObject();
            o.name = "Music Box (" + this.name +")";
            musicBox = o.AddComponent<MusicBox>();
            musicBox.priority = 251;
            musicBox.clips = new AudioClip[] { music };
        }
    }

    //unity seems to store the gui.matrix % 360 degrees, so unwind rotations before setting it at the end of onGUI
    public void OnGUI() {
        if(endTime == 0) return;        //required because dialog with start 3/4 done without this

        GUI.skin = mySkin;
        Matrix4x4 startM = GUI.matrix;

        Vector2 startPivot = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);

        // Both values ease over the first half second: elapsed time is doubled and clamped to
        // 0..1. At 0.25 s the scale is 2.5 and the rotation 22.5 degrees, reaching 1 and 0 at 0.5
        // s.
        float s = Mathf.Lerp(4.0f, 1.0f, Mathf.Clamp((Time.time - startTime) * 2, 0, 1));
        float r = Mathf.Lerp(45.0f, 0, Mathf.Clamp((Time.time - startTime) * 2, 0, 1));

        GUIUtility.RotateAroundPivot(r, startPivot);
        GUIUtility.ScaleAroundPivot(new Vector2(s,s), startPivot);

        if(text != string.Empty) {
            // 40% of the screen width, kept within 400 to 700; a 1280-wide screen gives 512.
            int maskWidth = (int)Mathf.Clamp(Screen.width * 0.4f, 400, 700);

            //draw dialog mask
            GUI.DrawTexture(new Rect(Screen.width - maskWidth, 0 - Screen.height, maskWidth * 3, Screen.height * 3), mask, ScaleMode.StretchToFill, true);

            //dialog text

            //offset the text rect 1,1 px and blit black
            Rect textRect = new Rect(Screen.width - maskWidth + 50, 0, maskWidth - 100, Screen.height);
            GUI.color = Color.black;

            GUILayout.BeginArea(textRect);
            GUILayout.FlexibleSpace();
            GUILayout.Label(title,"CutsceneTitle");
            GUILayout.Label(text,"Scrolling");
            GUILayout.FlexibleSpace();
            GUILayout.EndArea();

            // The first pass draws black at the original rect. The white pass is then drawn one
            // pixel up and left, which leaves the black copy as a shadow.
            textRect.x--;
            textRect.y--;

            //reset text rect to initial and blit white
            GUI.color = Color.white;

            GUILayout.BeginArea(textRect);
            GUILayout.FlexibleSpace();
            GUILayout.Label(title, "CutsceneTitle");
            GUILayout.Label(text, "Scrolling");
            GUILayout.FlexibleSpace();
            GUILayout.EndArea();
        }

        //reset gui.matrix
        GUI.matrix = startM;

        //escape button
        if(!escaping) {
            // The matrix was restored above, so the skip button is drawn unrotated and unscaled.
            // It uses 62.5% alpha, which is put back to full afterwards.
            Color c = GUI.color;
            c.a = 0.625f;
            GUI.color = c;
            if(GUI.Button(new Rect(5, Screen.height - 30, 250, 30), "esc: skip", "Scrolling") ) {
                escaping = true;
                // Ending now lets the next Update pass endTime and finish. The one-second fade
                // branch is skipped, since endTime - 1 is already past.
                endTime = Time.time;
            }
            c.a = 1f;
            GUI.color = c;
        }
    }

    public void Update() {
        int fadeDir = -1;
        int fadeOpp = 1;


        //delay until player is dropped clear
        if(!started) {
            // Waits for a position target and an active player; Begin then deactivates that
            // player.
            if(!PositionManager.current.lastTarget) return;
            if(Zigfrak.player && Zigfrak.player.gameObject.active) Begin();
        }

        else {

            if(endTime != 0 && Time.time > endTime) {
                if(musicBox != null) musicBox.fade = true;
                Zigfrak.player.gameObject.SetActiveRecursively(true);
                Zigfrak.game.cameraController.target = Zigfrak.player;
                CameraModeToggler.current.SetToPlayer();
                LookAtTarget.Look();
                // The fader starts at full black alpha with direction -1. During the last second
                // before endTime it was given direction 1.
                Zigfrak.game.positionManager.fader.fadeDir = fadeDir;
                Zigfrak.game.positionManager.fader.alpha = 1;
                Zigfrak.game.positionManager.fader.color = Color.black;

                if(spawnItemAtEnd) {
                    Item spawned = Item.Spawn(spawnItemAtEnd.name);
                    if(!Zigfrak.playerInventory.AddItem(spawned)) spawned.Recycle();
                }

                Object.Destroy(this.gameObject);
                current = null;

            }
            else if(endTime != 0 && Time.time > endTime - 1) {
                Zigfrak.game.positionManager.fader.fadeDir = fadeOpp;
                Zigfrak.game.positionManager.fader.color = Color.black;
            }

            if(!escaping) {
                if(Input.GetKeyDown(KeyCode.Escape)) {
                    escaping = true;
                    endTime = Time.time;
                }
            }
        }
    }
}
