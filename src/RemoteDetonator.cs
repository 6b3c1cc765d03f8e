/*
 * On its first Update, arms every Timebomb within maxDistance whose filterName exactly equals this
 * one's and reports how many it found. It then destroys its own object, so each use acts once.
 */
using UnityEngine;

//This script belongs to the item that acts as the
//remote detonator effect for remote bombs.
public class RemoteDetonator  : MonoBehaviour
{
	public string filterName;
	public int maxDistance;
	public string message;
	
	public RemoteDetonator ()
	{
        filterName = string.Empty;
        maxDistance = 25000;
	}
	
	//--
	public virtual void Update ()
	{
		// The main camera's culling mask serves as the layer mask, so only colliders on layers
		// that camera renders are searched.
		Collider[] items = Physics.OverlapSphere(transform.position, maxDistance, Zigfrak.game.mainCamera.cullingMask);
		int clickBombCounter = 0;
		string clickBombName = null;
		foreach(Collider item in items)
		{
			if(!item)
			{
				continue;
			}
			foreach(Timebomb tb in item.GetComponentsInChildren(typeof(Timebomb)))
			{
				if(!tb)
				{
					continue;
				}
				if(tb.filterName != filterName)
				{
					continue;
				}
				if(!tb.isArmed)
					tb.isArmed = true;
				// Bombs that were already armed still count toward the reported total.
				clickBombCounter ++;
				clickBombName = tb.name;
			}
		}
		
		if(clickBombCounter == 1)
			SubtitleConsole.Write("Activated " + clickBombName, Zigfrak.game.orange);
		else if(clickBombCounter > 1)
			SubtitleConsole.Write("Activated " + clickBombCounter + " remote bombs", Zigfrak.game.orange);
		else
			SubtitleConsole.Write("No remote bombs in range (" + TargetAcquireUI.ShortNumber(maxDistance) + ")", Zigfrak.game.red);
		if(clickBombCounter != 0 && message != null && message != string.Empty)
			SubtitleConsole.Write(message, Zigfrak.game.red);
		
		Destroy(gameObject);
	}
}
