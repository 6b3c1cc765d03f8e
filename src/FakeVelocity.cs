using System;
using UnityEngine;

/// <summary>
/// Very simple script to count the velocity of a gameObject
/// </summary>
[System.Serializable]
public class FakeVelocity : MonoBehaviour
{
    public Vector3 velocity;
    private Vector3 prevPos;
    private Transform myTransform;

    public void Awake() => myTransform = transform;

    public void Update()
    {
        var newPos = myTransform.position;
        // Previous minus current, per frame rather than per second: moving from x=0 to x=1 gives
        // -1.
        velocity = prevPos - newPos;
        prevPos = newPos;
    }

    public void Main () { }
}
