/*
 * Serializable record of a point, transform matrix and time.
 */
using UnityEngine;using System.Collections.Generic;
[System.Serializable]
public class ExtrudedTrailSection{
public Vector3 point;
public Matrix4x4 matrix;
public float time;
}
