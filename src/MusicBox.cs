/*
 * Plays music from a persistent object, with one non-ambient box kept as current. Start settles
 * clashes: a box whose first clip matches the current one destroys itself, a box of equal or
 * higher priority fades the current one out, and a lower one destroys itself. Update eases the
 * volume toward its level, dipping near each clip's end, and checks every 10 real seconds whether
 * to start the next clip. A box that isn't continuous destroys itself after one clip. The
 * fadeEvent sets fade, which lowers the volume until the object is destroyed.
 */
using UnityEngine;
using System.Collections;

public class MusicBox : MonoBehaviour {

	public AudioClip[] clips;

	int index = -1;
	/// <summary>
	/// Both indices start at -1, so the first pick moves to clip 0.
	/// </summary>
	int previousIndex = -1;
	float nextTime = 1.0f;
	public static float volume = 0.25f;
	
	public bool continuous = false;
	bool played;
	
	public bool fade;
	public ZigEvent fadeEvent = ZigEvent.EnteredSystem;
	
	public GameObject requireTarget;
	bool startFading;
	
	public int priority = 100;
	public bool ambient;
	
	public bool deparent = true;

	public static MusicBox current;
	
	public bool overrideVolume;
	public float overrideVolumeLevel = 0.25f;

	public virtual void  Start ()
	{
		if(!ambient && current)
		{
			// Only the first clips are compared to decide that the same music is already playing.
			if( current.clips[0] == clips[0] )
			{
				Destroy(gameObject);
				return;	
			} else
			{
				// The new box wins when its priority is equal or higher; with both at 100, the
				// current box fades.
				if(current.priority <= priority) current.fade = true;
				else
				{
					Destroy(gameObject);
					return;	
				}
			}
		}
		
		// Real time is used so the 1.5 second start delay also runs while the game is paused.
		nextTime = Time.realtimeSinceStartup + 1.5f;
		
		DontDestroyOnLoad(gameObject);
		if(!ambient)
		{
			if(deparent) transform.parent = null;
			current = this;
		}
		
		StartCoroutine( SubscribeToEvent() );
	}

	public virtual IEnumerator SubscribeToEvent ()
	{
		yield return new WaitForSeconds(0.125f);
		
		Zigfrak.Sub( fadeEvent, gameObject);
	}

	
	public virtual void OnEvent (RegistrarEvent e)
	{
		if( e.eventName != fadeEvent ) return;
		// When requireTarget is set, only events about that object start the fade.
		if( requireTarget && e.obj1 != requireTarget )
			return;
		
		startFading = true;
	}
	
	public virtual void Update ()
	{
		if( !audio )
		{
			gameObject.AddComponent(typeof(AudioSource));
			audio.volume = volume;
			audio.priority = 0;
		}
		
		float fadeVol = 1f;
		// The volume dips over the last 5 seconds of a clip; with 3 seconds left, fadeVol is 0.6.
		if( audio.clip != null && audio.isPlaying ) fadeVol = Mathf.Clamp( ( audio.clip.length - audio.time ) * 0.2f, 0, 1);

		// A time scale of 0 makes deltaTime 0, so a fixed step keeps the volume easing while
		// paused.
		float deltaTime = Time.timeScale != 0 ? Time.deltaTime : 0.02f;
		float myVolume = !overrideVolume ? volume : overrideVolumeLevel;
		
		if( fade )
		{
			audio.volume = Mathf.Lerp( audio.volume, 0, deltaTime * 0.5f );
			// Once it is nearly silent, the fading box removes itself.
			if( audio.volume < 0.01f ) Destroy(gameObject);
		}
		else
		{
			// pause game or missing sound effect, ensure audible music
			if( Time.timeScale == 0 ) audio.volume = Mathf.Lerp( audio.volume, 0.1f * fadeVol, deltaTime );
			// normal
			else audio.volume = Mathf.Lerp( audio.volume, myVolume * fadeVol, deltaTime * 0.5f );

			if(startFading)
			{
				startFading = false;
				fade = true;
			}
			
			else
			{
		
				// Between checks only the volume is updated.
				if(Time.realtimeSinceStartup < nextTime ) return;

				if(!audio.isPlaying)
				{
					// A box that isn't continuous ends after its first clip.
					if(!continuous && played)
					{
						Destroy(gameObject);
						return;
					}
					if(index == previousIndex)
					{
						index = (index+1);
						// Clips cycle in order; with 3 clips the indices run 0, 1, 2, 0.
						if(index >= clips.Length ) index = 0;
					}
					
					previousIndex = index;
					
					audio.clip = clips[index];
					MusicCredits.Announce(audio.clip);
					audio.Play();
					if(ambient) Zigfrak.Bloom();
					played = true;
				}
		
				// The next check comes 10 real seconds later.
				nextTime = Time.realtimeSinceStartup +10;
			}
		}
	}

	public virtual void Main()
	{
	}

}
