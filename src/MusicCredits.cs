/*
 * Prints a music clip's name and artist to the status console once per clip, through the static
 * current instance that Awake sets.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Boo.Lang.Runtime;
using UnityScript.Lang;

[Serializable]
public class MusicCredits : MonoBehaviour
{
	public List<AudioClip> clips;
	public String[] artists;
	private Dictionary<AudioClip, bool> seen;

	public static MusicCredits current;
	
	
	public MusicCredits()
	{
	}
	
	public virtual void Awake()
	{
		seen = new Dictionary<AudioClip, bool>();
		current = this;
	}
	
	public static void Announce(AudioClip clip)
	{
		if (!Options.announceMusicTracks)
		{
			return;
		}
		if (current == null)
		{
			return;
		}
		if (current.seen.ContainsKey(clip))
		{
			return;
		}
		// Marked before the list check, so a clip missing from the list also returns early on
		// later calls.
		current.seen[clip] = true;
		if (!current.clips.Contains(clip))
		{
			return;
		}
		int num = current.clips.IndexOf(clip);
		StatusConsole.Write("Song: " + clip.name, Color.green);
		// The artist is read at the clip's index in clips, so the two lists must stay in the same
		// order.
		StatusConsole.Write("Artist: " + current.artists[num], Color.green);
	}
	
	public virtual void Main()
	{
	}
}
