/*
 * Zooms either the galaxy map or the flight camera in one direction per component, on a key press
 * or on the mouse wheel while the map is open. Map zoom steps a bounded level and tilts the map
 * camera. Flight zoom steps the camera's size factor along a fixed ladder. Nothing happens while
 * time is frozen.
 */
using UnityEngine;

[System.Serializable]
public class Zoom : MonoBehaviour {
	
	// Set in the Inspector:
	public ZoomDirection direction;

	// Use by this script:
	private float nextInput;
	
	//==============================//

	public void Update() {
		if (Time.timeScale == 0)
			return;
		if (Time.time < nextInput)
			return;
		if (!PositionManager.current.showMap)
			return;
		
        var scroll = Input.GetAxis("Mouse Scrollwheel");
        if (scroll == 0)
            return;
        // Each component starts its own delay on any wheel input, even input meant for the other
        // direction.
        nextInput = Time.time + 0.25f;
        if (scroll < 0 && direction == ZoomDirection.Out)
            OnKeypress();
        else if (scroll > 0 && direction == ZoomDirection.In)
            OnKeypress();
    }
	
	public void OnKeypress(){
		if (Time.timeScale == 0)
			return;
		
		var pm = PositionManager.current;
		var ccont = Zigfrak.game.cameraController;
		switch (direction) {
			case ZoomDirection.In:
				if (pm.showMap) {
					// Map levels run from 0 to the last index of orthoSizes, and each new level is
					// saved as the start state.
					if (pm.zoomLevel < PositionManager.orthoSizes.Length-1) {
						pm.zoomLevel++;
                        pm.SaveStartVars();
                    }
				} else {
					var orthoSize = ccont.sizeFactor;
					// The ladder runs 8, 4, 2, 0; any other value, including 0, is left unchanged.
					if (orthoSize == 8f)
						ccont.sizeFactor = 4f;
					else if (orthoSize == 4f)
						ccont.sizeFactor = 2f;
					else if (orthoSize == 2f)
						ccont.sizeFactor = 0f;
				}
				break;
			case ZoomDirection.Out:
				if (pm.showMap) {
					if (pm.zoomLevel > 0) {
						pm.zoomLevel--;
                        pm.SaveStartVars();
                    }
				} else {
					var orthoSize = ccont.sizeFactor;
					if (orthoSize == 0f)
						ccont.sizeFactor = 2f;
					else if (orthoSize == 2f)
						ccont.sizeFactor = 4f;
					else if (orthoSize == 4f)
						ccont.sizeFactor = 8f;
				}
				break;
		}
        if (pm.showMap) {
            Vector3 euler;
            Quaternion rot;
            // Levels below 4 tilt the map camera's parent to -15 degrees of pitch, while level 4
            // and above view it flat.
            if (pm.zoomLevel < 4) {
                euler = new Vector3(-15f, 0f, 0f);
                rot = pm.galaxyMapCamera.parent.rotation;
                rot.eulerAngles = euler;
                pm.galaxyMapCamera.parent.rotation = rot;
            }
            else {
                euler = new Vector3(0f, 0f, 0f);
                rot = pm.galaxyMapCamera.parent.rotation;
                rot.eulerAngles = euler;
                pm.galaxyMapCamera.parent.rotation = rot;
            }
        }
	}
}
