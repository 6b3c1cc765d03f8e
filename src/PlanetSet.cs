/*
 * Holds an inspector-assigned array of planet transforms, with no behaviour of its own.
 */
using UnityEngine;

public class PlanetSet : MonoBehaviour
{
	public Transform[] planets;
}
