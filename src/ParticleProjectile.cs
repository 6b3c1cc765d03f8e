/*
 * Stretches the particle streaks with the speed of the parent's rigidbody, which the parent must
 * have. Emitter and renderer stay hidden while there is no player or the main camera is off.
 */
using UnityEngine;

public class ParticleProjectile : MonoBehaviour
{
	private ParticleEmitter e;
	private ParticleRenderer p;
	
	public float maxRange		= 500f;
	public Material dustMaterial;
	public Material warpMaterial;
	
	private Camera mainCamera;
	private Camera galaxyCamera;
	private Camera prevCamera;
	
	public virtual void Awake() 
	{
		e = particleEmitter;
		p = GetComponent<ParticleRenderer>();
	}

	public virtual void LateUpdate() 
	{
		if(!Zigfrak.game) { return; }
	
		if(!mainCamera)
		{
			mainCamera	= Zigfrak.game.mainCamera;
			galaxyCamera	= Zigfrak.game.galaxyCamera;
		}
	
		if(!Zigfrak.player || !mainCamera.enabled)
		{
			e.enabled = false;
			p.enabled = false;
			return;
		}
		
		if(!e.enabled)
		{
			e.enabled = true;
			p.enabled = true;
		}
		
		Vector3 velocity	= transform.parent.rigidbody.velocity;
		// Streak length is 5% of the speed, capped at 100: 400 units/s gives 20, and anything from
		// 2000 up gives 100.
		float len		= velocity.magnitude * 0.05f;

		if(len > 100) { len = 100; }

		p.lengthScale	= len;
	}
}
