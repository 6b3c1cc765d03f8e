/*
 * Fades the material's _BumpAmt distortion toward zero each frame, and ResetStates restores the
 * value read in Awake.
 */
using UnityEngine;

[System.Serializable()]
public class DistortionLessen : MonoBehaviour
{
	public float fadeSpeed;
	
	private float originalAmt;
	
	public DistortionLessen()
	{
		fadeSpeed = 2.5f;
	}
	
	public virtual void  Awake ()
	{
		originalAmt = renderer.material.GetFloat("_BumpAmt");
	}
	
	public virtual void  ResetStates ()
	{
		renderer.material.SetFloat("_BumpAmt", originalAmt);
	}
	
	public virtual void  Update ()
	{
		// Each frame closes fadeSpeed*deltaTime of the remaining gap; for example, 2.5*0.02
		// removes 5% per frame.
		renderer.material.SetFloat(
			"_BumpAmt",
			Mathf.Lerp(renderer.material.GetFloat("_BumpAmt"), 0, Time.deltaTime * fadeSpeed)
		);
	}
}
