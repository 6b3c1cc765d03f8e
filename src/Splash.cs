/*
 * Plays a full-screen movie while the menu scene loads additively, holds the main camera's
 * FadeInOut alpha at 1, and destroys itself once the movie stops; Escape stops it only after
 * loading is done.
 */
using UnityEngine;

[System.Serializable]
public class Splash:MonoBehaviour {
	public MovieTexture texture;
	public GUISkin mySkin;
	
	private AsyncOperation async;
	private FadeInOut fader;

	// Start playing movie.
	public void Start() {
		texture.Play();
		async = Application.LoadLevelAdditiveAsync("Master Menu");
	}

	public void OnGUI() {
		GUI.skin = mySkin;
		if(texture.isPlaying) {
			GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), texture);
		}
		GUI.depth = -10000;
	}

	public void Update() {
		// Maybe take control of main camera
		if(!fader && Camera.main) fader = Camera.main.GetComponent(typeof(FadeInOut)) as FadeInOut;
		// The alpha is reapplied every frame until the movie ends.
		if(fader) fader.alpha = 1;
		
		// Enable escape
		if(async.isDone && Input.GetKeyDown(KeyCode.Escape)) texture.Stop();
			
		// Destroy self when done
		if(!texture.isPlaying) Destroy(gameObject);
	}
}
