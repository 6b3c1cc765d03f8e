/*
 * Flashes the attached light to full intensity at randomized intervals and lets it decay toward
 * zero in between.
 */
using UnityEngine;

[System.Serializable()]
public class Flicker : MonoBehaviour
{
	private float nextBlast;
	private Light myLight;
	
	public float intensity;
	public float baseTime;
	public float baseFlicker;
	public bool once;
	
	public Flicker()
	{
		intensity = 2.5f;
		baseTime = 0.5f;
		baseFlicker = 0.5f;
	}
	
	public virtual void  Start ()
	{
		myLight = light;
	}
	
	public virtual void  ResetStates ()
	{
		if (!myLight)
		{
			myLight = light;
			if (!myLight)
			{
				Debug.LogError(name + " has no light to flicker", transform);
				return;
			}
		}
		
		myLight.intensity = intensity;
	}
	
	public virtual void  Update ()
	{
		// With once set, the light only decays; otherwise a new flash comes every baseTime plus up
		// to baseFlicker seconds, which is 0.5 to 1.0 seconds by default.
		if (once || Time.time <= nextBlast)
		{
			myLight.intensity = Mathf.Lerp(myLight.intensity, 0, Time.deltaTime * 2);
		}
		else
		{
			nextBlast = Time.time + baseTime + Random.value * baseFlicker;
			myLight.intensity = intensity;
		}
	}
}
