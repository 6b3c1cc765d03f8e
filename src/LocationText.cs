/*
 * Shows a centred location caption as a singleton overlay that fades in, holds, fades out and then
 * removes itself. Awake sets the timing window and loads the GUI skin, Update letterboxes the main
 * camera while the caption is up and restores it on exit, and OnGUI draws the label with an alpha
 * derived from the same timing fields.
 */
using UnityEngine;

[System.Serializable]
public class LocationText :MonoBehaviour{
	public string text=string.Empty;
	public Vector3 screenPos;
	private float startTime;
	private float endTime;
	
	public string style="Location";
	public Color color=Color.white;
	
	private GUISkin mySkin;
	
	private float yOffset;
	
	public float fadeTime = 1.5f;
	
	public static LocationText current;
	
	public void  Awake (){
		// A second instance destroys itself, so only the first caption to arrive is shown until it
		// is gone.
		if(current!=null)Destroy(gameObject);
		else
		{
			current=this;
			
			startTime=Time.time;
			endTime=startTime+fadeTime;
			// With y = 60 the label top lands at Screen.height - 60 in OnGUI, and z = 1 keeps it
			// past the z < 0 check there.
			screenPos=new Vector3(0,60,1);
			
			if(!mySkin){
				var o = Instantiate(Resources.Load("UIElementSet/Default")) as GameObject;
				var uiSet = o.GetComponent(typeof(UIElementSet)) as UIElementSet;
				mySkin = uiSet.nameplateSkin;
				Destroy(o);
			}
		}
	}
	
	public void  Update (){
		// The caption lasts two fadeTime spans: fade-in up to endTime, then fade-out until endTime
		// + fadeTime, unless Escape ends it early.
		if(Time.time > endTime + fadeTime || Input.GetKeyDown(KeyCode.Escape))
		{
			if(!CutScene.current && Zigfrak.game.cameraController.cameraMode != CameraMode.Cinema){
				Zigfrak.game.mainCamera.rect = new Rect(0,0,1,1);
				Zigfrak.game.positionManager.fader.alpha=1;
			}
			Destroy(gameObject);
		}
		else{
			if(!CutScene.current) Zigfrak.game.mainCamera.rect = new Rect(0,0.15f,1,0.7f);
			// Before endTime this is negative; it reaches 1 when the fade-out ends.
			yOffset=(Time.time-endTime)/fadeTime;
		}
	}
	
	public void  OnGUI (){
		GUI.depth =-10000;
		if(mySkin) GUI.skin = mySkin;
		
		if(screenPos.z < 0)return;
		
		var per = 1-yOffset;
		
		GUI.color=color;
		
		Color c = GUI.color;
		if(Time.time < endTime)
		{
			// Fade-in rises from 0 at startTime to full at endTime, over fadeTime.
			float p=1 - (endTime - Time.time)/fadeTime;
			c.a= p;
		}
		else
			c.a=per;
		GUI.color = c;
		
		// Doubling keeps the text fully opaque through the first half of each fade. With fadeTime
		// 1.5, at 1.125 s past endTime per is 0.25, so alpha is 0.5.
		var a = Mathf.Clamp(GUI.color.a*2,0,1);
		
		c = GUI.color;
		c.a = a;
		GUI.color = c;
		GUI.Label (new Rect (screenPos.x, Screen.height - screenPos.y, Screen.width, 60), text, style);
		GUI.color=Color.white;
	}
}
