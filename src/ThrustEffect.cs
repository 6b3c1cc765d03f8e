/*
 * Starts thruster particles and a one-shot sound when the parent VectorThrust's input has a
 * sideways or backward part, and stops emission for pure forward or zero input.
 */
using UnityEngine;

[System.Serializable]
public class ThrustEffect : MonoBehaviour {

	VectorThrust thrust;
	public AudioClip sound;
	public AudioSource audioSource;

	public virtual void Update ()
	{
		if (!audioSource) {
			audioSource = (AudioSource)gameObject.AddComponent(typeof(AudioSource));
		}
		
		if (!thrust) {
			thrust = (VectorThrust)transform.parent.GetComponent(typeof(VectorThrust));
		}

		if (!thrust) return;
		
		if (thrust.inputVector == Vector3.forward || thrust.inputVector == Vector3.zero) {
			particleEmitter.emit = false;
		} else if (thrust.inputVector.x != 0 || !(thrust.inputVector.z >= 0)) {
			if (!particleEmitter.emit) {
				particleEmitter.emit = true;
				audioSource.volume = Options.ambientVolume * 0.0025f;
				audioSource.PlayOneShot(sound);
				
			}
			particleEmitter.localVelocity = thrust.inputVector * 500;
		}
	}
}
