/*
 * Sets the rigidbody velocity to speed along the local forward direction.
 */
using UnityEngine;
public class InitialRigidbodyVelocity:MonoBehaviour{
public float speed=10f;
void Main(){this.rigidbody.velocity=transform.TransformDirection(Vector3.forward) * speed;}
}
