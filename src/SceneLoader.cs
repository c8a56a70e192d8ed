/*
 * Starts a scene change. Start mutes audio, makes sure one shared preload canvas exists, wires
 * that canvas's first three images into Fade and the loading bar, and starts a fade. Update then
 * waits for the first-time and status flags, skips one frame, waits for Gameplay.FadeComplete and
 * loads targetScene.
 */
using UnityEngine;
using UnityEngine.UI;
using SYSALIN;

namespace SYSALIN {
    public class SceneLoader : MonoBehaviour {
	    public GameObject pf_preloadcanvas;
	    public GameObject pf_preloadcanvasblack;
	    public static GameObject prefab_preloadcanvas;
	    public static GameObject prefab_preloadcanvasblack;
        public static GameObject PreloadCanvasGO;
        public static Canvas PreloadCanvas;
        public static bool FirstTime = true;
        public static bool StatusCheckCompleted;
        public string targetScene;
        void Start () {
		    AudioListener.volume = 0;
		    if (prefab_preloadcanvas == null) {
			    prefab_preloadcanvas = pf_preloadcanvas;
		    }
            if (prefab_preloadcanvasblack == null)
            {
                prefab_preloadcanvasblack = pf_preloadcanvasblack;
            }
            // Unity's == null is also true for a destroyed object, so the shared canvas is created
            // again if a scene change destroyed it.
            if (PreloadCanvasGO == null) {
			    PreloadCanvasGO = GameObject.Instantiate(prefab_preloadcanvas);
		    }
		    PreloadCanvas = PreloadCanvasGO.GetComponent<Canvas>();
		    // The canvas needs at least three Image components. The third one's RectTransform
		    // becomes Preload's loading bar.
		    Image[] imgs = PreloadCanvasGO.GetComponentsInChildren<Image>();
		    Fade.preloadImg1 = imgs [0];
		    Fade.preloadImg2 = imgs [1];
		    Fade.preloadImg3 = imgs [2];
		    Preload.loadingBarRectTransform = Fade.preloadImg3.gameObject.GetComponent<RectTransform>();
		    skipFrame = true;
		    Fade f = gameObject.AddComponent<Fade>();
		    f.fadeMode = 0;
	    }

	    void Update () {
	     	
		    if (FirstTime || !StatusCheckCompleted)
		    {
			    return;
		    }
            if (skipFrame) {
			    skipFrame = false;
		    } else {
			    if (Gameplay.FadeComplete) {
    	            Application.LoadLevel(targetScene);
		            Destroy(this);
			    }
		    }
	    }
	    bool skipFrame;
    }
}
