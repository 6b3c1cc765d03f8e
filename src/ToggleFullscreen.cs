/*
 * Switches between fullscreen and windowed display on each key press through Unity's
 * Screen.fullScreen.
 */
using UnityEngine;

[System.Serializable]
public class ToggleFullscreen : MonoBehaviour {
		
	// Cache ourselves:	
	private Item item;
	
	//==============================//

	public void Awake() {
		item = GetComponent<Item>();
	}
	
	public void OnKeypress() {
		Screen.fullScreen = !Screen.fullScreen;
	}
}
