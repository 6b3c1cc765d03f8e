/*
 * Switches the camera on when Time.frameCount % frameCount is 0 and off when it is 1, from frame 7
 * onward.
 */
using UnityEngine;
[System.Serializable]
public class FrameToggler : MonoBehaviour {
public 	int frameCount = 10;
public 	bool once;
public void Start () {
if (!transform.camera) {
return;
}
transform.camera.targetTexture.height = 512;
transform.camera.targetTexture.width = 512;
}
public void Update () {
if (Time.frameCount <= 6 ) return;
int test = Time.frameCount % frameCount;
if (test == 0) {
transform.camera.enabled = true;
}
else if (test == 1) {
transform.camera.enabled = false;
}
// With once set, the object deactivates on its first update after frame 6.
if (once) gameObject.active = false;

}}
