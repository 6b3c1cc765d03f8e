/*
 * Swaps scene objects that share a replacementTag. Every replacer registers in the static
 * instances list on Start. Two frames after being enabled, a replacer with replaceWithObject set
 * acts as a source and replaces each matching placeholder with its prefab. A replacer without one
 * acts as a placeholder and replaces itself with the prefab of the first active matching source it
 * finds. Replace destroys the old object, instantiates the prefab at the old object's pose, and
 * records that prefab as originalPrefab on the new object's replacer, so the same prefab is
 * skipped next time.
 */
using UnityEngine;
using System.Collections.Generic;
[System.Serializable]
public class ObjectReplacer : MonoBehaviour
{
	public static List<ObjectReplacer> instances = new List<ObjectReplacer>();
	public Transform replaceWithObject;
	public string replacementTag;
	public Transform originalPrefab;
	public bool updateCubemap;
	public virtual void Start()
	{
		instances.Add(this);
	}
	public virtual void OnEnable()
	{
		StartCoroutine(Swap());
	}
	public virtual System.Collections.IEnumerator Swap()
	{
		// Waiting two frames gives Start on this and other replacers time to register in instances
		// first.
		yield return null;
		yield return null;
		if (replaceWithObject == null) ReplaceFromInstances();
		else ReplaceInstances();
	}

	public virtual void ReplaceFromInstances()
	{
		for (
			System.Collections.IEnumerator enumerator = UnityScript.Lang.UnityRuntimeServices.GetEnumerator(instances);
			enumerator.MoveNext();
		){
			ObjectReplacer items = ((ObjectReplacer)enumerator.Current);
			// Destroyed replacers stay in the list and compare equal to null, so they are skipped
			// here.
			if (items == null || !items.gameObject.active)
			{continue;}
			if (items.replaceWithObject == null)
			{continue;}
			if (items.replacementTag != replacementTag)
			{continue;}
			if (originalPrefab && items.replaceWithObject == originalPrefab)
			{continue;}
			Replace(transform, items.replaceWithObject);
			UnityScript.Lang.UnityRuntimeServices.Update(enumerator, items);
			// This object has just been destroyed, so only the first match is used.
			break;
		}
	}

	public static void Replace(Transform oldTransform, Transform newTransform)
	{
		oldTransform.gameObject.SetActiveRecursively(false);
		Object.Destroy(oldTransform.gameObject);
		Transform newObject = (Transform) Object.Instantiate(newTransform, oldTransform.position, oldTransform.rotation);
		newObject.name = oldTransform.name;
		newObject.parent = oldTransform.parent;
		ObjectReplacer objRepl = newObject.GetComponent<ObjectReplacer>();
		if (objRepl) objRepl.originalPrefab = newTransform;
		return;
	}

	public virtual void ReplaceInstances()
	{
		// Iterates a copy so that changes to instances during the loop do not disturb the
		// enumeration.
		List<ObjectReplacer> duplicate = new List<ObjectReplacer>(instances);
		bool msg = false;
		for (
			System.Collections.IEnumerator enumerator = UnityScript.Lang.UnityRuntimeServices.GetEnumerator(duplicate);
			enumerator.MoveNext();
		){
			ObjectReplacer items = ((ObjectReplacer)enumerator.Current);
			if (items == null)
			{continue;}
			if (items.replaceWithObject != null)
			{continue;}
			if (items.replacementTag != replacementTag)
			{continue;}
			if (items.originalPrefab == replaceWithObject)
			{continue;}
			Replace(items.transform, replaceWithObject);
			UnityScript.Lang.UnityRuntimeServices.Update(enumerator, items);
			msg = true;
		}
		// The cubemap is refreshed only when at least one object was actually replaced.
		if (msg && updateCubemap && PositionManager.current) PositionManager.current.StartCoroutine_Auto(PositionManager.current.UpdateCubemap());
		return;
	}
}
