/*
 * Plays a fixed number of rock-paper-scissors rounds against a computer opponent while the owning
 * item belongs to the player. OnGUI draws the round, the scores and one button per RoshamboChoice,
 * and a click records the player's choice. After the layout area closes, the computer picks at
 * random, Judge decides the winner, Tally updates round and scores, and the Announce coroutine
 * reports the result. The buttons stay locked until Announce finishes. After the last round
 * Announce shows the totals, awards spawnItem and clears InventoryUI.drawingAlternateToolbar, a
 * flag that a periodic coroutine and inventory and mission events otherwise set.
 */
using UnityEngine;
using System.Collections;
using System;


[Serializable]
public class Roshambo : MonoBehaviour {
	
	/// <summary>
	/// Indexed by the integer value of a RoshamboChoice, so the order must match that enum; each
	/// verb is what the noun at the same index does to the noun it beats.
	/// </summary>
	public string[] nouns = new string[] { "Rock", "Scissors", "Paper" };
	
	public string[] verbs = new string[] { "Breaks", "Cuts", "Covers" };
	
	public GUISkin mySkin;
	
	/// <summary>
	/// One button image per enum value, in the order Enum.GetValues returns them.
	/// </summary>
	public Texture2D[] textures;
	
	public string computerName;
	
	public int maxRounds = 10;
	
	public Item spawnItem;
	
	/// <summary>
	/// ready gates input: it is false from Judge until Announce re-enables it, and it stays false
	/// after the last round.
	/// </summary>
	bool ready = true;
	bool played;
	
	/// <summary>
	/// Integer values of the chosen RoshamboChoice, used to index nouns and verbs.
	/// </summary>
	int playerChoice;
	int selfChoice;
	
	/// <summary>
	/// Result of the latest Judge, read by Tally and by Announce.
	/// </summary>
	RoshamboPlayer winner;
	
	int round;
	
	int humanScore;
	int selfScore;
	
	public AudioClip playerWinsSound;
	public AudioClip computerWinsSound;
	public AudioClip tieSound;
	
	Item item;
	
	public virtual void OnEnable () {
	   
		StartCoroutine( SlowUpdate() );
		
	}
	
	IEnumerator SlowUpdate () {
	
		while (true) {
			
			yield return new WaitForSeconds(1.25F);
			
			_SlowUpdate();
		
		}
		
	}
	
	void _SlowUpdate () {	

		if (!item || item.owner != Zigfrak.player)
			return;
	
		// Re-asserts the flag every 1.25 seconds for as long as the player owns the item.
		InventoryUI.drawingAlternateToolbar = true; // #hax
	
	}
	
	
	
	
	public virtual void Awake () {
		
		item = GetComponent<Item>();
	
		Zigfrak.Sub(ZigEvent.AddedItemToInventory, gameObject);
		Zigfrak.Sub(ZigEvent.AbortedMission, gameObject);
		
	}
	
	public virtual void OnEvent (RegistrarEvent @event) {
		
		if (!item || item.owner != Zigfrak.player)
			return;
		
		// Only events whose first object is this game object toggle the toolbar: on after the item
		// is added to an inventory, off when a mission is aborted.
		GameObject thisGameObject = @event.obj1;
		
		if (!thisGameObject)
			return;
			
		if (thisGameObject != gameObject)
			return;
		
		if (@event.eventName == ZigEvent.AbortedMission) {
		
			InventoryUI.drawingAlternateToolbar = false; // #hax
			
		} else if (@event.eventName == ZigEvent.AddedItemToInventory) {
			
			InventoryUI.drawingAlternateToolbar = true; // #hax
			
		}
		
		
	}
	
	public virtual RoshamboChoice ComputerChoice () {
		return ChooseRandom();
	}
	
	public virtual RoshamboChoice ChooseRandom () {
		
		// Integer Random.Range excludes 3, so this yields 0, 1 or 2.
		RoshamboChoice computerChoice = (RoshamboChoice) UnityEngine.Random.Range(0, 3);
		
		return computerChoice;
		
	}
	
	/// <summary>
	/// A lower value beats the next higher one, and the last value beats 0; this is done by
	/// shifting the last value down by the enum length. For player 2 against computer 0, player
	/// becomes -1, which is lower, so Human wins. Player 1 against computer 0 gives Computer.
	/// </summary>
	public virtual RoshamboPlayer Judge (int thisSelfChoice, int thisPlayerChoice) {
	
		// Locks input while the result is announced.
		ready = false;
		played = true;
		
		RoshamboPlayer thisWinner;
	
		if (thisSelfChoice == thisPlayerChoice)
			thisWinner = RoshamboPlayer.None;
		else {
			RoshamboChoice[] choicesArray = (RoshamboChoice[]) Enum.GetValues(typeof(RoshamboChoice));
			int lengthOfChoices = choicesArray.Length;
			int index_end = lengthOfChoices - 1;
			
			if (thisPlayerChoice == index_end && thisSelfChoice == 0) 
				thisPlayerChoice -= lengthOfChoices;
			else if (thisSelfChoice == index_end && thisPlayerChoice == 0)  
				thisSelfChoice -= lengthOfChoices;
		
			if (thisPlayerChoice < thisSelfChoice)
				thisWinner = RoshamboPlayer.Human;
			else
				thisWinner = RoshamboPlayer.Computer;
		}
			
		return thisWinner;
	
	}
	
	public virtual void Tally () {
		
		// round is capped at maxRounds, which Announce compares against to end the match; ties add
		// to neither score.
		if (round < maxRounds)
			++round;
			
		if (winner == RoshamboPlayer.Human)
			++humanScore;
		else if (winner == RoshamboPlayer.Computer)
			++selfScore;
		
	}
	
	public virtual void OnGUI() {

		if (!item || item.owner != Zigfrak.player)
			return;

		
		if (Time.timeScale == 0)
			return;
			
		if (LocationText.current)
			return;
			
		if (!PositionManager.madeFirstJump || PositionManager.current.WasRecentlyJumping())
			return;
			
		if (Zigfrak.hideGUI)
			return;
			
		if (UnitPrespawner.refilling)
			return;
			
		if (!Zigfrak.game)
			return;
			
		if (!Zigfrak.playerInventory.drawGUI || !mySkin)
			return;
			
		GUI.skin = mySkin;
	
		bool playedExternal = false;
		
		GUILayout.BeginArea(new Rect(0, 0, Screen.width, Screen.height));
	
		GUILayout.Space(25);
	
		GUILayout.BeginHorizontal();
		
			GUILayout.FlexibleSpace();
		
			// Clamped so the label shows maxRounds, not one more, after the final round.
			GUILayout.Label("Round: " + Mathf.Clamp(round + 1, 0, maxRounds));
			
			GUILayout.FlexibleSpace();
			
		GUILayout.EndHorizontal();
		
		GUILayout.Space(8);
			
		GUILayout.BeginHorizontal();
		
			GUILayout.FlexibleSpace();
		
			GUILayout.Label(Zigfrak.playerName + ": " + humanScore);
			
			GUILayout.Space(8);
			
			GUILayout.Label("vs.");
			
			GUILayout.Space(8);
			
			GUILayout.Label(computerName + ": " + selfScore);
			
			GUILayout.FlexibleSpace();
			
		GUILayout.EndHorizontal();
		
		GUILayout.FlexibleSpace();
			
		GUILayout.BeginHorizontal();
		
			GUILayout.FlexibleSpace();
		
			// index walks textures in step with the enum, while the stored choice is the enum's
			// integer value.
			int index = 0;
		
			foreach (RoshamboChoice e in Enum.GetValues(typeof(RoshamboChoice))) {
	
				if (ready) {
	
					if (GUILayout.Button(textures[index], GUILayout.Width(64), GUILayout.Height(64))) {
						playerChoice = (int) e;
						playedExternal = true;
					}
				} else {
				
					// When locked, the same images are drawn half-transparent as button-styled
					// labels, so the layout is unchanged but nothing is clickable.
					Color fadedColor = GUI.color;
					fadedColor.a = 0.5F;
					GUI.color = fadedColor;
					
					GUILayout.Label(textures[index], "Button", GUILayout.Width(64), GUILayout.Height(64)); 
					
					Color opaqueColor = GUI.color;
					opaqueColor.a = 1;
					GUI.color = opaqueColor;
				}
	
				++index;
			
			}
	
			GUILayout.FlexibleSpace();
		
		GUILayout.EndHorizontal();
	
		GUILayout.Space(4);
	
		GUILayout.EndArea();
	
		// The click is resolved once, after the layout area has been closed.
		if (playedExternal) {
			
			selfChoice = (int) ComputerChoice();
			
			winner = Judge(selfChoice, playerChoice);
			
			Tally();
			
			StartCoroutine( Announce() );
			
		}
	
		GUI.depth = -100;
		
	}



	
	
	/// <summary>
	/// Reveals both choices and waits 0.75 s, then names the winning noun with its verb, taken from
	/// the winner's choice. After another 0.75 s it names the winner; a tie skips the second part.
	/// </summary>
	public virtual IEnumerator Announce() {
		
		Zigfrak.game.cameraController.audio.PlayOneShot(Zigfrak.game.mouseDownBeep);
		
		string playerNoun = nouns[playerChoice];
		string selfNoun = nouns[selfChoice];
		
		SubtitleConsole.Clear();
		
		SubtitleConsole.Write(computerName + " chooses " + selfNoun + "...");
		
		SubtitleConsole.Write(Zigfrak.playerName + " chooses " + playerNoun + "...");
		
		yield return new WaitForSeconds(0.75F);
		
		if (winner == RoshamboPlayer.None) {
			
			Zigfrak.game.cameraController.audio.PlayOneShot(tieSound);
			
			SubtitleConsole.Write("Tie!", Zigfrak.game.yellow);
			
		} else {
			
			string verb = null;
			
			if (winner == RoshamboPlayer.Human) {
			
				Zigfrak.game.cameraController.audio.PlayOneShot(playerWinsSound);
				
				verb = verbs[playerChoice];
				
				SubtitleConsole.Write(playerNoun + " " + verb + " " + selfNoun + "... ", Zigfrak.game.cyan);
				
			} else {
				
				Zigfrak.game.cameraController.audio.PlayOneShot(computerWinsSound);
				
				verb = verbs[selfChoice];
				
				SubtitleConsole.Write(selfNoun + " " + verb + " " + playerNoun + "... ", Zigfrak.game.cyan);
				
			}
			
			yield return new WaitForSeconds(0.75F);
			
			if (winner == RoshamboPlayer.Human)
				SubtitleConsole.Write(Zigfrak.playerName + " wins!", Zigfrak.game.green);
			else
				SubtitleConsole.Write(computerName + " wins!", Zigfrak.game.green);
				
		}
		
		
		
		// After a pause this either ends the match at maxRounds or plays a beep and unlocks the
		// buttons for the next round.
		yield return new WaitForSeconds(1.25F);
		
		if (round == maxRounds) {
			
			SubtitleConsole.Write("Results -- " + Zigfrak.playerName + ": " + humanScore + " | " + computerName + ": " + selfScore);
		
			if (spawnItem) {
				
				Item spawnInstance = Item.Spawn(spawnItem.name);
				
				Zigfrak.playerInventory.AddItem(spawnInstance);
				
			}
			
			InventoryUI.drawingAlternateToolbar = false; // #hax
			
		} else {
		
			Zigfrak.game.cameraController.audio.PlayOneShot(Zigfrak.game.mouseOverBeep);
			
			ready = true;
		}
		
		
	}
	
}
