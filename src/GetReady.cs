/*
 * Shows a countdown text once enabled; at zero it plays the shared go sound and removes the text
 * and itself.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SYSALIN {
public class GetReady : MonoBehaviour
{
	//// Prefabs:

	public GameObject prefab_toplefttext;

	//// Spremišta varijabli (settings / globals)

        private Tank host;
        
        // GUI
        
        GameObject getready;
        Text getready_text;
        float tmpf;
        
	//// Start/update

	void Start()
	{
		if(Gameplay.gameMode == 1)
			host = Gameplay.directHeroGO.GetComponent<Tank>();
		
		//..
		
        getready = GameObject.Instantiate(prefab_toplefttext);
        getready_text = getready.GetComponentInChildren<Text>();
        getready_text.text = "Get Ready: 10";
	}
	
    void Update()
    {
        // tmpf equals 6 minus the seconds since host.firingStarted: 2.5 s after it gives 3.5,
        // shown as 3, and the text is removed at 6 s.
        tmpf = 11.0f - (5.0f + Time.time - host.firingStarted);
        getready_text.text = "Get Ready: " + ((int)tmpf);
        if((int)tmpf <= 0)
        {
        	Gameplay.audio_go.Play();     
        	//..
	        Destroy(getready);
	        Destroy(this);
        }
    }
}

}
