using UnityEngine;

// Stores information about a target for use by the targeting system
[System.Serializable]
public class TargetInfo
{
    public Transform transform;
    public Vector3 position;
    public TakeDamage td;
    public TargetAcquire ta;
    public KillCount kc;
    public float time;
    public float distance;
    public float hated;
    public float angle;
    public float velocity;
    public float health;
    public float healthPct;
    public float smart;

    public TargetInfo() { }

    /// <summary>
    /// Chaining to this() runs the empty constructor; the position and all score fields start at
    /// zero, as every field of a new object does.
    /// </summary>
    public TargetInfo(Transform thisTransform,
                      TakeDamage thisTD,
                      TargetAcquire thisTA,
                      KillCount thisKC) : this()
    {
        transform = thisTransform;
        td = thisTD;
        ta = thisTA;
        kc = thisKC;
    }
}
