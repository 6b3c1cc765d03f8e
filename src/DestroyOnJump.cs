/*
 * Registers its GameObject with Zigfrak.Sub for the UsedJumpDrive event on Awake, and destroys
 * that GameObject when OnEvent receives that event.
 */
using UnityEngine;

[System.Serializable()]
public class DestroyOnJump : MonoBehaviour
{
	public virtual void  Awake ()
	{
		Debug.LogError("FIXME: " + name + " is still using DestroyOnJump");
		
		Zigfrak.Sub(ZigEvent.UsedJumpDrive, gameObject);
	}
	
	public virtual void  OnEvent ( RegistrarEvent  @event  )
	{
		if (@event.eventName == ZigEvent.UsedJumpDrive)
		{
			Destroy(gameObject);
		}
	}
}
