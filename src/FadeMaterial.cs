/*
 * Fades the material's _TintColor toward transparent white each frame, and ResetStates puts back
 * the colour read in Awake.
 */
using UnityEngine;

[System.Serializable()]
public class FadeMaterial : MonoBehaviour
{
	public float fadeSpeed;
	
	private Color wantColor;
	private Color originalColor;
	
	public FadeMaterial()
	{
		fadeSpeed = 1;
	}
	
	public virtual void  Awake ()
	{	
		wantColor = Color.white;
		// Alpha 0 makes the tint lerp toward full transparency, while its RGB also drifts toward
		// white.
		wantColor.a = 0;
		originalColor = renderer.material.GetColor("_TintColor");
	}
	
	public virtual void  ResetStates ()
	{
		renderer.material.SetColor("_TintColor", originalColor);
	}
	
	public virtual void  Update ()
	{
		renderer.material.SetColor("_TintColor", Color.Lerp(renderer.material.GetColor("_TintColor"), wantColor, Time.deltaTime * fadeSpeed));
	}
}
