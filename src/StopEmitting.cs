/*
 * Turns a particle emitter, and a light if there is one, on, then off again after a randomized
 * delay.
 */
using System.Collections;
using UnityEngine;

[System.Serializable]
public class StopEmitting : MonoBehaviour
{
    public float emitTime = 2.0f;
    public float randomTime = 2.0f;
    ParticleEmitter _emitter;
    Light _light;

    public virtual void Awake()
    {
        _emitter = this.particleEmitter;
        _light = this.light;
        ResetStates();
    }

    public virtual void ResetStates()
    {
        _emitter.emit = true;
        if (_light) _light.enabled = true;
        // The delay is emitTime plus up to randomTime; with both at 2, a Random.value of 0.5 gives
        // 3 seconds. Calling ResetStates again restarts emission and schedules another stop.
        StartCoroutine(Stop(emitTime + Random.value * randomTime));
    }

    public virtual IEnumerator Stop(float delay)
    {
        yield return new WaitForSeconds(delay);
        _emitter.emit = false;
        if (_light) _light.enabled = false;
    }
}
