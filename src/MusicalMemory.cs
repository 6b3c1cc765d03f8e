/*
 * Runs a repeat-the-sequence memory game on a 3x3 grid while the owning item belongs to the
 * player. A coroutine ticking every speed seconds drives _SlowUpdate. That method plays the stored
 * sequence one note per tick, then hands the turn to the player after a one-second pause. OnGUI
 * draws the grid and appends each clicked square to playerSequence. When the player has entered as
 * many notes as the sequence holds, _SlowUpdate calls Judge, which either adds a note and advances
 * the round or clears the entry and replays the same sequence. Play halts when round reaches
 * maxRounds, and that final win adds spawnItem to the player's inventory.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;


[Serializable]
public class MusicalMemory : MonoBehaviour {

	public GUISkin mySkin;
	
	public Texture2D gridTexture;
	public Texture2D markerTexture;
	
	/// <summary>
	/// Indexed by square number 0 to 8, so it needs at least nine clips; OnGUI indexes colors the
	/// same way.
	/// </summary>
	public AudioClip[] sounds;
	
	public Color[] colors;
	
	public string computerName;
	
	public int maxRounds = 6;
	
	public Item spawnItem;
	
	/// <summary>
	/// Count of completed wins, incremented by Tally and compared with maxRounds to stop playback
	/// and to award spawnItem.
	/// </summary>
	int round;
	
	/// <summary>
	/// Grid side in pixels is 35% of screen height, and a cell is a third of it; a 1080-pixel
	/// screen gives 378 and 126. Both are recomputed each tick so a resize takes effect.
	/// </summary>
	int gridLength;
	int squareLength;
	
	bool isPlayerTurn;

	public AudioClip playerWinsSound;
	public AudioClip computerWinsSound;
	
	/// <summary>
	/// Square indices the computer plays; it only grows, by one random entry per InitializeSequence
	/// call.
	/// </summary>
	List<int> sequence = new List<int>();

	List<int> playerSequence = new List<int>();
	
	/// <summary>
	/// sequenceIndex is the next note to play and equals sequence.Count once playback is done;
	/// pressingIndex is the last square the player clicked, which shows the marker.
	/// </summary>
	int sequenceIndex;
	int pressingIndex;
	
	Item item;
	
	/// <summary>
	/// Time of the last note played or pressed; it drives the one-second pauses and the grid fade
	/// in OnGUI.
	/// </summary>
	float playTime;
	
	/// <summary>
	/// Seconds between ticks, and so also the gap between played notes.
	/// </summary>
	public float speed = 0.5F;
	
	public virtual void Awake () {
		
		item = GetComponent<Item>();
		
		gridLength = (int) (Screen.height * 0.35F);
		squareLength = (int) (gridLength / 3F);
		
	}	
	
	public virtual void OnEnable () {
		
		StartCoroutine( SlowUpdate() );
		
	}
	
	IEnumerator SlowUpdate () {
	
		while (true) {
			
			yield return new WaitForSeconds(speed);
			
			_SlowUpdate();
		
		}
		
	}
	
	void _SlowUpdate () {	

		if (!item || item.owner != Zigfrak.player)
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
			
		if (!Zigfrak.playerInventory.drawGUI)
			return;
	
		// Seeds the first note on the first tick that passes the guards above.
		if (sequence.Count == 0)
			InitializeSequence();
			
		gridLength = (int) (Screen.height * 0.35F);
		squareLength = (int) (gridLength / 3F);
	
		// Waits one second after the last press before judging, so the final note is heard and the
		// fade finishes.
		if (isPlayerTurn && sequence.Count != 0 && playerSequence.Count == sequence.Count && Time.time > playTime + 1) {
		
			isPlayerTurn = false;
			
			Judge();
			
		}
		
		// When playback is finished, the turn passes to the player a second after the last note;
		// before that the tick does nothing. After Judge resets sequenceIndex to 0 this is
		// skipped, and the replay starts on the same tick.
		if (sequenceIndex == sequence.Count) {
		
			if (Time.time >= playTime + 1) {
			
				isPlayerTurn = true;
				
			} else
				return;
			
		}
		
		if (isPlayerTurn)
			return;
		
		// After the final round no more notes are played, which ends the game.
		if (round == maxRounds)
			return;
			
		// Plays the current note and timestamps it so OnGUI can fade the grid.
		Zigfrak.game.cameraController.audio.PlayOneShot(sounds[sequence[sequenceIndex]]);
		
		playTime = Time.time;
		
		++sequenceIndex;
		
	}
	
	public virtual void InitializeSequence () {
		
		if (!item || item.owner != Zigfrak.player)
			return;
			
		playerSequence.Clear();
		
		// Integer Random.Range excludes the upper bound, so values run 0 to 8, one per grid
		// square.
		sequence.Add(UnityEngine.Random.Range(0, 9));
		
	}
	
	public virtual bool Judge () {
		bool thisWinner = true;
		
		// _SlowUpdate calls this only once playerSequence has as many entries as sequence, so
		// playerSequence[i] stays in range.
		for (int i = 0; i < sequence.Count; ++i) {
			
			if (playerSequence[i] != sequence[i]) {
			
				thisWinner = false;
				
				break;
				
			}
			
		}
		
		// A win advances the round and adds a note before AnnounceWin checks round. A loss keeps
		// the sequence and rewinds playback so it is replayed.
		if (thisWinner) {
			
			Tally();
			
			AnnounceWin();
			
		} else {
			
			AnnounceLoss();
			
			playerSequence.Clear();
			
			sequenceIndex = 0;
		}
		
		return thisWinner;
		
	}
	
	/// <summary>
	/// Appends one note and rewinds playback; InitializeSequence also clears the player's entries.
	/// </summary>
	public virtual void Reset () {
		
		InitializeSequence();
		
		sequenceIndex = 0;
			
	}
	
	public virtual void Tally () {
		
		round = round + 1;
		
		Reset();
		
	}
	
	public virtual void OnGUI () {
		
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
	
		GUILayout.BeginArea(new Rect(0, 0, Screen.width, Screen.height));
	
		GUILayout.Space(25);
	
		GUILayout.BeginHorizontal();
		
			GUILayout.FlexibleSpace();
			
			// round counts wins, so adding one makes the label start at 1.
			GUILayout.Label("Round: " + (round + 1) );
			
			GUILayout.FlexibleSpace();
			
		GUILayout.EndHorizontal();
	
		if (isPlayerTurn) {
		
			GUILayout.BeginHorizontal();
				
				GUILayout.FlexibleSpace();
				
				GUI.color = Zigfrak.game.green;
				
				GUILayout.Label("Turn: " + Zigfrak.playerName);
				
				GUI.color = Color.white;
				
				GUILayout.FlexibleSpace();
				
			GUILayout.EndHorizontal();
		
		} else {
			
			GUILayout.BeginHorizontal();
				
				GUILayout.FlexibleSpace();
				
				GUI.color = Zigfrak.game.yellow;
				
				GUILayout.Label("Turn: " + computerName);
				
				GUI.color = Color.white;
				
				GUILayout.FlexibleSpace();
				
			GUILayout.EndHorizontal();
		}
		
		GUILayout.FlexibleSpace();
		
		
		
		GUILayout.EndArea();
		
		
			
			// The grid is centred on screen, and each cell below is offset from the same corner by
			// whole cell widths.
			GUI.DrawTexture(new Rect(Screen.width * 0.5f - gridLength * 0.5f, Screen.height * 0.5f - gridLength * 0.5f, gridLength, gridLength), gridTexture);
			
			int index = 0;
			
			// y runs from the bottom row up, so index 0 is bottom-left and index 8 is top-right,
			// as on a keypad.
			for (int y = 2; y >= 0; --y) {
			
				for (int x = 0; x < 3; ++x) {
					
					Rect position = new Rect(Screen.width * 0.5f - gridLength * 0.5f + x * squareLength, Screen.height * 0.5f - gridLength * 0.5f + y * squareLength, squareLength, squareLength);
					
						GUI.color = colors[index];
						
							bool pressed;
							
							Color fadingColor = GUI.color;
							// Mathf.Lerp clamps its factor, so alpha falls from 1 to 0 over the
							// second after playTime; 0.25 s after a note every square is at 0.75.
							fadingColor.a = Mathf.Clamp(Mathf.Lerp(1, 0, Time.time - playTime), 0, 1);
							GUI.color = fadingColor;
							
							if (isPlayerTurn) {
							
								pressed = false;
								
								if (pressingIndex == index) {
									
									if (GUI.Button(position, markerTexture, "Label"))
										pressed = true;						
							
								} else {
									
									if (GUI.Button(position, string.Empty, "Label"))
										pressed = true;
									
								}	
									
								// Presses beyond the sequence length are ignored, and each
								// accepted press restarts the one-second judging delay.
								if (pressed && playerSequence.Count < sequence.Count) {
								
									Zigfrak.game.cameraController.audio.PlayOneShot(sounds[index]);
									
									pressingIndex = index;
									
									playerSequence.Add(index);
									
									playTime = Time.time;
								
								}
							
							} else {
							
								// During playback this marks the square of the note just played,
								// sequence[sequenceIndex - 1].
								if (sequenceIndex != 0 && sequenceIndex <= sequence.Count && index == sequence[sequenceIndex - 1])
									GUI.Label(position, markerTexture);	
							
							}
							
							
							
							GUI.color = Color.white;
							
							
							
							++index;
				}
			
			}
			
			
			
				if (isPlayerTurn) {
					
					// Abandons the current entry and hands the turn back so the whole sequence is
					// replayed from the start.
					if (GUI.Button(new Rect(Screen.width * 0.5f - gridLength * 0.5f, Screen.height * 0.5f + gridLength * 0.5f + 12, gridLength, 64), "Repeat?")) {
					
						playerSequence.Clear();
						
						sequenceIndex = 0;
						
						isPlayerTurn = false;
					}
					
				}
	
		
		GUI.depth = -100;
	
	}

	public virtual void AnnounceLoss () {
		
		SubtitleConsole.Write("Try again!", Zigfrak.game.yellow);
		
	}
	
	public virtual void AnnounceWin () {
		
		SubtitleConsole.Write("Good job!", Zigfrak.game.green);
		
		// Tally has already incremented round, so this fires on the win that makes round equal
		// maxRounds.
		if (round == maxRounds && spawnItem) {
			
			Item spawnInstance = Item.Spawn(spawnItem.name);
				
			Zigfrak.playerInventory.AddItem(spawnInstance);
						
		}	
		
	}
	
}
