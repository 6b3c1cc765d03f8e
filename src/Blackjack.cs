using UnityEngine;
using System.Collections;
using System;

[Serializable]
public class Blackjack : MonoBehaviour {
	
	public GUISkin mySkin;
	
	public String dealerName;
	/// <summary>
	/// Hand value that wins outright and above which a hand busts; the dealer logic and the ace
	/// bonus are measured against it.
	/// </summary>
	public int breakLimit = 13;
	public int startingCards = 1;
	
	public Texture2D[] images;
	public Texture2D background;
	
	public Item spawnItem;
	
	// List of playing cards (by int)
	private System.Collections.Generic.List<int> deck;
	
	// Current hand for each player. Should never cease to exist, only reset.
	private System.Collections.Generic.List<int> playerHand;
	private System.Collections.Generic.List<int> dealerHand;
	
	// Who's turn is it?
	private BlackjackPlayer turn;
	// Who has won?
	private BlackjackPlayer winner;
	
	// Player score, will be carried over.
	private int playerScore;
	
	//Dealer score, will be carried over.
	private int dealerScore;
	
	// Current round
	private int round;
	
	// Specified ("No more ties" Mode)
	public int maxRounds = 10;
	
	public AudioClip playerWinsSound;
	public AudioClip dealerWinsSound;
	public AudioClip tieSound;
	
	public Color[] playerColors;
	public Color[] dealerColors;
	
	// Item component on this object
	private Item item;
	
	private int cardWidth = 75;
	private int cardHeight = 105;
  
	// Last time a game occured
	private float lastGame;
	
	
	public virtual void OnEnable()
	{
		StartCoroutine(SlowUpdate());
	}
	
	private IEnumerator SlowUpdate()
	{
		while (true)
		{
			yield return new WaitForSeconds (1.25f);
			_SlowUpdate();
		}
	}
	
	/// <summary>
	/// Runs every 1.25 seconds; only the dealer's moves and the reshuffle happen here, while player
	/// moves come from OnGUI.
	/// </summary>
	private void _SlowUpdate()
	{
		// Item not found or the player doesn't own it, do NOT run until we've bought the game
		if ( !item || item.owner != Zigfrak.player) 
			return; 
		
		// Draw our special toolbar because we're using blackjack.
		InventoryUI.drawingAlternateToolbar = true;
		
		// Shuffle deck
		if (playerHand.Count == 0)
		{
			ShuffleDeck();
		}
		
		// Wait
		if (Time.time >= lastGame + 4)
		{
			// AI Controlled Hit decide
			if (turn == BlackjackPlayer.Dealer) 
			{
				var h1 = HandValue(BlackjackPlayer.Dealer);
				var h2 = HandValue(BlackjackPlayer.Player);
				
				// AI behind the player
				if (h1 < h2)
					Deal(BlackjackPlayer.Dealer);
				// AI not behind
				else 
				{
					// deal next card on hand value < break limit - 5
					if ((breakLimit - h1) > 5) 
						Deal(BlackjackPlayer.Dealer);
					else 
					{
						SubtitleConsole.Write((dealerName + " stands with " + HandValue(BlackjackPlayer.Dealer)) + ".", Zigfrak.game.red);
						Judge();
					}
				}
			}
		}
	}
	
	public virtual void ShuffleDeck()
	{
		// Fill deck with all unique cards by index
		var presortedDeck = new System.Collections.Generic.List<int>();
		// Deck holds one index per image, so images.Length sets the deck size; the rank is taken
		// from index % 13.
		for (var x=0; x < images.Length; x++)
			presortedDeck.Add(x);
		
		// Shuffle deck, effectively replacing the old deck
		deck = new System.Collections.Generic.List<int>();
		
		for (var x=0; x < images.Length; x++)
		{
			// Get a random value between 0 and the amount of elements left in the presorted deck list.
			var y = UnityEngine.Random.Range(0, presortedDeck.Count);
			var card = presortedDeck[y];
			
			// Remove the card from the presorted deck list.
			presortedDeck.RemoveAt(y);
			
			// Add it to the shuffled deck.
			deck.Add(card);
		}
		
		// Deal starting cards
		turn = BlackjackPlayer.Player;
		for (var x=0; x < startingCards; x++)
		{
			Deal(BlackjackPlayer.Dealer);
			if (turn == BlackjackPlayer.None)
				break;
			Deal(BlackjackPlayer.Player);
			if (turn == BlackjackPlayer.None)
				break;
		}
	}
	
	public virtual void Deal(BlackjackPlayer player)
	{
		// Draws from the front of the shuffled list; the deck is only refilled when a new game
		// starts, so Deal needs cards left.
		var card = deck[0];
		deck.RemoveAt(0);
		
		var cd = (BlackjackCard) (card % 13);
		
		
		if (player == BlackjackPlayer.Player)
		{
			playerHand.Add(card);
			SubtitleConsole.Write((Zigfrak.playerName + " draws " + cd + ", holds " + HandValue(player)));
		}
		else
		{
			dealerHand.Add(card);
			SubtitleConsole.Write((dealerName + " draws " + cd + ", holds " + HandValue(player)));
		}
		
		// Reaching or passing the limit ends the game at once, whoever holds the hand.
		if (HandValue(player) >= breakLimit)
			Judge ();
		else
			Zigfrak.game.cameraController.audio.PlayOneShot(Zigfrak.game.mouseOverBeep);
	}
	
	public virtual void Awake () 
	{
		item = GetComponent(typeof (Item)) as Item;
		playerHand = new System.Collections.Generic.List<int>();
		dealerHand = new System.Collections.Generic.List<int>();
		
		Zigfrak.Sub(ZigEvent.AddedItemToInventory, gameObject);
		Zigfrak.Sub(ZigEvent.AbortedMission, gameObject);
	}
	
	public virtual void OnEvent(RegistrarEvent @event)
	{
		if ( !item || item.owner != Zigfrak.player) 
			return; 
		
		var obj = @event.obj1;
		
		if (!obj)
			return;
		
		if (obj != gameObject)
			return;
		
		if (@event.eventName == ZigEvent.AbortedMission)
			InventoryUI.drawingAlternateToolbar = false;
		else if (@event.eventName == ZigEvent.AddedItemToInventory)
			InventoryUI.drawingAlternateToolbar = true;
	}
	
	/// <summary>
	/// Sets turn to None, which hides the Hit and Stand buttons and stops the dealer logic until
	/// the next shuffle.
	/// </summary>
	public virtual void Judge()
	{
		// Mark for AI update
		turn = BlackjackPlayer.None;
		// Last game
		lastGame = Time.time;
		
		var ph = HandValue(BlackjackPlayer.Player);
		var dh = HandValue(BlackjackPlayer.Dealer);
		
		// Player got Blackjack!
		if (ph == breakLimit)
		{
			winner = BlackjackPlayer.Player;
			// Only a hand of exactly startingCards cards that hits the limit is announced as a
			// Blackjack; larger hands still win but without the message.
			if (playerHand.Count == startingCards)
				SubtitleConsole.Write((Zigfrak.playerName + " gets a Blackjack!"), Zigfrak.game.yellow);
		}
		// Dealer got Blackjack
		else if (dh == breakLimit)
		{
			winner = BlackjackPlayer.Dealer;
			if (dealerHand.Count == startingCards)
				SubtitleConsole.Write((dealerName + " gets a Blackjack!"), Zigfrak.game.yellow);
		}
		// Player went bust
		else if (ph > breakLimit)
			winner = BlackjackPlayer.Dealer;
		// Dealer went bust
		else if (dh > breakLimit)
			winner = BlackjackPlayer.Player;
		// Player is higher
		else if (ph > dh )
			winner = BlackjackPlayer.Player;
		// Never ties here, dealer wins (kinda annoying to do yer own pay charge)
		else
			winner = BlackjackPlayer.Dealer;
		
		Tally();
		StartCoroutine(Announce());
	}
	
	public virtual int HandValue(BlackjackPlayer player)
	{
		// Get the correct hand
		
		System.Collections.Generic.List<int> hand = null;
		if ( player == BlackjackPlayer.Player)
			hand = playerHand;
		else if (player == BlackjackPlayer.Dealer)
			hand = dealerHand;
		
		
		var myScore = 0;
		var aces = 0;
		
		for (var x=0; x < hand.Count; x++)
		{
			// Rank 0 counts as the ace (1) and ranks 9 to 12 are capped at 10, e.g. index 25 gives
			// 25 % 13 + 1 = 13, shown as 10.
			var myValue = hand[x] % 13 + 1;
			myValue = Mathf.Clamp(myValue, 1, 10); // Ace equals 1 point, Jack, Queen and King equal 10 points.
			
			myScore += myValue;
			
			if (myValue == 1)
				aces++; // Check if we have an ace! An ace can hold 11 points! Woo!
		}
		
		// Find aces, see if we can use them.
		for (var x=0; x < aces; x++)
		{
			// Each ace adds 10 only if the total stays within the limit, e.g. ace + 2 = 3 becomes
			// 13 with breakLimit 13.
			if ((myScore + 10) <= breakLimit)
				myScore += 10;
		}
		
		
		
		return myScore;
	}
	
	public virtual void Tally()
	{
		// Round stops at maxRounds, and Announce compares against that value to decide when the
		// results are given.
		if (round < maxRounds)
			round += 1;
		
		if (winner == BlackjackPlayer.Player)
			playerScore += 1;
		else if (winner == BlackjackPlayer.Dealer)
			dealerScore += 1;
	}
	
	public virtual void OnGUI ()
	{
		// Item not found or the player doesn't own it, do NOT run until we've bought the game
		if ( !item || item.owner != Zigfrak.player) 
			return; 
		
		if (Time.timeScale == 0)
			return;
		
		if ( LocationText.current )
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
		// Shows the upcoming round, 1-based, capped at maxRounds.
		GUILayout.Label("Round: " + Mathf.Clamp(round + 1, 0, maxRounds));
		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();
		
		GUILayout.Space(8);
		
		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();
		GUILayout.Label("Break Limit: " + breakLimit);
		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();
		
		if (turn != BlackjackPlayer.None)
		{
			GUILayout.Space(8);
			GUILayout.BeginHorizontal();
			GUILayout.FlexibleSpace();
			
			if (turn == BlackjackPlayer.Player)
			{
				GUI.color = Zigfrak.game.green;
				GUILayout.Label("Turn: " + Zigfrak.playerName);
			}
			else
			{
				GUI.color = Zigfrak.game.red;
				GUILayout.Label("Turn: " + dealerName);
			}
			
			GUI.color = Color.white;
			
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
		}
		
		GUILayout.FlexibleSpace();
		
		// PLAYER HANDS //
		
		GUILayout.BeginHorizontal();
		GUILayout.Space (260);
		
		GUILayout.BeginVertical();
		if (turn == BlackjackPlayer.Player)
		{
			if (GUILayout.Button("Hit", GUILayout.Width(cardHeight), GUILayout.ExpandHeight(true)))
				Deal(BlackjackPlayer.Player);
			
			if (GUILayout.Button("Stand", GUILayout.Width(cardHeight), GUILayout.ExpandHeight(true)))
			{
				turn = BlackjackPlayer.Dealer;
				SubtitleConsole.Write((Zigfrak.playerName + " stands with " + HandValue(BlackjackPlayer.Player)) + ".", Zigfrak.game.green);
			}
		}
		
		GUILayout.EndVertical();
		GUILayout.Space(4);
		
		foreach (int x in playerHand) {
			GUILayout.Label(background, GUILayout.Width(cardWidth), GUILayout.Height(cardHeight));
			// A negative space draws the face over the card back; the next card then overlaps by
			// 60% of cardWidth, which is 45 of the 75 pixels.
			GUILayout.Space(0 - cardWidth);
			// Indices above 25 use the second colour, so the colour arrays need at least two
			// entries.
			if (x > 25)
				GUI.color = playerColors[1];
			else
				GUI.color = playerColors[0];
			GUILayout.Label(images[x], GUILayout.Width(cardWidth), GUILayout.Height(cardHeight));	
			GUI.color = Color.white;
			GUILayout.Space((0 - cardWidth) * .6f);
		}
		
		GUILayout.FlexibleSpace();
		
		// Dealer Hands
		
		foreach (int x in dealerHand) {
			GUILayout.Label(background, GUILayout.Width(cardWidth), GUILayout.Height(cardHeight));
			GUILayout.Space(0 - cardWidth);
			if (x > 25)
				GUI.color = dealerColors[1];
			else
				GUI.color = dealerColors[0];
			GUILayout.Label(images[x], GUILayout.Width(cardWidth), GUILayout.Height(cardHeight));	
			GUI.color = Color.white;	
			GUILayout.Space((0 - cardWidth) * .6f);
		}
		GUILayout.Space (350);
		GUILayout.EndHorizontal();
		
		GUILayout.Space (4);
		GUILayout.EndArea();
		GUI.depth = -100;
	}
	
	public virtual IEnumerator Announce()
	{
		Zigfrak.game.cameraController.audio.PlayOneShot(Zigfrak.game.mouseDownBeep);
		
		yield return new WaitForSeconds (0.5f);
		
		if (winner == BlackjackPlayer.None)
		{			
			Zigfrak.game.cameraController.audio.PlayOneShot(tieSound);
			SubtitleConsole.Write("Tie!", Zigfrak.game.yellow);
		}
		else if (winner == BlackjackPlayer.Player)
		{			
			Zigfrak.game.cameraController.audio.PlayOneShot(playerWinsSound);
			SubtitleConsole.Write((Zigfrak.playerName + " wins with " + HandValue(BlackjackPlayer.Player) + "!"), Zigfrak.game.green);
		}
		else
		{
			Zigfrak.game.cameraController.audio.PlayOneShot(dealerWinsSound);
			SubtitleConsole.Write((dealerName + " wins with " + HandValue(BlackjackPlayer.Dealer) + "!"), Zigfrak.game.red);
		}
		
		yield return new WaitForSeconds (2.5f);
		
		
		// Reset states
		playerHand.Clear();
		dealerHand.Clear();
		
		// Results and the item reward appear only when the final round has been tallied.
		if (round == maxRounds)
		{
			SubtitleConsole.Write("Results -- " + Zigfrak.playerName + ": " + playerScore + " | " + dealerName + ": " + dealerScore);
			if (spawnItem)
			{
				var spawnInstance = Item.Spawn(spawnItem.name);
				Zigfrak.playerInventory.AddItem(spawnInstance);
			}
			InventoryUI.drawingAlternateToolbar = false;
			round = 0;
			playerScore = 0;
			dealerScore = 0;
		}
	}
}
