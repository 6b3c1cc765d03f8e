using UnityEngine;

[System.Serializable]
public class StationRotation:MonoBehaviour {
	public float speed = 1;

	private Transform _transform;
	private Vector3 rotationAxis = Vector3.up;
	
	public void Awake() { _transform = transform; }
	
	public void OnEnable() {
		// First make z face away from center.
		Nameplate plate = PositionManager.current.plate as Nameplate;
		if(plate) {
			// The direction from the nameplate's parent to the plate points away from the center.
			// A zero vector would give no direction, so a fixed one stands in.
			Vector3 normal = plate.transform.position - plate.transform.parent.position;
			if(normal == Vector3.zero) normal = Vector3.one;
			normal.Normalize();
			_transform.rotation = Quaternion.LookRotation(normal);
			// and make z parallel to the ground plane of the current system
			Quaternion rotation = _transform.rotation;
			Vector3 angles = rotation.eulerAngles;
			// A 90 degree pitch turns the look direction into the up axis, so spin about up keeps
			// the station level with the system plane.
			angles.x += 90;
			rotation.eulerAngles = angles;
			_transform.rotation = rotation;
		}
	}
	
	public void Update() {
		// The station does not rotate while there is no player.
		if(!Zigfrak.player) return;
		
		// rotate
		if(rotationAxis != Vector3.zero) _transform.Rotate(rotationAxis * Time.deltaTime * speed);
	}
}
