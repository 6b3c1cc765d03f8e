/*
 * Attaches a looping, linearly attenuated AudioSource on Awake, plays the CombatUnit's ambient
 * clip, and publishes itself as the static current instance.
 */
using System;
using UnityEngine;

[Serializable]
public class AmbientSound : MonoBehaviour
{
	public static AmbientSound current;
	public AudioSource audioSource;

	public void Awake()
	{
		audioSource = gameObject.AddComponent(typeof(AudioSource)) as AudioSource;
		audioSource.loop = true;
		// Options keeps volume as a percentage; 80 becomes 0.8.
		audioSource.volume = Options.ambientVolume * (.01f);
		audioSource.dopplerLevel = 0.05f;
		audioSource.maxDistance = 25000;
		audioSource.rolloffMode = AudioRolloffMode.Linear;
		CombatUnit unit = GetComponent<CombatUnit>();
		audioSource.clip = unit.ambientSound;
		audioSource.Play();
		current = this;
	}
}
