using UnityEngine;

// Simple sine wave generator for vertical objects based on time.

[System.Serializable]
public class Sinewave:MonoBehaviour {
	public float speed = 1;
	public float scale = 1;

	private Transform _transform;
	public void Awake() { _transform = transform; }

	public void Update() {
		// The object bobs between -scale and +scale around a local y of zero, so its own y offset
		// is overwritten.
		float usey = Mathf.Sin(Time.time * speed) * scale;
		_transform.localPosition = new Vector3(
			_transform.localPosition.x,
			usey,
			_transform.localPosition.z
		);
	}
}
