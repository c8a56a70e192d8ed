/*
 * Grows its GameObject's uniform scale from zero at two units per second, so it reaches the final
 * scale of 2 after one second. It then removes only this component and leaves the object at that
 * size.
 */
using UnityEngine;

namespace SYSALIN {
    public class Pop : MonoBehaviour {
        private AudioSource audio_pop;
	    float curScale;
	    Vector3 tmpv3;
	    bool sndPlayed;

	    void Start () {
		    curScale = 0f;
		    sndPlayed = false;
	    }

	    void Update () {
		    curScale += 2f * Time.deltaTime;
		    if (curScale >= 2f)
		    {
			    curScale = 2f;
			    if (!sndPlayed)
			    {
				    sndPlayed = true;
			    }
			    tmpv3.x = tmpv3.y = tmpv3.z = curScale;
			    transform.localScale = tmpv3;
			    Destroy (this);
		    }
		    else
		    {
			    tmpv3.x = tmpv3.y = tmpv3.z = curScale;
			    transform.localScale = tmpv3;
		    }
	    }
    }
}
