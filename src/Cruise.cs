using System;
using UnityEngine;
using System.Collections.Generic;

// stored as an item in inventory
// engages constant forward thrust
// disengages when forward thrust is given manually

[Serializable]
public class Cruise : MonoBehaviour {
	/// <summary>
	/// Read by VectorThrust, which holds full forward input while this is set.
	/// </summary>
	public static bool cruising = true;
	private Item item;		// the item to which this command is attached
	private float lastPressTime = -1f;
	private ControlTarget ctrl;
	private Item effect;
	private static string effectName = "Thruster Cruise Mode";
	
	public virtual void Awake () {
		item = GetComponent<Item> ();
		// Set true so the OnKeypress that follows toggles it off, leaving cruise disengaged at
		// start.
		cruising = true;
		OnKeypress ();
	}
	
	public virtual void OnKeypress () {
		// Two presses in the same frame count once, so the toggle does not undo itself.
		if (Time.time == lastPressTime)
			return;	// curse you, duplicate events
		
		if (cruising)
			Disengage ();
		else {
			item.description = "Disengage Cruise Mode.\n\nCruise mode is currently on.";
			cruising = true;
			
			if (Zigfrak.game && Zigfrak.playerInventory) {
				// add a game effect for the player so it's obvious the mode is engaged
				if (!effect || !effect.gameObject.active || effect.name != effectName) {
					List<string> cmdKeys = new List<string> ();
					string remindCopy = null;
					
					if (InputManager.commandKeys.ContainsKey (this.name) && InputManager.commandKeys[this.name] != KeyCode.None)
						cmdKeys.Add ("«"+InputManager.commandKeys[this.name]+"»");
					if (InputManager.altCommandKeys.ContainsKey (this.name) && InputManager.altCommandKeys[this.name] != KeyCode.None)
						cmdKeys.Add ("«"+InputManager.altCommandKeys[this.name]+"»");
					if (cmdKeys.Count > 0)
						remindCopy = "Press "+string.Join (" or ", cmdKeys.ToArray())+" or thrust manually to disengage.";
						
					effect = Zigfrak.game.genericEffect.ApplyEffect (Zigfrak.playerInventory, 0, effectName);
					effect.isDebuff = false;
					effect.image = item.image;
					effect.description = remindCopy;
				}
			}
		}
		
		lastPressTime = Time.time;
	}
	
	public virtual void Disengage () {
		item.description = "Engage Cruise Mode.\n\nCruise mode is currently off.";
		cruising = false;
		
		if (effect) {
			if (Zigfrak.playerInventory)
				Zigfrak.playerInventory.effects.Remove (effect);
			effect.Recycle();
			effect = null;
		}
	}
	
	public virtual void Update () {
		if (!cruising)
			return;
		
		// Any manual forward or reverse input cancels cruise.
		if (InputManager.GetAxis(Axis.ForwardVector) != 0)
			Disengage ();
	}
}
