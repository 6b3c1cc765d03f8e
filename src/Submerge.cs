/*
 * Hides and reveals the item's owner according to whether the named list in Counter.counters has
 * entries. Every second, at the end of a frame, a separate _SlowUpdate is started. From Emerged, a
 * non-empty list moves the state to Submerging, and five seconds later the owner's hierarchy is
 * deactivated and the toggle instance is shown here. From Submerged, a missing or empty list moves
 * it to Emerging, and after 2.5 seconds the owner is reactivated. Ticks during the transitional
 * states do nothing, so only one transition runs at a time.
 */
using UnityEngine;
using System;

public class Submerge : MonoBehaviour
{
	public string counterName;
	public SubmergeState state;
	public string submergeMessage;
	public string emergeMessage;
	public Transform togglePrefab;
	private Transform togglePrefabInstance;
	private Item item;

	public virtual void Awake()
	{
		item = GetComponent<Item>();
		if (togglePrefab)
		{
			// Created once and kept hidden until the first submerge.
			togglePrefabInstance = Recycler.Activate(togglePrefab, this.transform.position, this.transform.rotation);
			togglePrefabInstance.gameObject.SetActiveRecursively(false);
		}
	}

	public virtual void OnEnable()
	{
		StartCoroutine(SlowUpdate());
	}

	System.Collections.IEnumerator SlowUpdate()
	{
		for (;;)
		{
			yield return new WaitForSeconds(1);
			yield return new WaitForEndOfFrame();
			// Started on its own, so the loop keeps its one-second pace while a transition waits.
			StartCoroutine(_SlowUpdate());
		}
	}

	System.Collections.IEnumerator _SlowUpdate()
	{
		if (!item.owner)
			yield break;
		switch (state)
		{
		case SubmergeState.Submerged:
			if (Counter.counters == null || !Counter.counters.ContainsKey(counterName) || Counter.counters[counterName].Count == 0)
			{
				state = SubmergeState.Emerging;
				yield return StartCoroutine(DoEmerge());
			}
			break;
		case SubmergeState.Emerged:
			if (Counter.counters != null && Counter.counters.ContainsKey(counterName) && Counter.counters[counterName].Count != 0)
			{
				state = SubmergeState.Submerging;
				yield return StartCoroutine(DoSubmerge());
			}
			break;
		}
	}

	System.Collections.IEnumerator DoSubmerge() 
	{
		yield return new WaitForSeconds(5);
		if (!String.IsNullOrEmpty(submergeMessage) && submergeMessage != String.Empty)
		{
			SubtitleConsole.isAlert = true;
			SubtitleConsole.Write(submergeMessage, Color.white);
		}
		item.owner.gameObject.SetActiveRecursively(false);
		this.gameObject.active = true;//it is intended for this script to stay active even when the goose is hidden.
		if (togglePrefabInstance)
		{
			togglePrefabInstance.gameObject.SetActiveRecursively(true);
			// Moved to this object's current pose on every submerge, not only at creation.
			togglePrefabInstance.transform.position = this.transform.position;
			togglePrefabInstance.transform.rotation = this.transform.rotation;
		}
		state = SubmergeState.Submerged;
	}
	
	System.Collections.IEnumerator DoEmerge() 
	{
		yield return new WaitForSeconds(2.5f);
		if (!String.IsNullOrEmpty(emergeMessage) && emergeMessage != String.Empty)
		{
			SubtitleConsole.isAlert = true;
			SubtitleConsole.Write(emergeMessage, Color.white);
		}
		item.owner.gameObject.SetActiveRecursively(true);
		if (togglePrefabInstance)
			togglePrefabInstance.gameObject.SetActiveRecursively(false);
		state = SubmergeState.Emerged;
	}
}
