/*
 * Drives a camera-relative dust field. Each frame it picks one source of motion: jump travel, the
 * player's ship, or the main camera. It then sets the particle velocity against that source and
 * aims camera c to match the source camera. prevCamera remembers the last source so the warp or
 * dust material is swapped only when the source changes.
 */
using UnityEngine;

public class ParticleVelocity : MonoBehaviour
{
	private ParticleEmitter e;
	private ParticleRenderer p;
	
	public Camera c;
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
		
		Vector3 velocity	= Vector3.zero;
		
		if(PositionManager.current.IsJumping())
		{
			if(prevCamera != galaxyCamera)
			{
				prevCamera	= galaxyCamera;
				p.material	= warpMaterial;
			}
			
			// Particles move opposite to the source at a tenth of its speed: a velocity of
			// (0,0,200) gives (0,0,-20) and a streak length of 1.
			velocity	= galaxyCamera.velocity * -0.1f;
			
			c.transform.rotation	= galaxyCamera.transform.rotation;
		}
		else if(Zigfrak.player.gameObject.active)
		{
			if(prevCamera != mainCamera)
			{
				prevCamera	= mainCamera;
				p.material	= dustMaterial;
			}
			
			velocity	= Zigfrak.player.rigidbody.velocity * -0.1f;
			
			c.transform.rotation	= mainCamera.transform.rotation;
		}
		else
		{
			if(prevCamera != mainCamera)
			{
				prevCamera	= mainCamera;
				p.material	= dustMaterial;
			}
			
			velocity	= mainCamera.velocity * -0.1f;
			
			c.transform.rotation	= mainCamera.transform.rotation;
		}
		
		c.fieldOfView	= mainCamera.fieldOfView;
		c.rect		= mainCamera.rect;
		
		// On every other frame, particles beyond maxRange on any axis get negative energy so the
		// emitter removes them. The array and each Particle are copies, so both have to be written
		// back.
		if(Time.frameCount % 2 == 0)
		{
			Particle[] particles	= e.particles;
			for(int i = 0; i < particles.Length; i++)
			{
				Particle particle	= particles[i];
			
				Vector3 pos	= particle.position;
			
				if(Mathf.Abs(pos.x) > maxRange || Mathf.Abs(pos.y) > maxRange || Mathf.Abs(pos.z) > maxRange)
				{
					particle.energy = -1;
				}
				else
				{
					particle.velocity = velocity;
				}
				
				particles[i]	= particle;
			}	
		
			e.particles = particles;
		}
		
		float len		= velocity.magnitude * 0.05f;

		if(len > 100) { len = 100; }

		p.lengthScale	= len;
	}
}
