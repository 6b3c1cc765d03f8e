/*
 * Keeps the instance with the largest maxDistance in the static playerRemote; a later instance
 * replaces it only with a strictly greater range.
 */
using UnityEngine;

// Keep a script that assigns the remote
public class RemoteControl : MonoBehaviour
{
	public static RemoteControl playerRemote;
	
	public static float defaultDistance = 50000;
	
	public Item item;
	public float maxDistance = 75000;
	
	public virtual void Awake ()
	{	
		if(!playerRemote || !(playerRemote.maxDistance >= this.maxDistance))
		{
			playerRemote = this;
		}
	}
}
