using UnityEngine;

namespace SYSALIN
{
	/// <summary>
	/// Pooled fire; starts its sound and particles on the first frame after each reuse.
	/// </summary>
	public class Fire : MonoBehaviour
	{
		private ParticleSystem ps;
		/// <summary>
		/// Public so FireRemove can clear it and make the next reuse replay.
		/// </summary>
		public bool initialized;
		private AudioSource burning;
		
		private void Awake()
		{
			ps = GetComponent<ParticleSystem>();
			initialized = false;
			burning = GetComponent<AudioSource> ();
		}

		private void Update()
		{
			if(!initialized)
			{
				if(burning != null)
				{
					// FireRemove faded the volume out when this fire was last put out.
					burning.volume = 1f;
					burning.Play();
				}
				ps.Play();
				initialized = true;
			}
		}
	}
}
