/*
 * Binds the snap drive home to the position manager's last target, saving its name and galaxy
 * under per-save-slot keys that SnapDriveEffect's Home behavior reads.
 */
using UnityEngine;

public class SetSnapDriveHome : MonoBehaviour
{
	public virtual void Awake ()
	{
		Item item = GetComponent(typeof(Item)) as Item;
		Transform target = PositionManager.current.lastTarget;
		if (!target) return;
		string key = "player." + Zigfrak.currentSlot + ".snapHome";
		PlayerPrefs.SetString(key, target.name);
		// The suffix makes this the same snapHomeGalaxy key the Home jump reads.
		PlayerPrefs.SetInt(key + "Galaxy", (int)Zigfrak.currentGalaxy);
		SubtitleConsole.Write("Snap Drive bound to " + target.name + ".", Zigfrak.game.green);
	}
}
