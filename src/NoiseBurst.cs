/*
 * When added, raises the grain and clears the scratches on the main camera's NoiseEffect, caching
 * that filter statically, then removes this component after ten seconds.
 */
using UnityEngine;
using System;
using Boo.Lang.Runtime;
using UnityScript.Lang;

[Serializable]
public class NoiseBurst : MonoBehaviour
{
	private static NoiseEffect filter;
	private static NoiseBurst current;
	
	public NoiseBurst()
	{
	}
	
	public virtual void Awake()
	{
		if (current)
		{
			Destroy(current);
			current = this;
		}
		if (!filter)
		{
			filter = (NoiseEffect)Zigfrak.game.mainCamera.gameObject.GetComponent(typeof(NoiseEffect));
		}
		filter.grainIntensityMax = 2.5f;
		filter.scratchIntensityMin = 0;
		filter.scratchIntensityMax = 0;
		Destroy(this, 10f);
	}
	
	public virtual void Main()
	{
	}
}
