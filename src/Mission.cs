/*
 * Tracks one mission that lives on an inventory Item, from acceptance to completion, failure or
 * abort. Awake subscribes to game events, caches the Item in myItem and derives display defaults.
 * OnEvent then reacts to accepted, added or equipped items and to waypoint requests. IsComplete
 * and _IsComplete recount the required items, set missionState and progressString, and on the
 * completing call start the hand-in or inspection flow. Acceptance can hand the player a
 * controlUnit, which RestoreOriginalUnit swaps back on completion or abort. Awake must run before
 * OnEvent, UpdateImage or AbortFromInventory, because they use myItem.
 */
using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;

[System.Serializable]
public class Mission : MonoBehaviour
{
	public string flavorText;
	public string completionHint;
	public Color completionHintColor = Color.green;
	public Mission[] prereqs;
	public Mission followupMission;
	public Item[] requireItems;
	/// <summary>
	/// Indexed in parallel with requireItems, so its length must be at least requireItems.Length.
	/// Labels may be shorter or hold empty entries, in which case the item name is shown instead.
	/// </summary>
	public int[] requireItemCounts;
	public string[] requireItemLabels;
	/// <summary>
	/// Filled by _IsComplete with one count per entry of requireItems and allocated once. OnEvent
	/// reads it right after calling IsComplete, and treats it as all zero if it is still null.
	/// </summary>
	private int[] haveItemCounts;
	private List<string> haveItemStrings;
	public string[] requireAreas;
	public Item[] spawnItems;
	public Item[] rewardItems;
	public bool sendRewardToBank;
	public bool hideRewardItems;
	public Item[] rewardChoiceItems;
	public int rewardChoiceCount;
	public bool[] rewardChoiceActive;
	public CurrencyType rewardCurrencyType;
	public int rewardCurrencyAmount;
	public ResearchType rewardResearchType;
	public int rewardResearchAmount;
	public ResourceType[] rewardResourceType;
	public int[] rewardResourceAmount;
	public Metric[] rewardMetricType;
	public int[] rewardMetricAmount;
	public Item[] involvesItems;
	public bool autocomplete;
	public bool remoteHandin;
	public bool isAbortable = true;
	public bool isRepeatable;
	public Mission[] repeatablePrereqs;
	public bool hiddenWhenRepeatable;
	public bool useRepeatableRewards = true;
	public Item[] repeatableRewardItems;
	public int repeatableRewardExperience;
	public string[] waypointNames;
	public string handinWaypointName;
	public Transform[] waypoints;
	/// <summary>
	/// Compared against this instance to decide jump targets and aborts. AbortFromInventory clears
	/// it when the aborted mission is the scenario.
	/// </summary>
	public static Mission scenario;
	public bool isScenario;
	public float timeLimit;
	public AudioClip scenarioMusic;
	public int scenarioMusicPriority = 250;
	public ZigEvent scenarioMusicFadeEvent = ZigEvent.CompletedMissionObjectives;
	public bool abortsScenario;
	public AudioClip voiceover;
	public MissionState missionState;
	public string progressString = string.Empty;
	public bool requiresRegistration;
	public bool isUnfinished;
	public string displayName = string.Empty;
	public Mission failFollowup;
	public bool disablesUnit;
	public bool undockOnComplete;
	public bool forceDocking;
	public string forceDockingTargetName = string.Empty;
	public bool permitDocking = true;
	public string[] permitJumpTargets;
	public bool setJumpTarget = true;
	public UnitProfile controlUnit;
	public bool hideItemsUntilDocked;
	public UnitType requiresUnitType = UnitType.Small;
	public TechType requiresTechType = TechType.Human;
	public string completionBanner = string.Empty;
	public bool isMinigame;
	public static Mission minigame;
	/// <summary>
	/// Empty means no unit swap is pending. Acceptance fills it, and RestoreOriginalUnit empties it
	/// so the original unit is restored only once.
	/// </summary>
	private string originalUnitName = string.Empty;
	private int originalSlot;
	private float startTime;
	private Item myItem;
	public string flipSectorName = string.Empty;
	public Faction flipSectorToFaction = Faction.None;
	public Faction flipSectorToFactionOnFail = Faction.None;
	
	/// <summary>
	/// First removes items tagged with this mission's name, then one copy of each spawnItem from
	/// the bag and one from the equipped set. Equipped copies are unequipped before removal, and
	/// every removed item is recycled.
	/// </summary>
	public virtual void PurgeGiftedItems( Inventory inventory )
	{
		inventory.PurgeMissionItems( name );
		Item item = null;
		foreach ( Item spawnItem in spawnItems ) {
			item = inventory.GetItem( spawnItem.name );
			if ( item ) {
				inventory.RemoveItem( item );
				item.Recycle();
			}
			item = inventory.equippedInventory.GetItem( spawnItem.name );
			if ( item ) {
				inventory.Unequip( item );
				inventory.RemoveItem( item );
				item.Recycle();
			}
		}
	}
	
	/// <summary>
	/// Tears the mission down in a fixed order: notify components, purge gifted items, drop the
	/// mission item, give back any borrowed unit, then destroy. Unity's Destroy takes effect later,
	/// so the scenario reset and the AbortedMission event below still run. Always returns false.
	/// </summary>
	public virtual bool AbortFromInventory( Inventory inventory )
	{
		gameObject.SendMessage( "DontAsk", SendMessageOptions.DontRequireReceiver );
		gameObject.SendMessage( "Despawn", SendMessageOptions.DontRequireReceiver );
		PurgeGiftedItems( inventory );
		inventory.RemoveItem( myItem );
		
		if ( controlUnit )
			RestoreOriginalUnit();
		
		StatusConsole.Write( "Aborted mission: " + myItem.name );
		Debug.Log( "Aborted mission \"" + name + "\" at " + Time.realtimeSinceStartup );
		Destroy( gameObject );
		
		if ( scenario == this )
			scenario = null;
		
		Zigfrak.Throw( ZigEvent.AbortedMission, gameObject, null );
		
		return false;
	}
	
	/// <summary>
	/// Calls IsComplete first so missionState is current before targets are chosen. A completed
	/// mission points only at its hand-in waypoint; otherwise each resolvable name in waypointNames
	/// is used.
	/// </summary>
	private void UpdateWaypoints()
	{
		PositionManager positionManager = PositionManager.current;
		if ( !positionManager )
			return;
		IsComplete( Zigfrak.playerInventory );
		List<Transform> waypointsList = new List<Transform>();
		Transform result = null;
		if ( missionState == MissionState.Completed ) {
			if ( handinWaypointName != null && handinWaypointName != string.Empty ) {
				result = positionManager.LookupJumpTarget( handinWaypointName );
				if ( result )
					waypointsList.Add( result );
			}
		} else {
			foreach ( string waypointName in waypointNames ) {
				result = positionManager.LookupJumpTarget( waypointName );
				if ( result )
					waypointsList.Add( result );
			}
		}
		if ( waypointsList.Count != 0 ) {
			waypoints = waypointsList.ToArray();
			// Only the active scenario steers the jump target. The lastTarget check avoids
			// resetting a target that is already set.
			if ( scenario == this && setJumpTarget && waypointsList[0] != positionManager.lastTarget )
				positionManager.SetJumpTarget( waypointsList[0] );
		} else {
			waypointsList = null;
			waypoints = null;
		}
	}
	
	/// <summary>
	/// The AcceptedMission subscription is made only for scenarios, so non-scenario missions do not
	/// get that event through this subscription.
	/// </summary>
	public virtual void Awake()
	{
		if ( isScenario )
			Zigfrak.Sub( ZigEvent.AcceptedMission, gameObject );
		Zigfrak.Sub( ZigEvent.AddedItemToInventory, gameObject );
		Zigfrak.Sub( ZigEvent.EquippedItem, gameObject );
		Zigfrak.Sub( ZigEvent.ChangedGalaxy, gameObject );
		// A mission with required areas but no explicit waypoints navigates to those areas.
		if ( requireAreas != null && requireAreas.Length != 0 )
			if ( waypointNames == null || waypointNames.Length == 0 )
				waypointNames = requireAreas;
		if ( displayName == string.Empty ) {
			// For example "Rescue (Hard)(Clone)" becomes "Rescue (Hard)" after the first replace
			// and "Rescue" after the second, which strips a trailing space-separated parenthesised
			// suffix.
			displayName = Regex.Replace( name, "\\(Clone\\)$", string.Empty);
			displayName = Regex.Replace( displayName, "\\s+\\(.*?\\)$", string.Empty);
		}
		// A one-character hint is treated as no hint.
		if ( completionHint.Length == 1 )
			completionHint = string.Empty;
		myItem = GetComponent<Item>();
		UpdateImage();
	}

	public virtual void RestoreOriginalUnit()
	{
		// Returns early unless a swap is pending. It spawns the saved unit at the player's current
		// level, captures it, puts back the saved slot, and moves the player to where the borrowed
		// unit was.
		if ( originalUnitName == string.Empty )
			return;
		
		// Record who we are.
		CombatUnit playerUnit = Zigfrak.playerUnit;
		
		// Spawn our original unit.
		CombatUnit newUnit = CombatUnit.Spawn(
			originalUnitName,
			Zigfrak.playerKC.GetMetric( Metric.Level ),
			false
		);
		
		// Capture them.
		playerUnit.Capture( newUnit );
		
		// Restore other stuff.
		Zigfrak.currentSlot = originalSlot;
		originalUnitName = string.Empty;
		
		// Teleport them to our current location.
		Zigfrak.player.position = playerUnit.transform.position;
		Zigfrak.player.rotation = playerUnit.transform.rotation;
	}
	
	/// <summary>
	/// Events count only while this mission's item is held by the player, the ship fits, any
	/// registration requirement is met and the mission is not marked unfinished.
	/// </summary>
	public virtual void OnEvent( RegistrarEvent @event )
	{
		Mission @as = this;

		if ( !myItem.owner || myItem.owner != Zigfrak.player )
			return;

		if ( !IsShipAppropriate( Zigfrak.playerUnit ) )
			return;

		if ( requiresRegistration )
			if ( MasterMenu.hash == string.Empty )
				return;

		if ( isUnfinished )
			return;

		if ( @event.eventName == ZigEvent.ShouldUpdateWaypoints )
			@as.UpdateWaypoints();
		else if ( @event.eventName == ZigEvent.AddedItemToInventory || @event.eventName == ZigEvent.EquippedItem || @event.eventName == ZigEvent.AcceptedMission ) {
			GameObject o1 = @event.obj1;
			if ( !o1 )
				return;
			Item gObj = o1.GetComponent<Item>();
			if ( !gObj ) {
				Debug.LogError( "BUG: Mission " + name + " has no item attached", transform );
				return;
			}
			// The event concerns this mission's own item, for example when the mission itself was
			// just accepted, so waypoints are recomputed.
			if ( gObj.transform == transform )
				PositionManager.updateWaypoints = true;
			if ( @event.eventName == ZigEvent.AcceptedMission && gObj.transform == transform ) {
				// Swaps in the control unit only if the player is not already flying that unit.
				// The old unit name and slot are saved for RestoreOriginalUnit.
				if ( controlUnit && controlUnit.name != Zigfrak.playerUnit.originalName ) {
					originalUnitName = Zigfrak.playerUnit.originalName;
					originalSlot     = Zigfrak.currentSlot;
					// A slot of -1 is used while the borrowed unit is active.
					Zigfrak.currentSlot = -1;
					CombatUnit playerUnit = Zigfrak.playerUnit;
					CombatUnit cbu2 = CombatUnit.Spawn(
						controlUnit.name,
						Zigfrak.playerKC.GetMetric( Metric.Level ),
						false
					);
					playerUnit.Capture( cbu2 );
					SubtitleConsole.Write(
						"You assume command of " + cbu2.name + "!",
						Zigfrak.game.cyan
					);
					Zigfrak.player.position = playerUnit.transform.position;
					Zigfrak.player.rotation = playerUnit.transform.rotation;
				}
				startTime = Time.time;
				if ( voiceover )
					Voiceover.current.Play( voiceover );
				if ( isScenario )
					if ( ( bool ) scenarioMusic ) {
						// Builds a music box tied to this mission's object. It fades on
						// scenarioMusicFadeEvent, which by default is the
						// CompletedMissionObjectives event thrown by _IsComplete.
						GameObject musicBoxObject = new GameObject();
						musicBoxObject.name = "Music Box (" + name + ")";
						MusicBox m = musicBoxObject.AddComponent<MusicBox>();
						m.priority = scenarioMusicPriority;
						m.clips = new AudioClip[1] { scenarioMusic };
						m.fadeEvent = scenarioMusicFadeEvent;
						m.requireTarget = gameObject;
						Zigfrak.Sub( m.fadeEvent, m.gameObject );
					}
			} else if ( ( bool ) @event.obj2 && ( bool ) gObj.involvesMission && gObj.involvesMission.name == name ) {
				string itemName = gObj.name;
				Inventory inv = @event.obj2.GetComponent<Inventory>();
				int itemIdx = -1;
				for ( int i = 0; i < requireItems.Length; ++ i ) {
					string name2 = requireItems[i].name;
					if ( name2 == itemName ) {
						itemIdx = i;
						break;
					}
				}
				if ( itemIdx == -1 )
					return;
				// The earlier state is kept so the completion hint is printed only on the call
				// that moves the mission to Completed.
				MissionState prevState = missionState;
				bool allSatisfied = IsComplete( inv );
				int j1 = haveItemCounts != null ? haveItemCounts[itemIdx] : 0;
				int j2 = requireItemCounts[itemIdx];
				string label = null;
				if ( requireItemLabels != null && requireItemLabels.Length > itemIdx && requireItemLabels[itemIdx] != string.Empty )
					label = requireItemLabels[itemIdx];
				else
					label = itemName;
				// A short count is dimmed; multiplying Color.white also scales its alpha. For
				// example, with the label "Crystals", 3 held and 5 needed, the line reads
				// "Crystals: 3/5" in the dimmer colour.
				Color color = ((j1 >= j2) ? Color.white : Color.white * 0.875f);
				SubtitleConsole.Write(
					label + ": " + j1 + "/" + j2,
					color
				);
				if ( completionHint != string.Empty )
					if ( prevState != MissionState.Completed )
						if ( allSatisfied )
							WriteCompletionHint();
			}
		} else if ( @event.eventName == ZigEvent.ChangedGalaxy )
			PositionManager.updateWaypoints = true;
	}
	
	public virtual void WriteCompletionHint()
	{
		SubtitleConsole.Write( completionHint, completionHintColor );
	}
	
	public virtual IEnumerator WriteCompletionHintDelayed()
	{
		// Waits an eighth of a second before printing the hint.
		yield return new WaitForSeconds(0.125f);
		WriteCompletionHint();
	}
	
	public virtual bool InRequiredArea()
	{
		return UniversalSpawnSettings.InRequiredArea( requireAreas );
	}
	
	public virtual bool IsComplete( Inventory inventory )
	{
		bool b = _IsComplete( inventory );
		// A failure that flips a sector removes the mission and reports it as not complete. The
		// sector is the current one unless flipSectorName names another.
		if ( missionState == MissionState.Failed && flipSectorToFactionOnFail != Faction.None ) {
			if ( flipSectorName == string.Empty )
				Sector.FlipCurrentSector( flipSectorToFactionOnFail );
			else
				Sector.FlipNamedSector( flipSectorName, flipSectorToFactionOnFail );
			Destroy( gameObject );
			inventory.RemoveItem( myItem );
			return false;
		}
		if ( autocomplete && (bool) failFollowup ) {
			// The condition groups as Failed, or (not complete and no time limit). An
			// autocompleting mission with no time limit is therefore replaced by failFollowup on
			// any check that finds it incomplete.
			if ( missionState == MissionState.Failed || !b && timeLimit == 0 ) {
				Destroy( gameObject );
				inventory.RemoveItem( myItem );
				Mission mission = ( Mission ) Instantiate( failFollowup );
				mission.name = failFollowup.name;
				inventory.AddItem( mission.ItemReference() );
				InventoryUI.SetInspectMission( mission );
			}
		}
		return b;
	}
	
	/// <summary>
	/// Failed and Completed states stick: once Completed, later calls return true at once and skip
	/// the completion side effects below.
	/// </summary>
	private bool _IsComplete( Inventory inventory )
	{
		if ( !IsShipAppropriate( Zigfrak.playerUnit ) )
			return false;
		if ( requiresRegistration )
			if ( MasterMenu.hash == string.Empty )
				return false;
		if ( isUnfinished )
			return false;
		if ( missionState == MissionState.Failed )
			return false;
		if ( missionState == MissionState.Completed )
			return true;
		if ( !InRequiredArea() )
			return false;
		if ( haveItemCounts == null )
			haveItemCounts = new int[requireItems.Length];
		if ( haveItemStrings != null )
			haveItemStrings.Clear();
		else
			haveItemStrings = new List<string>();
		bool satisfied = true;
		bool atLeastSomeProgress = false;
		for ( int i = 0; i < requireItems.Length; ++ i ) {
			string itemName = requireItems[i].name;
			int needCount = requireItemCounts[i];
			int haveCount;
			// Currency requirements are read from the inventory's currency balance. Other items
			// sum charges in the bag and equipped slots; for example 2 plus 1 charge against a
			// need of 5 gives "label: 3/5" and leaves the mission unsatisfied.
			if ( requireItems[i].type == ItemType.Currency ) {
				haveCount = inventory.kc.GetCurrency( requireItems[i].currencyType );
			} else {
				haveCount  = inventory.GetChargesCount( itemName );
				haveCount += inventory.equippedInventory.GetChargesCount( itemName );
			}
			haveItemCounts[i] = haveCount;
			string label = null;
			if ( requireItemLabels != null && requireItemLabels.Length > i && requireItemLabels[i] != string.Empty )
				label = requireItemLabels[i];
			else
				label = itemName;
			if ( haveCount < needCount ) {
				haveItemStrings.Add( label + ": " + haveCount + "/" + needCount );
				satisfied = false;
				// Skipping here means only items that already meet their target with a nonzero
				// count count as progress. A single requirement at 3/5 therefore leaves the state
				// Accepted, unless it was already InProgress.
				continue;
			}
			if ( haveCount > 0 )
				atLeastSomeProgress = true;
		}
		// An empty requireItems leaves satisfied true, so such a mission completes as soon as the
		// gates above pass.
		if ( satisfied ) {
				missionState = MissionState.Completed;
				if ( controlUnit )
					RestoreOriginalUnit();
				PositionManager.updateWaypoints = true;
		} else if ( atLeastSomeProgress )
			missionState = MissionState.InProgress;
		else if ( missionState != MissionState.InProgress )
			missionState = MissionState.Accepted;
		UpdateImage();
		if ( haveItemStrings.Count != 0 )
			progressString = string.Join( "\n", haveItemStrings.ToArray() );
		else
			progressString = string.Empty;
		if ( missionState == MissionState.Completed ) {
			// The else binds to the inner if: a slave dock with a target undocks that target, and
			// any other dock undocks itself.
			if ( undockOnComplete )
				if ( Zigfrak.playerDock.isSlave && (bool) Zigfrak.playerDock.targetDock )
					Zigfrak.playerDock.targetDock.SetUndocked();
				else
					Zigfrak.playerDock.SetUndocked();
			if ( abortsScenario && (bool) scenario && scenario.name != name )
				scenario.AbortFromInventory( Zigfrak.playerInventory );
			Zigfrak.Throw( ZigEvent.CompletedMissionObjectives, gameObject, null );
			if ( autocomplete )
				MissionEndpoint.HandinMission( this );
			else
				InventoryUI.SetInspectMission( this );
			// The completion sound plays only when items were required.
			if ( requireItems != null && requireItems.Length != 0 )
				Zigfrak.game.cameraController.audio.PlayOneShot( Zigfrak.game.missionCompleteSound );
			if ( inventory.drawGUI )
				if ( !string.IsNullOrEmpty( completionHint ) )
					if ( completionHint != string.Empty ) {
						if ( string.IsNullOrEmpty( progressString ) || progressString == string.Empty )
							progressString = completionHint;
						else
							progressString = progressString + ( "\n\n" + completionHint );
						// Clears the item description when it matches the hint, so the hint is not
						// shown twice.
						if ( completionHint == myItem.description )
							myItem.description = string.Empty;
					}
		}
		return missionState == MissionState.Completed;
	}
	
	/// <summary>
	/// Falls back to GetComponent when called before Awake has cached myItem.
	/// </summary>
	public virtual Item GetItem()
	{
		if ( !myItem )
			return GetComponent<Item>();
		return myItem;
	}
	
	public virtual void UpdateImage()
	{
		if ( !Zigfrak.game )
			return;
		// A repeatable mission already in the player's missionHistory shows the repeat texture. A
		// repeatable mission with state None always does, whoever holds it.
		if ( missionState == MissionState.Completed )
			myItem.image = Zigfrak.game.missionCompleteTexture;
		else if ( isRepeatable && missionState == MissionState.None )
			myItem.image = Zigfrak.game.missionRepeatTexture;
		else if ( isRepeatable && myItem.owner == Zigfrak.player && ( bool ) Zigfrak.playerKC )
			if ( Zigfrak.playerKC.missionHistory.ContainsKey( name ) )
				myItem.image = Zigfrak.game.missionRepeatTexture;
			else
				myItem.image = Zigfrak.game.missionPendingTexture;
		else
			myItem.image = Zigfrak.game.missionPendingTexture;
	}
	
	public virtual Item ItemReference()
	{
		return myItem;
	}
	
	/// <summary>
	/// A type of None means no requirement for that property. A null unit never qualifies.
	/// </summary>
	public virtual bool IsShipAppropriate( CombatUnit unit )
	{
		if ( !unit )
			return false;
		if ( requiresUnitType != UnitType.None )
			if ( requiresUnitType != unit.type )
				return false;
		if ( requiresTechType != TechType.None )
			if ( !Item.IsTechCompat( requiresTechType, unit.techType ) )
				return false;
		return true;
	}
	
	public virtual void Main()
	{
	}
}
