/*
 * Adapts Item.Compare to the non-generic IComparer used by collection sorts.
 */
using System.Collections;
using UnityEngine;

[System.Serializable]
public class CompareItemType : IComparer {
	public virtual int Compare(object a, object b) {
		return Item.Compare(a, b);
	}
}
