/*
 * When the game exists and the full-screen flash option is on, Awake and ResetStates set the
 * position manager's fader to fully opaque white.
 */
using UnityEngine;

[System.Serializable]
public class CameraFlash : MonoBehaviour {
	
	void Awake() 
	{
		ResetStates();
	}
	
	public void ResetStates()
	{
		if (Zigfrak.game && Options.fullScreenFlash)
		{
			var fader									= Zigfrak.game.positionManager.fader;
			if(fader)
				{
				fader.color								= Color.white;
				fader.alpha								= 1;
				}
		}
	}
}
