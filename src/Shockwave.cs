/*
 * Expands the object quickly across x and z and slowly on y while fading its _TintColor toward
 * transparent black, then destroys or deactivates it when ttl runs out; ResetStates restores the
 * scale, color and timer for reuse.
 */
using UnityEngine;

[System.Serializable]
public class Shockwave:MonoBehaviour {
	public float ttl = 10;
	public float speed = 1;
	public float fadeSpeed = 5;
	private float destroyTimer;
	private Color wantColor;
	
	public bool justDeactivate = false;
	
	private Vector3 originalScale;
	private Color originalColor;
	
	private Transform _transform;
	public void Awake() { _transform = transform; }
	public void Start() {
		destroyTimer = Time.time + ttl;
		wantColor = Color.black;
		wantColor.a = 0;
		originalScale = _transform.localScale;
		// The starting tint is cached only when the material has _TintColor, so ResetStates has
		// something to restore.
		if(renderer && renderer.material.HasProperty("_TintColor")) originalColor = renderer.material.GetColor("_TintColor");
	}

	public void ResetStates() {
		destroyTimer = Time.time + ttl;
		_transform.localScale = originalScale;
		if(renderer && renderer.material.HasProperty("_TintColor")) renderer.material.SetColor("_TintColor", originalColor);
	}

	/// <summary>
	/// Each frame the tint closes a fadeSpeed*deltaTime share of the gap, and growth is speed*25
	/// per second on x and z but speed*5 on y.
	/// </summary>
	public void Update() {
		// Move toward final color.
		if(renderer && renderer.material.HasProperty("_TintColor"))
			renderer.material.SetColor("_TintColor", Color.Lerp(renderer.material.GetColor("_TintColor"), wantColor, Time.deltaTime * fadeSpeed));

		// Destroy if ready
		if(Time.time > destroyTimer) {
			if(justDeactivate) gameObject.SetActiveRecursively(false);
			else Destroy(gameObject);
		} else {
			// scale up
			_transform.localScale = new Vector3(
				_transform.localScale.x + speed * Time.deltaTime * 25,
				_transform.localScale.y + speed * Time.deltaTime * 5,
				_transform.localScale.z + speed * Time.deltaTime * 25
			);
		}
	}
}
