/*
 * Stores bullet force and mass, and takes the player as its source on Awake.
 */
using System;
using UnityEngine;

[Serializable]
public class VelocityCalculatorTest : MonoBehaviour {
	private Transform source;
	private Transform target;
	
	public float bulletForce;
	public float bulletMass;
	
	public virtual void Awake () {
		source = Zigfrak.player;
	}
}
