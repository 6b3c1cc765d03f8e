/*
 * Each frame eases the grain maximum of the main camera's NoiseEffect toward zero, caching the
 * filter once it is found.
 */
using UnityEngine;
using System;
using Boo.Lang.Runtime;
using UnityScript.Lang;

[Serializable]
public class NoiseFader : MonoBehaviour
{
	private static NoiseEffect filter;
	
	public NoiseFader()
	{
	}
	
	public virtual void Update()
	{
		if (!filter && Camera.main)
		{
			filter = (NoiseEffect)Camera.main.GetComponent(typeof(NoiseEffect));
		}
		if (filter)
		{
			if (filter.grainIntensityMax != 0)
			{
				// Snaps to exactly zero below 0.01, since the lerp alone would only approach zero.
				if (!(filter.grainIntensityMax < 0.01f))
				{
					filter.grainIntensityMax = Mathf.Lerp(filter.grainIntensityMax, 0, Time.deltaTime * 0.5f);
				}
				else
				{
					filter.grainIntensityMax = 0;
				}
			}
		}
	}
	
	public virtual void Main()
	{
	}
}
