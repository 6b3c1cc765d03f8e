/*
 * Every physics step, pushes against the motion of each rigidbody within radius. It skips itself,
 * its parent, and the TakeDamage dealer or the dealer's parent.
 */
using UnityEngine;

[System.Serializable]
public class DampeningField : MonoBehaviour {
    public float gravity = 1;
    public float radius = 10000;
    public bool attenuate = true;


    private float falloff;
    private TakeDamage td;

    public void Awake() {
        td = transform.GetComponent<TakeDamage>();
    }

    public void FixedUpdate() {
        // OverlapSphere returns colliders, so a body with several colliders in range is pushed
        // once per collider.
        Collider[] objects = Physics.OverlapSphere(transform.position, radius);
        for(int i = 0; i < objects.Length; i++) {
            if(!objects[i]) continue;
            if(!objects[i].rigidbody) continue;
            if(objects[i].transform == transform) continue;         //don't kill yourself
            if(objects[i].transform == transform.parent) continue;
            if(td != null && td.dealer == objects[i].transform) continue;   //don't kill your creator
            if(td != null && td.dealer == objects[i].transform.parent) continue;

            //attenuate force based on distance and mass of object
            if(attenuate) {
                falloff = 1 - (Vector3.Distance(transform.position, objects[i].transform.position) / radius);
                if(falloff < 0) falloff = 0;
                falloff *= objects[i].rigidbody.mass;
            }
            else falloff = 1;

            // The force is the body's velocity, reversed and scaled by a quarter. A body moving at
            // 40 units per second along x gets -10 along x each step.
            objects[i].rigidbody.AddForce(objects[i].rigidbody.velocity * -0.25f);
        }
    }
}
