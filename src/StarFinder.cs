/*
 * Runs a minesweeper-style grid minigame while its item belongs to the player. A coroutine calls
 * _SlowUpdate every speed seconds. That call sizes the grid from the screen height and builds a
 * board whenever sequence is empty. Once the turn passes to the computer, it judges the board and
 * announces a win or loss. OnGUI draws the board and routes clicks to Uncover, which marks
 * squares, flood-fills empty areas and gives the turn to the computer when a star is uncovered or
 * no squares remain. Clearing sequence after a result makes the next slow update start a fresh
 * board.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class StarFinder : MonoBehaviour {
	public GUISkin mySkin;
	public static string buttonStyle = "Digital";
	public string computerName;
	private int turn = 0;

	public Item spawnItem;
	public int difficulty = 3;
	private int gridLength = 0;
	private int squareHeight = 0;
	private int squareWidth = 0;
	private StarFinderPlayer player;
	private StarFinderMarker markerMode = StarFinderMarker.Uncover;

	public AudioClip playerWinsSound;
	public AudioClip computerWinsSound;

	/// <summary>
	/// Board contents indexed [row][column]: -1 marks a star, and any other value counts the stars
	/// among its neighbours.
	/// </summary>
	private List<List<int>> sequence = new List<List<int>>();
	/// <summary>
	/// Time each square was last uncovered; OnGUI fades the square's colour in over the following
	/// second.
	/// </summary>
	private List<List<float>> sequencePressTimes = new List<List<float>>();
	private List<List<StarFinderMarker>> playerSequence = new List<List<StarFinderMarker>>();

	private Item item;

	private float playTime = 0.0f;
	public float speed = 0.5f;
	private int humanScore = 0;
	/// <summary>
	/// flags counts placed flags and is capped at numStars; squaresRemaining counts squares with no
	/// marker.
	/// </summary>
	private int flags = 0;
	private int squaresRemaining = 0;
	private int numStars = 0;

	public void Awake(){
		item = gameObject.GetComponent<Item>();
		// Grows with the square of difficulty and is truncated; difficulty 3 gives 9 × 0.204… ≈
		// 1.84, so 1 star.
		numStars = (int)(0.20408164f * (difficulty * difficulty * 1f));
	}

	public void OnEnable(){
		StartCoroutine(SlowUpdate());
	}

	private IEnumerator SlowUpdate() {
	    while (true) {
	        yield return new WaitForSeconds(speed);
			_SlowUpdate();
	    }
	}

	private void _SlowUpdate(){
		// Same gate as OnGUI apart from the time-scale and skin checks, so the board only advances
		// while it can be drawn.
		if(!item || item.owner != Zigfrak.player) return;
		if(LocationText.current) return;
		if(!PositionManager.madeFirstJump || PositionManager.current.WasRecentlyJumping()) return;
		if(Zigfrak.hideGUI) return;
		if(UnitPrespawner.refilling) return;
		if(!Zigfrak.game) return;
		if(!Zigfrak.playerInventory.drawGUI) return;

		gridLength = (int)(Screen.height * 0.4f);
		squareWidth = gridLength / difficulty;
		squareHeight = squareWidth;

		if(sequence.Count == 0)
			InitializeSequence();

		// None holds until the first board is built; InitializeSequence sets Human.
		if(player == StarFinderPlayer.None) return;

		// The computer turn only judges the board; a Continue result leaves both the board and the
		// turn as they are.
		if(player == StarFinderPlayer.Computer){
			StarFinderState result = Judge();

			turn++;

			if(result == StarFinderState.Fail || result == StarFinderState.Success){
				turn = 0;
				sequence.Clear();
				playerSequence.Clear();
				sequencePressTimes.Clear();
			}

			if(result == StarFinderState.Success){
				humanScore++;
				AnnounceWin();
			}else if(result == StarFinderState.Fail){
				AnnounceFail();
			}
		}
	}

	/// <summary>
	/// Builds a fresh board. It resets the counters, fills three difficulty × difficulty grids,
	/// places numStars stars on distinct cells, counts neighbours, pre-reveals empty areas and
	/// gives the turn to the human.
	/// </summary>
	public void InitializeSequence(){
		if(!item || item.owner != Zigfrak.player) return;

		squaresRemaining = 0;
		flags = 0;

		sequence.Clear();
		playerSequence.Clear();
		sequencePressTimes.Clear();

		var positions = new List<int>();
		int n = 0;
		int y, x, i;

		for(y = 0; y < difficulty; y++){
			var row = new List<int>();
			var row2 = new List<StarFinderMarker>();
			var row3 = new List<float>();

			for(x = 0; x < difficulty; x++){
				row.Add(0);
				row2.Add(StarFinderMarker.None);
				row3.Add(0.0f);
				positions.Add(n);

				n++;
				squaresRemaining++;
			}

			sequence.Add(row);
			playerSequence.Add(row2);
			sequencePressTimes.Add(row3);
		}

		// Removing each drawn index from positions keeps the stars on distinct cells. Index n maps
		// to row n / difficulty and column n % difficulty, so 5 on a 3-wide grid is row 1, column
		// 2.
		for(i = 0; i < numStars; i++){
			int rand = Random.Range(0, positions.Count);
			n = positions[rand];
			positions.RemoveAt(rand);

			y = n / difficulty;
			x = n % difficulty;

			sequence[y][x] = -1;
		}

		for(y = 0; y < difficulty; y++){
			for(x = 0; x < difficulty; x++){
				if(sequence[y][x] == -1){
					for(int y2 = -1; y2 <= 1; y2++){
						int y3 = y + y2;
						if(y3 < 0 || y3 >= difficulty){
							continue;
						}

						for(int x2 = -1; x2 <= 1; x2++){
							int x3 = x + x2;
							if(x3 < 0 || x3 >= difficulty){
								continue;
							}
							// Stars keep -1 while each non-star neighbour's count rises by one per
							// adjacent star.
							if(sequence[y3][x3] != -1)
								sequence[y3][x3]++;
							sequencePressTimes[y3][x3] = Time.time;
						}
					}
				}
			}
		}

		// Runs ceil(difficulty / 4) passes, so difficulty 3 gives one and difficulty 5 gives two.
		// Each pass uncovers the first zero-count unmarked square in row order, and Uncover opens
		// the empty region around it.
		for(i = 0; i < difficulty * 0.25f; i++){
			for(y = 0; y < difficulty; y++){
				bool anythingSuccessful = false;
				for(x = 0; x < difficulty; x++){
					if(sequence[y][x] == 0 && playerSequence[y][x] == StarFinderMarker.None){
						Uncover(y, x, StarFinderMarker.Uncover);
						anythingSuccessful = true;
						break;
					}
				}
				if(anythingSuccessful){
					break;
				}
			}
		}

		SubtitleConsole.Write(">> " + name + " Cyber Hacking Grid Initialized <<", Color.green);

		player = StarFinderPlayer.Human;
	}

	/// <summary>
	/// The first index selects the row of each grid and the second the column. Clicking an unmarked
	/// square sets the given marker, and clicking a flagged one removes the flag and returns.
	/// Uncovering a star passes the turn to the computer, and Judge then reports a failure.
	/// </summary>
	public void Uncover(int x, int y, StarFinderMarker mode){
		// Once every flag is placed, flag mode only accepts a flagged square, and that click
		// unflags it.
		if(markerMode == StarFinderMarker.Flag && flags == numStars && playerSequence[x][y] != StarFinderMarker.Flag){
			SubtitleConsole.Write("No more flags available. Unflag some squares and try again.");
			Zigfrak.game.cameraController.audio.PlayOneShot(Zigfrak.game.errorSound);
			return;
		}

		if(playerSequence[x][y] == StarFinderMarker.None){
			squaresRemaining--;
			playerSequence[x][y] = mode;
			if(mode == StarFinderMarker.Flag)
				flags++;
			else if(sequence[x][y] == -1)
				player = StarFinderPlayer.Computer;
		}else if(playerSequence[x][y] == StarFinderMarker.Flag){
			squaresRemaining++;
			flags--;
			playerSequence[x][y] = StarFinderMarker.None;
			return;
		}

		sequencePressTimes[x][y] = Time.time;

		// Recurses into unmarked zero-count neighbours, so one call opens a connected region of
		// empty squares. Numbered neighbours stay covered, and the marker check keeps a square
		// from being entered twice.
		for(int x2 = -1; x2 <= 1; x2++){
			int x3 = x + x2;
			if(x3 < 0 || x3 >= difficulty){
				continue;
			}

			for(int y2 = -1; y2 <= 1; y2++){
				int y3 = y + y2;
				if(y3 < 0 || y3 >= difficulty){
					continue;
				}

				if(x3 == x && y3 == y )
					continue;
				if(playerSequence[x3][y3] != StarFinderMarker.None){
					continue;
				}
				if(sequence[x3][y3] != 0){
					continue;
				}
				// No flood fill happens while placing a flag.
				if(markerMode != StarFinderMarker.Flag)
					Uncover(x3, y3, StarFinderMarker.Uncover);
			}
		}

		// Flag mode lasts for one placement; the unflag path returns before this line, so removing
		// a flag keeps flag mode on.
		markerMode = StarFinderMarker.Uncover;
	}

	/// <summary>
	/// Returns Fail if any star is uncovered. Returns Success once every star carries a marker,
	/// which after that check can only be a flag. Otherwise returns Continue.
	/// </summary>
	public StarFinderState Judge(){
		bool allStarsMarked = true;
		for(int y = 0; y < difficulty; y++){
			for(int x = 0; x < difficulty; x++){
				if(sequence[y][x] == -1){
					StarFinderMarker pMode = playerSequence[y][x];
					if(pMode == StarFinderMarker.None) allStarsMarked = false;
					else if(pMode == StarFinderMarker.Uncover) return StarFinderState.Fail;
				}
			}
		}

		if(allStarsMarked) return StarFinderState.Success;
		return StarFinderState.Continue;
	}

	public void OnGUI(){
		if(!item || item.owner != Zigfrak.player) return;

		if(Time.timeScale==0) return;
		if(LocationText.current) return;
		if(!PositionManager.madeFirstJump || PositionManager.current.WasRecentlyJumping()) return;
		if(Zigfrak.hideGUI) return;
		if(UnitPrespawner.refilling) return;
		if(!Zigfrak.game) return;
		if(!Zigfrak.playerInventory.drawGUI) return;
		if(!mySkin) return;

		GUI.skin = mySkin;

		GUILayout.BeginArea(new Rect(0, 0, Screen.width, 250));

		GUILayout.Space(25);
		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();
		GUI.color = Zigfrak.game.cyan;
		GUILayout.Label("Flags remaining: " + (numStars - flags));
		GUI.color = Color.white;
		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();
		GUILayout.Space(8);

		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();
		GUILayout.Label("Turn: " + player);
		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();

		GUILayout.FlexibleSpace();
		GUILayout.EndArea();

		if(gridLength == 0) return;
		if(sequence.Count == 0) return;

		Rect rect = new Rect();
		rect.x = Screen.width * 0.5f - gridLength * 0.5f;
		rect.y = Screen.height * 0.5f - gridLength * 0.5f;
		rect.width = gridLength;
		rect.height = gridLength;

		GUI.Box(new Rect(rect.x, rect.y - 32, rect.width + 16, 32), name);
		GUI.Box(rect, "");

		GUILayout.BeginArea(rect);
		for(int y = 0; y < difficulty; y++){

			GUILayout.BeginHorizontal();
			for(int x = 0; x < difficulty; x++){
				string title = null;

				StarFinderMarker mode = playerSequence[y][x];
				if(mode == StarFinderMarker.None){
					GUI.backgroundColor = Color.gray;
					title = "";
				}else if(mode == StarFinderMarker.Flag){
					GUI.backgroundColor = Color.white;
					GUI.contentColor = Zigfrak.game.yellow;
					title = "*";
				}else if(mode == StarFinderMarker.Uncover){
					int n = sequence[y][x];
					// Colour runs from cyan to yellow to red as the count rises relative to
					// difficulty. On difficulty 3, a count of 1 gives 0.33, which is two thirds of
					// the way from cyan to yellow.
					float fraction = n / (difficulty * 1.0f);

					if(fraction < 0.5f){
						GUI.backgroundColor = Color.Lerp(Zigfrak.game.cyan, Zigfrak.game.yellow, fraction * 2);
						GUI.contentColor = (GUI.backgroundColor + Zigfrak.game.cyan) * 0.5f;
					}else{
						GUI.backgroundColor = Color.Lerp(Zigfrak.game.yellow, Zigfrak.game.red, (fraction - 0.5f) * 2);
						GUI.contentColor = (GUI.backgroundColor + Zigfrak.game.red) * 0.5f;
					}
					// Fades in from white and cyan over the first second after the square was
					// uncovered.
					GUI.backgroundColor = Color.Lerp(Color.white, GUI.backgroundColor, Mathf.Clamp(Time.time - sequencePressTimes[y][x], 0, 1));
					GUI.contentColor = Color.Lerp(Zigfrak.game.cyan, GUI.backgroundColor, Mathf.Clamp(Time.time - sequencePressTimes[y][x], 0, 1));
					title += sequence[y][x];
				}

				// Only the human's turn offers buttons, and only on squares not yet uncovered;
				// every other square is drawn as a label.
				if(player == StarFinderPlayer.Human && playerSequence[y][x] != StarFinderMarker.Uncover){
					if (GUILayout.Button(title, "Digital", GUILayout.Width(squareWidth), GUILayout.Height(squareHeight))){
						Uncover(y, x, markerMode);
						Zigfrak.game.cameraController.audio.PlayOneShot(Zigfrak.game.mouseDownBeep);
						// With every square marked there is nothing left to click, so the computer
						// judges the board.
						if(squaresRemaining == 0)
							player = StarFinderPlayer.Computer;
					}
				} else
					GUILayout.Label(title, "Digital", GUILayout.Width(squareWidth), GUILayout.Height(squareHeight));

				GUI.backgroundColor = Color.white;
				GUI.contentColor = Color.white;
			}
			GUILayout.EndHorizontal();
		}
		GUI.backgroundColor = Color.white;
		GUI.contentColor = Color.white;
		GUILayout.EndArea();

		rect.x = Screen.width * 0.5f - gridLength * 0.5f;
		rect.y = Screen.height * 0.5f + gridLength * 0.5f + 8;
		rect.width = gridLength;
		rect.height = 64;

		GUILayout.BeginArea(rect);
		GUILayout.BeginHorizontal();
		int get_cool_size = (int)(gridLength * 0.5f - 4);

		GUI.color = Color.white;
		// The active mode is drawn as a button-styled label, and the other as a faded clickable
		// button.
		if(markerMode == StarFinderMarker.Flag){
			GUILayout.Label("Flag", "Button", GUILayout.Width(get_cool_size), GUILayout.Height(48));
			GUILayout.Space(4);
			Color faded = GUI.color;
			faded.a = 0.25f;
			GUI.color = faded;
			if(GUILayout.Button("Reveal", GUILayout.Width(get_cool_size), GUILayout.Height(48)))
				markerMode = StarFinderMarker.Uncover;
			Color opaque = GUI.color;
			opaque.a = 1.0f;
			GUI.color = opaque;
		}else{
			Color faded = GUI.color;
			faded.a = 0.25f;
			GUI.color = faded;
			if(GUILayout.Button("Flag", GUILayout.Width(get_cool_size), GUILayout.Height(48)))
				markerMode = StarFinderMarker.Flag;
			Color opaque = GUI.color;
			opaque.a = 1.0f;
			GUI.color = opaque;
			GUILayout.Space(4);
			GUILayout.Label("Reveal", "Button", GUILayout.Width(get_cool_size), GUILayout.Height(48));
		}
		GUILayout.EndHorizontal();
		GUILayout.EndArea();

		GUI.depth = -100;
	}

	public void AnnounceWin(){
		SubtitleConsole.Write("All sectors correctly identified!", Zigfrak.game.green);

		Zigfrak.game.cameraController.audio.PlayOneShot(playerWinsSound);

		// The reward is a new item spawned by the template's name and added to the player's
		// inventory.
		if(spawnItem){
			Item newItem = Item.Spawn(spawnItem.name);
			Zigfrak.playerInventory.AddItem(newItem);
		}

		// Emptying sequence makes the next slow update build a new board.
		sequence.Clear();
	}

	public void AnnounceFail(){
		SubtitleConsole.Write("Access violation! Abort or retry.", Zigfrak.game.red);
		Zigfrak.game.cameraController.audio.PlayOneShot(computerWinsSound);

		sequence.Clear();
	}
}
