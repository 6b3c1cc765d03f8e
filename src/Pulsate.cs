/*
 * Pulses a material's _TintColor between its original color and black, with a cycle of fadeSpeed
 * seconds, and holds it at black while the owning unit is disabled. The component destroys itself
 * if the chosen material is missing or lacks _TintColor. The unit is found by looking for a
 * TakeDamage on this object, then its parent, then its grandparent, and shield animation is driven
 * from here every frame.
 */
using UnityEngine;
[System.Serializable]
public class Pulsate : MonoBehaviour
{
	public float fadeSpeed = 5;
	TakeDamage td;
	Material material;
	public Color originalColor;
	public int materialIndex = -1;
	public virtual void Start() 
	{
		ResetStates();
	}
	public virtual void ResetStates()
	{
		MeshRenderer renderer = GetComponent<MeshRenderer>();
		// The default index of -1 selects the second-to-last material.
		if(renderer && materialIndex == -1)  materialIndex = renderer.materials.Length - 2;
		if(renderer && materialIndex >= 0 &&renderer.materials.Length > materialIndex) material = renderer.materials[materialIndex];
		if(!material) Object.Destroy(this);
		else if(!material.HasProperty("_TintColor")) Object.Destroy(this);
		else
		{
			originalColor = material.GetColor("_TintColor");
			td = (TakeDamage)GetComponent<TakeDamage>();
			if(td == null && transform.parent != null) td = (TakeDamage)transform.parent.GetComponent<TakeDamage>();
			if(td == null && transform.parent != null && transform.parent.parent != null) td = (TakeDamage)transform.parent.parent.GetComponent<TakeDamage>();
		}

	}
	public virtual void Update () 
	{
		if(!material) return;
		if(!material.HasProperty("_TintColor")) Object.Destroy(this);
		else
		{
			if(td) td.AnimateShields();
			Color targetColor = default(Color);
			// For the first half of each cycle the target is the original color, and for the
			// second half it is black; with fadeSpeed 5, that is 0–2.5 s and 2.5–5 s. Lerping by
			// deltaTime eases toward the target.
			if(td && td.IsUnitDisabled())
				targetColor = Color.black;
			else if(Time.time % fadeSpeed < fadeSpeed * .5f)
				targetColor = originalColor;
			else targetColor = Color.black;
			material.SetColor("_TintColor", Color.Lerp(material.GetColor("_TintColor"), targetColor, Time.deltaTime));
		}
	}
}
