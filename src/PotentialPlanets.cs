using System;
using UnityEngine;

/// <summary>
/// What GalaxyMaker may spawn around a body: minPlanets to maxPlanets bodies (inclusive), inner
/// ones from the first planetSets, and with decorationChance (0..1) one of the decorations.
/// </summary>
[Serializable]
public class PotentialPlanets : MonoBehaviour
{
	public int minPlanets;
	public int maxPlanets;
	public PlanetSet[] planetSets;
	public Transform[] decorations;
	public float decorationChance;
}
