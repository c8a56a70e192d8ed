/*
 * Plays a pooled explosion and returns it to the pool when the particles stop, resetting its flags
 * so a reused object plays again.
 */
using UnityEngine;

namespace SYSALIN
{
	public class Explosion : MonoBehaviour
	{
		private float startTime;
		private ParticleSystem ps;
		private Collider c;
		
		private bool collisionPass;
		
		private bool initialized;
		
		private void Awake()
		{
			initialized = false;
			
			ps = GetComponent<ParticleSystem>();
			c = GetComponent<Collider>();
			if(c != null) c.enabled = false;
			
			collisionPass = false;
		}
		
		void Update ()
		{
			if(!initialized)
			{
				ps.Play();
				initialized = true;
				
				if(c != null) c.enabled = true;
			}
			
			// The first update leaves the collider on and the second turns it off, so it can hit
			// things for one frame only.
			if(!collisionPass)
			{
				collisionPass = true;
			}
			else
			{
				if(c != null)
				{
					if(c.enabled)
					{
						c.enabled = false;
					}
				}
			}

			if(!ps.isPlaying)
			{
				initialized = false;
				collisionPass = false;
			
				GetComponent<Prefab>().returnToPool();
			}
		}
	}
}
