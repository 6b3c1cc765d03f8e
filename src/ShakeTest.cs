using UnityEngine;

/// <summary>
/// Fires the ring and bloom effects and a shake with the inspector values, which default to 8
/// shakes, unit shake and rotation, distance 10, speed 25 and decay 0.5.
/// </summary>
[System.Serializable]
public class
ShakeTest:MonoBehaviour{public int
numShakes;public Vector3 shakeAmount;public Vector3
rotationAmount;public float distance;public float
speed;public float decay;public ShakeTest(){numShakes
=8;shakeAmount=Vector3.one;rotationAmount=Vector3.one;distance
=10.0f;speed=25.0f;decay=0.5f;}public virtual void OnKeypress
(){Zigfrak.Ring();Zigfrak.Bloom();Zigfrak.Shake(numShakes,shakeAmount
,rotationAmount,distance,speed,decay);}public virtual void
Main(){}}
