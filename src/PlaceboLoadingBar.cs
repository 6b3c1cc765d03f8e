/*
 * Draws an animated loading bar that survives scene loads. A newer instance replaces the old one,
 * and the static Show and Hide flip a flag without needing a reference.
 */
using UnityEngine;

public class PlaceboLoadingBar : MonoBehaviour
{
	public static PlaceboLoadingBar current;
	
	public GUISkin mySkin;

	public Texture2D loadingBar;
	public Texture2D loadingBar2;
	
	public int depth				= 0;
	
	static private bool drawing;
	static private float drawCutoff;
	
	static public void Show()	{drawing	= true;}
	static public void Hide()	{drawing	= false;}
	
	public virtual void Awake()
	{
		if(current)
		{
			Destroy(current.gameObject);
		}
		
		DontDestroyOnLoad(gameObject);
		DontDestroyOnLoad(this);
		
		current	= this;
	}

	public virtual void OnGUI()
	{
		if(Time.timeScale == 0)	{return;}
		
		// Each call while drawing pushes the cutoff a second ahead, so the bar lingers about one
		// second after Hide.
		if(drawing)	{	drawCutoff	= Time.time + 1;	}
		
		if(Time.time > drawCutoff)
		{
			return;
		}
		
		Rect rect	= new Rect(Screen.width*0.5f - 240, Screen.height - 100, 480, 16);
		
		// The two layers scroll over real time, the first cycling every 2 seconds and the second
		// every second.
		float uvDelta	= Time.realtimeSinceStartup*0.5f % 1.0f;
		Graphics.DrawTexture(rect, loadingBar, new Rect(uvDelta, 0, 1, 1), 0,0, 0,0);
		
		uvDelta	= Time.realtimeSinceStartup % 1.0f;
		Graphics.DrawTexture(rect, loadingBar2, new Rect(uvDelta, 0, 1, 1), 0,0, 0,0);
	
		GUI.depth	= this.depth;
	}
}
