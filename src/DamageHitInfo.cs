/*
 * Carries a hit's amount, dealer and target to sibling effect components; disabling clears all
 * three.
 */
using UnityEngine;

public class DamageHitInfo : MonoBehaviour {
	public float amount = 0.0f;
	public TakeDamage dealerTD;
	public TakeDamage targetTD;

	public void OnDisable(){
		amount = 0;
		dealerTD = null;
		targetTD = null;
	}
}
