/*
 * Runs the pause menu shown while Time.timeScale is 0, unless the options, ship capture, inventory
 * or about screen is up. LateUpdate decides whether to draw and acts on the selection, and OnGUI
 * draws five buttons using the draw flag it left. A click in OnGUI only sets keyDown, which the
 * next LateUpdate handles. Choosing Main Menu sets doLoad, which starts LoadMainMenu once, and
 * from then on a loading label replaces the buttons.
 */
using UnityEngine;
using System.Collections;

public class PauseMenu : MonoBehaviour
{
	public GUISkin mySkin;

	private bool doLoad;
	private bool didLoad;

	/// <summary>
	/// The selected button, from 0 for Resume Game to 4 for Save and Quit.
	/// </summary>
	public int index			= 0;
	public bool keyDown		= false;
	private Vector3 prevMousePos;
	/// <summary>
	/// Set by keyboard navigation so a resting mouse cursor does not steal the selection back; it
	/// is cleared when the mouse moves.
	/// </summary>
	private bool ignoreMouse		= false;
	private bool draw;

	static public PauseMenu current;

	public virtual void Awake() 
	{
		current	= this;
	}

	public virtual void OnGUI() 
	{
		if(!draw)	{	return;	}
		
		if(Options.drawGUI)
		{
			return;
		}

		if(InventoryUI.captureShip)
		{
			return;
		}
		
		if(Zigfrak.playerInventory && Zigfrak.playerInventory.drawInventory)
		{
			return;
		}
		
		if(AboutScreen.current && AboutScreen.current.showAbout)
		{
			return;
		}

		int width	= 300;

		GUI.skin	= mySkin;

		
		if(doLoad || didLoad)
		{
			GUI.Label(new Rect(15, Screen.height-36, Screen.width, 36), "Loading...", "Scrolling");
		}
		else if(!doLoad && !didLoad)
		{
			GUILayout.BeginArea(new Rect(Screen.width/2 - width/2, 0, width, Screen.height));

			GUILayout.FlexibleSpace();
		
			string text	= "";
			GUIContent textC	= new GUIContent();
			
			Color col	= GUI.color;
			col.a	= (index == 0) ? 1.0f : 0.5f;
			GUI.color	= col;
			
			text	= "Resume Game";
			if(index == 0)	{	text	= ">> " + text + " <<";	}
			// The tooltip equals the button's own text, so when GUI.tooltip matches it the pointer
			// is over this button and hovering can select it.
			textC	= new GUIContent(text, text);
			if(GUILayout.Button(textC, "Menu", GUILayout.Width(width)))	{	keyDown	= true;	}
			if(!ignoreMouse && GUI.tooltip == text)	{	index	= 0;	}
			
			col	= GUI.color;
			col.a	= (index == 1) ? 1.0f : 0.5f;
			GUI.color	= col;
			
			text	= "Game Options";
			if(index == 1)	{	text	= ">> " + text + " <<";	}
			textC	= new GUIContent(text, text);
			if(GUILayout.Button(textC, "Menu", GUILayout.Width(width)))	{	keyDown	= true;	}
			if(!ignoreMouse && GUI.tooltip == text)	{	index	= 1;	}
			
			
			col	= GUI.color;
			col.a	= (index == 2) ? 1.0f : 0.5f;
			GUI.color	= col;
			
			text	= "Commands Menu";
			if(index == 2)	{	text	= ">> " + text + " <<";	}
			textC	= new GUIContent(text, text);
			if(GUILayout.Button(textC, "Menu", GUILayout.Width(width)))	{	keyDown	= true;	}
			if(!ignoreMouse && GUI.tooltip == text)	{	index	= 2;	}
			
			col	= GUI.color;
			col.a	= (index == 3) ? 1.0f : 0.5f;
			GUI.color	= col;
			
			text	= "Main Menu";
			if(index == 3)	{	text	= ">> " + text + " <<";	}
			textC	= new GUIContent(text, text);
			if(GUILayout.Button(textC, "Menu", GUILayout.Width(width)))	{	keyDown	= true;	}
			if(!ignoreMouse && GUI.tooltip == text)	{	index	= 3;	}
			
			col	= GUI.color;
			col.a	= (index == 4) ? 1.0f : 0.5f;
			GUI.color	= col;
			
			text	= "Save and Quit";
			if(index == 4)	{	text	= ">> " + text + " <<";	}
			textC	= new GUIContent(text, text);
			if(GUILayout.Button(textC, "Menu", GUILayout.Width(width)))	{	keyDown	= true;	}
			if(!ignoreMouse && GUI.tooltip == text)	{	index	= 4;	}
			
			
			GUILayout.FlexibleSpace();
	
			GUILayout.EndArea();
			
			GUI.color	= Color.white;
		}
		
		// A low GUI.depth places this menu above GUI drawn at higher depths.
		GUI.depth	= -10000;
	}

	public virtual void LateUpdate() 
	{
		if(Zigfrak.isQuitting)
		{
			return;
		}

		draw	= (Time.timeScale == 0);
		
		if(!draw)		{	return;	}
		
		if(Options.drawGUI)
		{
			return;
		}
		
		if(InventoryUI.captureShip)
		{
			return;
		}
		
		if(Zigfrak.playerInventory && Zigfrak.playerInventory.drawInventory)
		{
			return;
		}
		
		if(AboutScreen.current && AboutScreen.current.showAbout)
		{
			return;
		}
		
		if(didLoad)	{	return;	}
	
		if(doLoad)
		{
			StartCoroutine(LoadMainMenu());
		}
		else
		{
			// keyDown is read here before it is reset below, so a button click set in the previous
			// OnGUI is not lost. A Return press takes effect on the following frame.
			if(keyDown)
			{
				switch(index)
				{
					case 0:
						Zigfrak.ResumeGame();
						Options.drawGUI	= false;
						InventoryUI.drawCommands		= false;
					break;
					
					case 1:
						Options.drawGUI	= true;
					break;
					
					case 2:
						InventoryUI.drawCommands	= !InventoryUI.drawCommands;
						if(Zigfrak.playerInventory)
						{
							Zigfrak.playerInventory.drawInventory		= false;
							Zigfrak.playerInventory.drawEquipped	= false;
						}
					break;
					
					case 3:
						doLoad			= true;
						Zigfrak.hideGUI	= true;
					break;
					
					case 4:
						if(Screen.fullScreen) {	PlayerPrefs.SetInt(Zigfrak.fullscreenModeKey, 1);	}
						else					{	PlayerPrefs.SetInt(Zigfrak.fullscreenModeKey, 0);	}
						
						Application.Quit();
					break;
				}
			}
		
			keyDown	= Input.GetKeyDown(KeyCode.Return);
		
			if(ignoreMouse && Input.mousePosition != prevMousePos)
			{
				ignoreMouse	= false;
			}
			
			prevMousePos	= Input.mousePosition;
		
			if(Input.GetKeyDown(KeyCode.Escape))
			{
				ignoreMouse		= true;
				Options.drawGUI	= false;
			}
			else if(Input.GetKeyDown(KeyCode.DownArrow) || Input.GetKeyDown(KeyCode.Tab))
			{
				index++;
				ignoreMouse	= true;
			}
			else if(Input.GetKeyDown(KeyCode.UpArrow))
			{
				index--;
				ignoreMouse	= true;
			}
			
			int size	= 5;
			
			// The selection wraps: moving up from 0 gives 4, and moving down from 4 gives 0.
			if(index < 0)		{	index	+= size;	}
			else if(index >= size)	{	index	-= size;	}
		}
	}
	
	public virtual IEnumerator LoadMainMenu()
	{
		// Clearing doLoad and setting didLoad first keeps LateUpdate from starting this coroutine
		// again.
		doLoad	= false;
		didLoad	= true;
		
		SaveGame.SaveInSlot(Zigfrak.currentSlot);
		
		Zigfrak.ResumeGame();
			
		Destroy(CommandConsole.current.gameObject);
		
		Zigfrak.hideGUI	= true;
		
		PlaceboLoadingBar.Show();
		

		// Waits one frame so the loading bar can appear before the level load begins. ResumeGame
		// is called before the bar is shown, and PlaceboLoadingBar draws nothing while
		// Time.timeScale is 0.
		yield return null;
		
		// Loads scene index 0 asynchronously; the coroutine ends when the load completes.
		AsyncOperation async = Application.LoadLevelAsync(0);
		
		yield return async;
	}
	
}
