/*
 * Draws a full-screen tinted texture whose alpha moves by fadeDir*fadeSpeed per second. Each
 * LateUpdate also eases HDR exposure, HDR tone, the global high-pass cutoff and motion blur back
 * toward their resting values.
 */
using UnityEngine;

[System.Serializable()]
public class FadeInOut : MonoBehaviour
{
	public Texture fadeOutTexture;
	public float fadeSpeed;
	public int drawDepth;
	
	public Color color;
	public float alpha;
	/// <summary>
	/// A value of -1 fades the overlay out and +1 fades it in; because alpha starts at 1, the
	/// default setup starts fully covered.
	/// </summary>
	public int fadeDir;
	
	private oatHDR hdr;
	private float origTone;
	
	private MotionBlur motionBlur;
	
	public FadeInOut()
	{
		fadeSpeed = 0.3f;
		drawDepth = 1000;
		color = Color.white;
		alpha = 1;
		fadeDir = -1;
	}
	
	public virtual void  Awake ()
	{
		hdr = GetComponent<oatHDR>();
		
		// Awake requires an oatHDR on the same object, and the tone it reads there becomes the
		// value that LateUpdate eases back toward.
		origTone = hdr.tone;
		
		motionBlur = GetComponent<MotionBlur>();
	}
	
	public virtual void  LateUpdate ()
	{
		alpha += fadeDir * fadeSpeed * Time.deltaTime;
		// Clamped to 0..1, so at the default speed of 0.3 a full fade from 1 to 0 takes about 3.3
		// seconds.
		alpha = Mathf.Clamp01(alpha);
		
		hdr.exposure = Mathf.Lerp(hdr.exposure, Options.exposure*0.01f, Time.deltaTime * 2);
		hdr.tone = Mathf.Lerp(hdr.tone, origTone, Time.deltaTime);
		
		if (Zigfrak.highPass != null)
			Zigfrak.highPass.cutoffFrequency = Mathf.Lerp(
				Zigfrak.highPass.cutoffFrequency,
				10,
				Time.deltaTime
			);
		
		if (motionBlur != null)
			motionBlur.blurAmount =
				Mathf.Lerp(motionBlur.blurAmount, 0.125f, Time.deltaTime * 0.5f);
	}
	
	public virtual void  OnGUI ()
	{
		GUI.color = color;
		Color faded = GUI.color;
		faded.a = alpha;
		GUI.color = faded;
		
		GUI.DrawTexture(
			new Rect(0, 0, Screen.width, Screen.height),
			fadeOutTexture
		);
		GUI.color = Color.white;
		
		GUI.depth = drawDepth;
	}
}
