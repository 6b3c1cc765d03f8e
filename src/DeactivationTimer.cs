/*
 * Disposes of its object with the chosen method once a deadline passes, checking every quarter
 * second from OnEnable. A disposeTime of 0 means no deadline. SetTime, or a positive defaultTTL,
 * sets one relative to the current time.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class DeactivationTimer : MonoBehaviour {
    public float defaultTTL;
    public DestroyMethod destroyMethod = DestroyMethod.RecycleObject;
    public bool detachChildren;

    public string originalName = string.Empty;

    private bool disposed;
    private float disposeTime;

    public void Awake() {
        ResetStates();
    }


    public void ResetStates() {  
        disposed = false;
        disposeTime = 0;
        if(defaultTTL > 0) SetTime(defaultTTL);
    }

    public void SetTime(float time) {
        disposeTime = Time.time + time;
    }

    public void OnEnable() {
        StartCoroutine(SlowUpdate());
    }

    private IEnumerator SlowUpdate() {
        while(true) {
            // Checks are a quarter second apart, so with SetTime(2) at time 10, disposal happens
            // at the first check at or after 12.
            yield return new WaitForSeconds(0.25f);
            Dispose();
        }
    }

    private void Dispose() {
        if(disposeTime == 0 || Time.time < disposeTime) return;
        if(disposed) return;
        // Set before disposing, so it happens only once until ResetStates clears it.
        disposed = true;

        //report status if player inventory item status
        if(transform.parent == Zigfrak.player) {
            Item item = GetComponent<Item>();
            if(item != null && item.isDebuff) StatusConsole.Write(this.name + " fades.", item.borderColor);
        }

        if(originalName != string.Empty) this.name = originalName;

        if(detachChildren) transform.DetachChildren();

        Zigfrak.DestroyWithMethod(transform.gameObject, destroyMethod);
    }
}
