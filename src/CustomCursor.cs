/*
 * Hides the system cursor and draws a 64-pixel texture centred on the mouse, flipping y into GUI
 * coordinates.
 */
using UnityEngine;

[System.Serializable]
public class CustomCursor : MonoBehaviour {
    public Texture cursor;

    public CustomCursor() {
    }

    public void OnGUI() {
        Screen.showCursor = false;

        GUI.Label(new Rect(Input.mousePosition.x - 32, Screen.height - Input.mousePosition.y - 32, 64, 64), cursor);
        GUI.depth = -125;
    }
}
