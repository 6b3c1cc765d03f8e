/*
 * Keeps a pool of inactive CombatUnit objects, grouped by unit name and parented under this
 * object, so they can be handed out without spawning at the moment they are needed. Activate takes
 * a pooled unit or spawns a new one and marks that name for refilling. LateUpdate then calls
 * Refill, which spawns one unit per call into the pool through AddUnit until every marked list is
 * full. SetMostRecent limits how many unit names are pooled, and a coroutine started in OnEnable
 * deactivates any children that are still active.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class UnitPrespawner : MonoBehaviour
{
	/// <summary>
	/// Assigned in Awake, so it points to the most recently awakened instance.
	/// </summary>
	public static UnitPrespawner current;

	public Dictionary<string, List<CombatUnit>> units;

	public int maxListSize = 3;

	/// <summary>
	/// Names ordered by last use, newest at index 0, trimmed to maxUnitTypes entries.
	/// </summary>
	List<string> mostRecentNames;

	public int maxUnitTypes = 10;

	/// <summary>
	/// While true, LateUpdate calls Refill every frame instead of waiting for nextRefillTime.
	/// </summary>
	public static bool refilling;

	public float refillInterval = 60f;

	float lastRefillTime;

	public float nextRefillTime;
	
	/// <summary>
	/// Used as a set of names still to be filled; only the keys are read, and the values are always
	/// true.
	/// </summary>
	Dictionary<string, bool> refillNames;

	/// <summary>
	/// Largest number of pending names seen in the current refill pass, used as the denominator of
	/// the progress bar.
	/// </summary>
	int refillMax;

	public GUISkin mySkin;

	/// <summary>
	/// Name whose list is being filled; empty means Refill picks the next pending name.
	/// </summary>
	string currentName = string.Empty;

	public bool debug;

	public virtual void  OnEnable()
	{
		StartCoroutine(SlowUpdate());
	}

	System.Collections.IEnumerator SlowUpdate ()
	{
	 	while(true) {
			yield return new WaitForSeconds(5);
			yield return StartCoroutine(_SlowUpdate());
		}
	}

	IEnumerator _SlowUpdate()
	{
		// Takes a snapshot of the children first, because the loop below yields and the child set
		// can change between steps.
		List<Transform> allUnits = new List<Transform>();
		foreach (Transform t in transform)
		{
			allUnits.Add(t);
		}

		// short rest before we make fancy sweeping calls
		yield return new WaitForSeconds(.5F);

		foreach (Transform t in allUnits) {
			if(t == null) continue;

			// Units handed out by Activate are detached from this transform, so this check leaves
			// them running.
			if(t.gameObject.active && t.parent == transform) {
				t.gameObject.SetActiveRecursively(false);
			}

			// Spaces the deactivations out, one child every eighth of a second.
			yield return new WaitForSeconds(.125F);
		}

		allUnits.Clear();
		allUnits = null;
	}

	/// <summary>
	/// Marks a name for refilling and returns whether it was already marked.
	/// </summary>
	public virtual bool Preorder (string unitName)
	{
		bool prev = refillNames.ContainsKey(unitName);
		refillNames[unitName] = true;
		return prev;
	}
	
	public virtual void Awake(){
		units = new Dictionary<string, List<CombatUnit>>();
		mostRecentNames = new List<string>();

		refillNames = new Dictionary<string, bool>();
		current = this;
	}
	
	CombatUnit Spawn(string unitName, bool withItems)
	{
		return CombatUnit.Spawn(unitName, false, 1, withItems);
	}

	public virtual CombatUnit Activate (string unitName, bool withItems)
	{
		CombatUnit result = null;
		
		if(units.ContainsKey(unitName)) {
			if(units[unitName].Count > 0)
				result = units[unitName][0];
			
			// A pooled entry can be a destroyed object, which compares as false, so it is neither
			// used nor removed here.
			if(result) { // weird thing with things destroyed via console
				result.gameObject.SetActiveRecursively(true);
				result.BroadcastMessage("ResetStates");
				result.transform.parent = null;
				units[unitName].RemoveAt(0);
			}
			
			if(units[unitName].Count == 0) {
				units[unitName] = null;
				units.Remove(unitName);
			}
		}
		
		// When the pool is empty, a new unit is spawned and a refill is brought forward to at most
		// 2.5 seconds from now.
		if(!result) {
			result = Spawn(unitName, withItems);
			
			refillNames[unitName] = true;
			if(nextRefillTime > Time.time + 2.5F)
			nextRefillTime = Time.time + 2.5F;
		}
		
		return result;
	}

	/// <summary>
	/// Moves the name to the front of the list, then destroys the pools of any names pushed past
	/// maxUnitTypes. For example, with maxUnitTypes 10 and 11 names, the pool of the last name is
	/// destroyed and that name is dropped from the list.
	/// </summary>
	void SetMostRecent (string unitName)
	{
		int i = mostRecentNames.IndexOf(unitName);
		if(i != -1)
			mostRecentNames.RemoveAt(i);
		
		mostRecentNames.Insert(0, unitName);
		
		if(mostRecentNames.Count > maxUnitTypes) {
			int countToRemove = mostRecentNames.Count - maxUnitTypes;

			foreach (string name in mostRecentNames.GetRange(maxUnitTypes, countToRemove)) {
				if(!units.ContainsKey(name))
				continue;

				foreach (CombatUnit unit in units[name])
				{
					if(unit == null) 
					continue;

					unit.SaferDestroy();
				}

				units[name].Clear();
				units.Remove(name);
			}

			mostRecentNames.RemoveRange(maxUnitTypes, countToRemove);
		}
	}
	
	public virtual void OnGUIXXX(){
		if(!debug && !refilling)
		return;
		
		if(mySkin)
		GUI.skin = mySkin;
		
		if(debug){
			GUILayout.BeginArea(new Rect(5, 5, Screen.width, Screen.height));
			foreach(string name in mostRecentNames){
				GUILayout.BeginHorizontal();
				GUILayout.Label(name, GUILayout.Width(300));
				int count = 0;
				if(units.ContainsKey(name))
					count = units[name].Count;
				GUILayout.Label(count + string.Empty, GUILayout.Width(100));
				GUILayout.EndHorizontal();
			}
			GUILayout.EndArea();
		}
		if(refilling){
			float refillPct = 0;
			if(refillMax < refillNames.Count)
			refillMax = refillNames.Count;

			if(refillMax > 0) {
				// Finished names count fully and the current one counts partly. With refillMax 4,
				// 3 names pending and 2 of 3 units in the current list: 0.25 + 0.667 × 0.25 ≈
				// 0.417, which shows as 41%.
				refillPct 	= 1F - (float)refillNames.Count / (float)refillMax;

				if(currentName != string.Empty) // do we have a current model spawning?
				if(units.ContainsKey(currentName)) {
					float c =  ((float)units[currentName].Count / (float)maxListSize);
					refillPct += c * (1F / (float)refillMax);
				}

			}
			
			
			refillPct = Mathf.Clamp(refillPct, 0, 1);
			System.Int32 pct = (int)(refillPct*100);
			
			GUI.color = Color.black;
			Color color = GUI.color;
			color.a = .5F;
			GUI.color = color;
			GUI.Label(new Rect(Screen.width * .5F - 200, Screen.height * .5F - 12, 400, 24), string.Empty, "Pill");
			GUI.color = Color.white;
			
			color = GUI.color;
			color.a = .5F;
			GUI.color = color;
			Rect r = new Rect(Screen.width * .5F - 200, Screen.height * .5F - 12, 400, 24);
		    r.width = r.width * refillPct;
			// Keeps a minimum visible width for the fill bar.
			if(r.width < 16)
			r.width = 16;
			GUI.Label(r, string.Empty, "Pill");
			GUI.color = Color.white;
			
			GUI.Label(new Rect(Screen.width * .5F - 35, Screen.height * .5F - 7, 100, 10), "Loading: " + pct + "%", "Floating");
			
			
			color = GUI.color;
			color.a = 1;
			GUI.color = color;
			GUI.depth = -100;
		}
		
	}

	public virtual void LateUpdate()
	{
		// While the map is shown, no new refill pass starts, but one already running continues.
		if(!refilling
		&& PositionManager.current.showMap
		) return;
		
		if(refilling || Time.time >= nextRefillTime){
			Refill();
		}
	}

	/// <summary>
	/// Registers the name as recently used, parents the unit under the pool and deactivates it. If
	/// the list is already full, the unit is destroyed instead. Returns the list for that name so
	/// the caller can check how full it is.
	/// </summary>
	public virtual List<CombatUnit> AddUnit(CombatUnit unit)
	{
		if(unit == null) return null;

		SetMostRecent(unit.originalName);
		if(!units.ContainsKey(unit.originalName))
			units[unit.originalName] = new List<CombatUnit>();
		
		List<CombatUnit> addTo = units[unit.originalName];
		
		unit.transform.parent = transform;
		unit.gameObject.SetActiveRecursively(false);

		if(!addTo.Contains(unit)) {
			if(addTo.Count < maxListSize)
				addTo.Add(unit);
			else
				unit.SaferDestroy();
		}

		return addTo;
	}
	
	void Refill()
	{
		if(refillNames.Count > 0){
			PlaceboLoadingBar.Show();
			
			// When a pass starts, every pooled name below maxListSize is also queued.
			if(!refilling){
				refilling = true;
				foreach (string n in units.Keys) {
					if(units[n].Count >= maxListSize)
					continue;
					
					refillNames[n] = true;
				}
				refillMax = refillNames.Count;

			}
			
			// Takes the first key the dictionary returns as the next name to fill.
			if(currentName == string.Empty || !refillNames.ContainsKey(currentName)) {
				foreach (string n in refillNames.Keys) {
					currentName = n;
					break;
				}
			}
			
			CombatUnit unit = Spawn(currentName, false);
			unit.wasRecycled = true;
			List<CombatUnit> added = AddUnit(unit);
			
			// A name leaves the queue only once its list reaches maxListSize.
			if(added != null && added.Count >= maxListSize) {
				refillNames.Remove(currentName);
				currentName = string.Empty;
			}
		} else {
			refilling = false;
			PlaceboLoadingBar.Hide();
		}
		
		nextRefillTime = Time.time + refillInterval;
	}
}
