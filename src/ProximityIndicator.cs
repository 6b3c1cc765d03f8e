/*
 * Shows how far the tractor effect's current target is from the nearest other matching collider.
 * Update rescans around the target every half second and stores the nearest collider and its
 * distance in two fields. OnGUI reads those fields and draws one centred label row. When the
 * tractor has no target, Update clears both fields, which stops the GUI row from drawing.
 */
using UnityEngine;

[System.Serializable]
public class ProximityIndicator : MonoBehaviour {
    private int radius = 100000;
    private Collider nearestObject;
    private float nearestObjectDistance = 0;
    public GUISkin mySkin;
    public string requireObjectName = "";
    private float nextCheck;
    private TractorEffect tractorEffect;

    /// <summary>
    /// Setting nextCheck to zero makes the next Update with a target rescan at once instead of
    /// waiting out the half-second interval.
    /// </summary>
    public virtual void ResetStates () {
        nextCheck = 0;
    }

    public virtual void Awake() {
        tractorEffect = GetComponent<TractorEffect>();
    }

    public virtual void OnGUI () {
        // The row is drawn only while there is a target and a remembered collider that is still
        // active, so a collider disabled between scans is hidden right away.
        if (tractorEffect.target && nearestObject != null && nearestObject.gameObject.active) {
            GUI.skin = mySkin;
            var myThemRect = new Rect(0, 120, Screen.width, 60);
            GUILayout.BeginArea(myThemRect);
            GUILayout.BeginHorizontal();
            
            GUILayout.FlexibleSpace();

            GUI.color = Color.yellow;
            GUILayout.Label(tractorEffect.target.name, "Command");
            GUI.color = Color.white;
            GUILayout.Label("distance from ", "Command");
            GUI.color = Color.yellow;
            GUILayout.Label(nearestObject.name, "Command");
            GUI.color = Color.white;
            GUILayout.Label(": ", "Command");

            GUI.color = Color.green;
            GUILayout.Label(TargetAcquireUI.ShortNumber(nearestObjectDistance), "Command");
            GUI.color = Color.white;        

            GUILayout.FlexibleSpace();
            
            GUILayout.EndHorizontal();
            GUILayout.EndArea();
        }
    }

    public virtual void Update() {
        if (!tractorEffect.target) {
            if (nearestObject) {
                nearestObject = null;
                nearestObjectDistance = 0;
            }
            return;
        }
        // Scans are throttled: nextCheck is pushed half a second ahead after each sphere query.
        if (Time.time > nextCheck) {
            var myTransform = tractorEffect.target;
            // Clearing both fields first means a scan that finds nothing leaves no stale result
            // behind.
            nearestObject = null;
            nearestObjectDistance = 0;
            Collider[] colliders = Physics.OverlapSphere(myTransform.position, radius, Zigfrak.game.mainCamera.cullingMask);
            nextCheck = Time.time + 0.5f;
            for (var i = 0; i < colliders.Length; ++i) {
                if (colliders[i] == null || !colliders[i].gameObject.active) {
                    continue;
                }
                // An empty requireObjectName accepts every collider. Otherwise only exact name
                // matches count.
                if (requireObjectName != "" && colliders[i].name != requireObjectName) {
                    continue;
                }
                var distance = Vector3.Distance(colliders[i].transform.position, myTransform.position);
                // A distance of zero means "nothing found yet", so the first accepted collider
                // always wins and later ones replace it only when closer.
                if (nearestObjectDistance == 0 || distance < nearestObjectDistance) {
                    nearestObject = colliders[i];
                    nearestObjectDistance = distance;
                }
            }
        }
    }
}
