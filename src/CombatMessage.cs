using UnityEngine;

[System.Serializable]
public struct CombatMessage {
    public string text;                 //what gets drawn
    public Vector3 screenPos;           //where to draw it
    public float time;                  //start time
    public Vector2 skew;                //normalized amount to skew the position
    public string style;                //which guistyle to use
    public Color color;                 //for some dim states, to alert the player of important changes to message state
    public float yOffset;               //how much the text has translated since inital draw
    /// <summary>
    /// Any nonzero value selects the drifting damage layout.
    /// </summary>
    public int amount;                  //how much damage to draw (0 draws info style)


    /// <summary>
    /// Chaining to this() zeroes the remaining fields before the defaults are set.
    /// </summary>
    public CombatMessage(string message) : this() {
        text = message;
        style = CombatConsole.defaultStyle;
        color = CombatConsole.defaultColor;
    }
}
