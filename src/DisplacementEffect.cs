/*
 * Moves the Item's owner straight backwards by range on the first LateUpdate, then destroys
 * itself. The destination is tested with an overlap sphere sized by the owner's collider, and any
 * hit cancels the move.
 */
using System;
using Boo.Lang.Runtime;
using UnityEngine;

[Serializable]
public class DisplacementEffect : MonoBehaviour // Warps owner a certain distance (and destroy self)
{
	private Item item;
	private Vector3 startPosition;
	private Vector3 targetPosition;
	public int range;
	public DisplacementEffect()
	{
		this.range = 50000;
	}

	public virtual void LateUpdate()
	{
		if (!this.item)
		{
			this.item = this.transform.GetComponent<Item>();
			if (this.item.owner == Zigfrak.player)
			{
				Zigfrak.Flash();
			}
			this.startPosition = this.item.owner.position;
			// The move is against the owner's facing: with range 50000 and forward (0,0,1), the
			// target is start plus (0,0,-50000).
			this.targetPosition = this.startPosition + this.item.owner.forward * (float)this.range * -1;
			bool wayBlocked = false;
			foreach (Collider thing in Physics.OverlapSphere(this.targetPosition, this.item.owner.collider.bounds.size.magnitude, Zigfrak.game.mainCamera.cullingMask))
			{
				if (this.item.owner == Zigfrak.player)
				{
					StatusConsole.Write("Displacement Failed: Solid object in the way");
				}
				wayBlocked = true;
			}
			if (wayBlocked)
			{
				UnityEngine.Object.Destroy(this.transform.gameObject);
			}
			else
			{
				this.item.owner.rigidbody.isKinematic = true;
				this.item.owner.position = this.targetPosition;
				if (this.item.owner == Zigfrak.player)
				{
					// For the player the camera's parent is moved as well, so the view follows the
					// jump.
					Zigfrak.game.mainCamera.transform.parent.position = this.targetPosition;
					Zigfrak.game.mainCamera.fieldOfView = 75;
				}
				this.item.owner.rigidbody.isKinematic = false;
				// Clearing the combat timer takes the owner out of combat after the jump.
				this.item.ownerInventory.combatUnit.ta.combatTimer = 0;
				UnityEngine.Object.Destroy(this.transform.gameObject);
			}
		}
	}
	public virtual void Main()
	{
	}

}
