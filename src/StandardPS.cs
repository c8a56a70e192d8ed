/*
 * Plays a pooled particle effect and its sound on the first frame after activation, and returns
 * the object to its pool once the particle system stops. Resetting initialized before returning
 * lets the next activation play again.
 */
using UnityEngine;

namespace SYSALIN {
    public class StandardPS : MonoBehaviour {
	    ParticleSystem ps;
	    AudioSource audio;
	    bool initialized;
	    Prefab prefab;
        void Awake ()	{
		    ps = GetComponent<ParticleSystem> ();
		    prefab = GetComponent<Prefab>();
		    audio = GetComponent<AudioSource> ();
		    if (audio)
		    {
			    audio.volume = 1f;
		    }
		    initialized = false;
	    }

	    void Update () {
		    if (!initialized)
		    {
			    if (audio)
			    {
				    audio.Play();
			    }
			    ps.Play();
			    initialized = true;
		    }
		    if (!ps.isPlaying)
		    {
			    initialized = false;
			    prefab.returnToPool();
		    }
	    }
    }
}
