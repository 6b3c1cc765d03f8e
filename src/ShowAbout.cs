/*
 * Toggles the about screen found in the scene, and unhides the GUI when opening it.
 */
using UnityEngine;

[System.Serializable]
public class ShowAbout : MonoBehaviour {
	
	//==============================//
	
	public void OnKeypress() {
		var aboutScreen = (AboutScreen)FindObjectOfType(typeof(AboutScreen));
		aboutScreen.showAbout = !aboutScreen.showAbout;
		if (aboutScreen.showAbout)
			Zigfrak.hideGUI = false;
	}
}
