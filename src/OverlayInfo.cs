/*
 * Holds the drawing state for one overlay entry tied to a target, a pickup or an interactable;
 * each constructor sets only its own source and leaves every other field at its default.
 */
using UnityEngine;

[System.Serializable]
public struct OverlayInfo {
	public TargetAcquire ta;

	public Pickup pickup;
	public Interactable interact;

	public Color color;
	public string label;
	public Vector3 screenPos;

	public int x, y, length, halfLength, minLength, maxLength;

	public Rect rect;

	public Texture2D marker;
	public int space;
	public int offset;

	public string distLabel;
	public Color distColor;
	public int distSpace;

	public float distAmt;
	public bool drawDistance;
	public string velocityLabel;

	public Color velocityColor;

	public float distAlpha;
	public float plateAlpha;

	/// <summary>
	/// Chaining to this() zeroes all fields first, so the other source references stay null.
	/// </summary>
	public OverlayInfo(TargetAcquire thisTA) : this() {
		this.ta = thisTA;
	}

	public OverlayInfo(Pickup thisPickup) : this() {
		this.pickup = thisPickup;
	}

	public OverlayInfo (Interactable thisInteract) : this() {
		this.interact = thisInteract;
	}

}
