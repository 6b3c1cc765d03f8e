/*
 * Aims a line-renderer laser at the owning unit's combat target while the target is within
 * scanRange, stretching the line to the target distance and drawing it in colors[0]. Otherwise it
 * extends the line to beamRange, eases back to the rotation saved in Awake and draws it in
 * colors[1].
 */
using UnityEngine;

[System.Serializable]
public partial class LaserFinder : MonoBehaviour
{
	Item item;
	Quaternion origRot;
	LineRenderer line;

	public Color[] colors;
	public float beamRange = 40000f;
	public float scanRange = 200000f;
	public bool useLocalRotation;
	public TargetAcquire ta;

	public virtual void ResetStates()
	{
		if(useLocalRotation)
			transform.localRotation = origRot;
		else
			transform.rotation = origRot;
	}

	public virtual void Awake()
	{
		item = transform.parent.GetComponent<Item>();

		if(useLocalRotation)
			origRot = transform.localRotation;
		else
			origRot = transform.rotation;

		line = GetComponent<LineRenderer>();
	}

	public virtual void LateUpdate()
	{
		if(!ta)
		{
			// The targeting component is found lazily through the parent item's owner and cached.
			// Until it exists, nothing is drawn.
			if(!item || !item.ownerInventory || !item.ownerInventory.combatUnit) return;
			CombatUnit cu = item.ownerInventory.combatUnit;
			ta = cu.ta;
		}

		bool targeted = false;

		if(ta.combatTarget && ta.combatTarget.gameObject.active)
		{
			float distance = Vector3.Distance(transform.position, ta.combatTarget.position);

			if(distance <= scanRange)
			{
				line.SetPosition(1, new Vector3(0, 0, distance));
				targeted = true;
			}
		}

		if(targeted)
		{
			// A lerp factor of deltaTime × 4 eases the turn. At 60 fps it moves about 6.7% of the
			// remaining angle each frame.
			transform.rotation = Quaternion.Lerp(transform.rotation,
				Quaternion.LookRotation(ta.combatTarget.position - transform.position),
				Time.deltaTime * 4);

			line.SetColors(colors[0], Color.black);
		}

		else
		{
			line.SetPosition(1, new Vector3(0, 0, beamRange));

			if(useLocalRotation)
				transform.localRotation = Quaternion.Lerp(transform.localRotation, origRot, Time.deltaTime * 4);
			else
				transform.rotation = Quaternion.Lerp(transform.rotation, origRot, Time.deltaTime * 4);

			line.SetColors(colors[1], Color.black);
		}
	}
}
