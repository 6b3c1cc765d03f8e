/*
 * Toggles a flashlight item's light, line renderer and camera each time the item is used, and
 * plays the on or off sound through the game camera's audio. With a nonzero destroyTimer, the
 * first switch-on starts a countdown. When it ends, an optional replacement item goes into the
 * player's inventory and the flashlight object is destroyed.
 */
using UnityEngine;

public class Flashlight : MonoBehaviour
{
	public AudioClip onSound;
	public AudioClip offSound;
	public Transform child;	
	public float destroyTimer;
	public Item spawnItemOnDestroy;
	
	private bool isDestroying;
	private Item item;
	private bool isActive;
	private LineRenderer line;
	
	//----------------------------
	public virtual void Awake ()
	{
		item = GetComponent(typeof(Item)) as Item;
		line = child.GetComponent(typeof(LineRenderer)) as LineRenderer;
		Zigfrak.Sub(ZigEvent.UsedItem, gameObject);	
	}
	//----------------------------
	public virtual void OnEvent (RegistrarEvent @event)
	{
		if (@event.eventName != ZigEvent.UsedItem || @event.obj1 != gameObject) return;
		isActive = !isActive;
		// isDestroying lets only the first switch-on start the countdown, so later toggles never
		// restart or stack it. A destroyTimer of 0 means no countdown at all.
		if (isActive && !isDestroying && destroyTimer != 0)
		{
			isDestroying = true;
			StartCoroutine(DeactivateFlashlight());
		}
		if (light) light.enabled = isActive;
		if (line) line.enabled = isActive;
		if (camera) camera.enabled = isActive;
		AudioClip sound = !isActive ? offSound : onSound;
		Zigfrak.game.cameraController.audio.PlayOneShot(sound);
	}
	//----------------------------
	public virtual System.Collections.IEnumerator DeactivateFlashlight ()
	{
		yield return new WaitForSeconds(destroyTimer);
		if (spawnItemOnDestroy && Zigfrak.playerInventory != null)
		{
			Item instance = Item.Spawn(spawnItemOnDestroy.name);
			bool isAdded = Zigfrak.playerInventory.AddItem(instance);
			// If the player's inventory refuses the spawned copy, the copy is recycled.
			if(!isAdded) instance.Recycle();
		}
		Destroy(gameObject);
	}
}
