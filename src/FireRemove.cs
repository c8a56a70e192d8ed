/*
 * Puts out a pooled fire: it stops particle emission on its first update and fades the sound out
 * over one second. Three seconds after Awake it removes itself, marks the Fire to replay, and
 * returns the object to the pool.
 */
using UnityEngine;

namespace SYSALIN
{
	public class FireRemove : MonoBehaviour
	{
		private float startTime;
		private ParticleSystem ps;
		private AudioSource audio;
		private bool initialized;
		
		private void Awake()
		{			
			startTime = Time.time;
			ps = GetComponent<ParticleSystem>();
			audio = GetComponent<AudioSource> ();
			if(audio)
				audio.volume = 1f;
			initialized = false;
		}
		
		void Update ()
		{
			if(!initialized)
			{
				ps.Stop();
				initialized = true;
			}
			if(audio){
				audio.volume -= Time.deltaTime;
				if(audio.volume <= 0.0f){
					audio.volume = 0f;
				}
			}
			if(Time.time-startTime > 3f)
			{
				initialized = false;
				
				Destroy(GetComponent<FireRemove>());
			
				GetComponent<Fire>().initialized = false;
				GetComponent<Prefab>().returnToPool();
			}
		}
	}
}
