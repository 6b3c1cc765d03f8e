/*
 * At Start, replaces the object's rotation with the Euler angles held in eulers.
 */
using System;
using UnityEngine;

[System.Serializable]
public class FixedStartRotation : MonoBehaviour
{
    public Vector3 eulers;

    public void Start()
    {
        Quaternion rotation = transform.rotation;
        rotation.eulerAngles = eulers;
        transform.rotation = rotation;
    }
    public void Main() { }
}
