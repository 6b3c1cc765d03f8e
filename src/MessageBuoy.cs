/*
 * Shows a subtitle message, either once just after the object is enabled or again every interval
 * seconds. Before it writes, it checks for a mission the player must be on, for player ownership
 * and for the name of the last jump target. Tokens in message are replaced once, in Awake, before
 * any write.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MessageBuoy : MonoBehaviour
{

	public string message = "";
	public Color color = Color.white;
	public bool onLoad;
	public int interval;
	public  bool isAlert;
	public string requireJumpTargetName = "";
	public bool requirePlayer;


	Item item;
	Mission mission;


	// Initialize
	public virtual void  Awake ()
	{
		item = GetComponent<Item>();
		mission = GetComponent<Mission>();
		// Only the text present at Awake gets token substitution, so text assigned later is
		// written as is.
		message = Inventory.ReplaceTokens(message);
	}
	
	public virtual void OnEnable ()
	{
		if( onLoad ) StartCoroutine(CoroWrite() );
		else StartCoroutine(SlowUpdate() ); 
	}
	
	// Write every X seconds
	IEnumerator  SlowUpdate ()
	{
		while( true ){
			// An interval of 0 ends the loop before any write, so a buoy with onLoad off and
			// interval 0 never shows its message.
			if(interval == 0) yield break;
		
			yield return new WaitForSeconds( interval );
			Write();
		}
	}
	
	// Always wait by default so objects can Awake and Initialize
	public virtual IEnumerator  CoroWrite ()
	{
		// Waits about two frames, measured from the current frame's delta, before writing.
		yield return new WaitForSeconds( Time.deltaTime * 2.0f );
		Write();
	}
	
	public virtual void  Write ()
	{									// Require mission
		// A mission component on the buoy makes it silent unless the player is on that mission.
		if(mission && !Inventory.IsPlayerOnMission(mission)) return;
											// Require player
		if(requirePlayer)
			if(!(item && item.owner && item.owner == Zigfrak.player)) return;
				
		// require target
		bool doIt = false;
		// An empty name means no target rule; otherwise the position manager's last target must
		// have exactly this name.
		if( requireJumpTargetName != "" ) 
		{
			if( requireJumpTargetName == Zigfrak.game.positionManager.lastTarget.name ) doIt = true;
			else doIt = false;
		} else doIt = true; 
		
		if( doIt )
		{
			// The alert flag is set on the console before the write so that this message is
			// treated as an alert.
			if( isAlert ) SubtitleConsole.isAlert = true;
			SubtitleConsole.Write( message, color );
		}
	}

	public virtual void Main()
	{
	}

}
