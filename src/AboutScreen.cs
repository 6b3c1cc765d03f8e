/*
 * Pages through a list of text assets in a draggable window that shows while showAbout is true.
 * current points at the last instance to wake, so other code can open it. Awake centers the
 * window, OnGUI draws it on each GUI pass, and DrawAbout lays out the close, paging and OK
 * controls.
 */
using UnityEngine;

[System.Serializable]
public class AboutScreen : MonoBehaviour
{
    private Vector2 scrollPosition;
    private int height = 320;
    private int width = 480;
    private Rect aboutRect;
    public virtual void Awake()
    {
        // The window is centered using the screen size at wake time, so later resolution changes
        // do not move it.
        aboutRect = new Rect(Screen.width/2-width/2, Screen.height/2-height/2, width, height);
        AboutScreen.current = this;
    }
    public bool showAbout = false;
    public GUISkin mySkin;
    public TextAsset[] textAssets;
    public int assetIndex = 0;
    public static AboutScreen current;
    public virtual void OnGUI()
    {
        if (showAbout)
        {
            GUI.skin = mySkin;
            GUI.color = Color.white;
            aboutRect = GUI.Window(2,aboutRect,id => DrawAbout(),"About Zigfrak");
            GUI.depth = -75;
        }
    }
    public virtual void DrawAbout()
    {
        if (GUI.Button(new Rect(0,0, 32,32), Zigfrak.game.cancelButtonTexture)) showAbout = false;
        GUILayout.Space(34);
        GUILayout.BeginHorizontal();
        if (GUILayout.Button("Prev",GUILayout.Width(75),GUILayout.Height(32)))
        {
            // The C# remainder keeps the sign, so with three pages an index of 0 becomes -1 here
            // and stays -1 until the check before the label turns it into 2.
            assetIndex--;
            scrollPosition.y = 0;
            assetIndex %= textAssets.Length;
        }
        GUILayout.FlexibleSpace();
        GUILayout.Label("Page "+(assetIndex+1)+" of "+textAssets.Length,"Document");
        GUILayout.FlexibleSpace();
        if (GUILayout.Button("Next",GUILayout.Width(75),GUILayout.Height(32)))
        {
            assetIndex++;
            scrollPosition.y = 0;
            // Next wraps forward, so with three pages index 2 becomes 3 % 3 = 0.
            assetIndex %= textAssets.Length;
        }
        GUILayout.EndHorizontal();
        // The scroll area is 72 pixels shorter than the window so it fits below the close and
        // paging controls.
        scrollPosition = GUILayout.BeginScrollView(scrollPosition,GUILayout.Width(width),GUILayout.Height(height-72));
        if (assetIndex < 0) assetIndex = textAssets.Length-1;
        GUILayout.Label(textAssets[assetIndex].text,"DocumentFixed");
        GUILayout.Space(5);
        if (GUILayout.Button("OK",GUILayout.Width(75),GUILayout.Height(32))) showAbout = false;
        GUILayout.EndScrollView();
        GUI.DragWindow(new Rect(0,0, 10000,10000));
    }
}
