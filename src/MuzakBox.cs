/*
 * Keeps one persistent background music player that cycles through its clips. It fades out and
 * pauses while the Reflux galaxy is current or a MusicBox exists and is not fading, and fades back
 * in once that has been clear for four seconds.
 */
using UnityEngine;
using System;
using Boo.Lang.Runtime;
using UnityScript.Lang;

[Serializable]
public class MuzakBox : MonoBehaviour
{
	private int index = -1;
	private int previousIndex = -1;
	private bool startFading;
	public AudioClip[] clips;
	public static float volume = 0.25f;
	public static MuzakBox current;
	public static bool paused;
	public static float timer;
	
	public MuzakBox() : base()
	{
	}
	
	public virtual void Start()
	{
		if (current)
		{
			Destroy(gameObject);
		}
		else
		{
			DontDestroyOnLoad(gameObject);
			current = this;
			if (!audio)
			{
				gameObject.AddComponent(typeof(AudioSource));
			}
			audio.volume = MusicBox.volume;
			audio.priority = 0;
		}
	}
	
	public virtual void OnApplicationFocus(bool focus)
	{
		if (!focus)
		{
			paused = true;
			audio.Pause();
		}
	}
	
	public virtual void LateUpdate()
	{
		// While time is stopped, a fixed 0.02 step is used so the fade keeps moving.
		float num = ((!(Time.timeScale != 0)) ? 0.02f : Time.deltaTime);
		if (Zigfrak.currentGalaxy == GalaxyName.Reflux || (MusicBox.current && !MusicBox.current.fade))
		{
			timer = 0;
			audio.volume = Mathf.Lerp(audio.volume, 0, num * 0.5f);
			if (audio.isPlaying && !(audio.volume >= 0.01f))
			{
				paused = true;
				audio.Pause();
			}
		}
		else
		{
			timer += num;
			if (!(timer <= 4f))
			{
				if (paused && !audio.isPlaying)
				{
					paused = false;
					audio.Play();
				}
				audio.volume = Mathf.Lerp(audio.volume, MusicBox.volume, num);
			}
		}
		if (Time.timeScale == 0)
		{
			return;
		}
		if (!paused && !audio.isPlaying)
		{
			// Advances only when the last track started is the one that ended. From the initial -1
			// this gives index 0, and after the last clip it wraps to 0.
			if (index == previousIndex)
			{
				index = checked(index + 1);
				if (index >= clips.Length)
				{
					index = 0;
				}
			}
			previousIndex = index;
			audio.clip = (clips)[index];
			audio.Play();
		}
	}
	
	public virtual void Main()
	{
	}
}
