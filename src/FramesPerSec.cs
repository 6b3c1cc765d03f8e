/*
 * Shows a frame rate in a GUIText by averaging timeScale/deltaTime over each updateInterval and
 * rounding; the first instance is kept in current across scene loads, and any later copy destroys
 * its own object.
 */
using UnityEngine;
[System.Serializable]
public class FramesPerSec : MonoBehaviour {
	public 	float updateInterval = 0.5f;
	float accum;
	int frames;
	float timeleft;
	public static FramesPerSec current;
	public void Start () {
		if (current) {
			Destroy(gameObject);
		} else {
			current = this;
			if (!guiText) {
				print ("FramesPerSecond needs a GUIText component!");
				enabled = false;
				return;
			}
			timeleft = updateInterval;
			DontDestroyOnLoad(this);
		}
	}
	public void Update () {
		timeleft -= Time.deltaTime;
		accum += Time.timeScale/Time.deltaTime;
		++frames;
		if( timeleft <= 0.0f ) {
			guiText.text = "" + Mathf.Round(accum/frames);
			timeleft = updateInterval;
			accum = 0.0f;
			frames = 0;
		}
	}
}
