/*
 * Draws a centred "last chance" panel with a countdown from the item's remaining time, and a bar
 * below it. Each label is drawn twice: first in black as a shadow, then again one pixel up and
 * left.
 */
using UnityEngine;
public class LastChanceUI:MonoBehaviour{
private Item item;
void Awake(){item=this.GetComponent<Item>();}
public GUISkin mySkin;
public static string headerStyleName="Header";
public static string countdownStyleName="Countdown";
public string header="Last Chance!";
public string text="Your ship is badly damaged.\nKill or be killed!";
/// <summary>
/// The fractional part of the remaining time drives the colour, so the countdown fades from red to
/// white within each second and starts over.
/// </summary>
void OnGUI(){GUI.skin=mySkin;var screenRect=new Rect(Screen.width * 0.5f - 240,Screen.height * 0.5f - 150,480,300);GUILayout.BeginArea(screenRect);GUI.color=Color.black;GUILayout.Label(header,headerStyleName,GUILayout.ExpandWidth(true));GUILayout.Label(text,GUILayout.ExpandWidth(true));GUILayout.Label(Mathf.Floor(item.TimeToLive()).ToString(),countdownStyleName);GUILayout.EndArea();screenRect.x -= 1;screenRect.y -= 1;GUILayout.BeginArea(screenRect);var lerpColor=Color.Lerp(Color.red,Color.white,item.TimeToLive() % 1f);GUI.color=lerpColor;GUILayout.Label(header,headerStyleName,GUILayout.ExpandWidth(true));GUI.color=Color.white;GUILayout.Label(text,GUILayout.ExpandWidth(true));GUI.color=lerpColor;GUILayout.Label(Mathf.Floor(item.TimeToLive()).ToString(),countdownStyleName);GUI.color=Color.white;GUILayout.EndArea();DrawBar(item.TimeToLive(),item.timeToLive,Color.black,Zigfrak.game.red,lerpColor);}
/// <summary>
/// Below half, the bar blends color0 to color1. From half upward, it blends color1 to color2. For
/// example, a percent of 0.25 gives Lerp(color0, color1, 0.5). A bar narrower than 12 pixels is
/// kept at 12 and faded instead: 0.02 × 250 = 5 pixels gives alpha 5/12 at width 12.
/// </summary>
public static void DrawBar(float current,float total,Color color0,Color color1,Color color2){var screenRect=new Rect(Screen.width * 0.5f - 125,Screen.height * 0.5f + 75,250,24);GUI.color=Color.black;GUI.Box(screenRect,string.Empty,"Bar");var percent=(float)(current / total);if(percent >= 0.5f)GUI.color=Color.Lerp(color1,color2,(percent - 0.5f) * 2f);else GUI.color=Color.Lerp(color0,color1,percent * 2f);screenRect.width *= percent;if(screenRect.width < 12){var af=Mathf.Lerp(0,1,screenRect.width / 12f);var clr=GUI.color;clr.a=af;GUI.color=clr;screenRect.width=12;}GUI.Box(screenRect,string.Empty,"Bar");GUI.color=Color.white;}
}
