/*
 * Warms up objects before play. Queued instances are activated one batch per frame at a point far
 * from the level, with the main camera aimed at that point, and all are destroyed once every one
 * has been placed. Meanwhile a loading bar grows across the screen. Callers queue objects with
 * add, call setup, and then call update each frame while it returns true.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

namespace SYSALIN {
    public class Preload {
        public static RectTransform loadingBarRectTransform;
        Stack poolsToPreload;
        int totalToPreload;
        int totalPreloaded;
        int preloadPerFrame;
        public Preload() {
	        poolsToPreload = new Stack ();
	        placedGameObjs = new Stack();
	        totalToPreload = preloadPerFrame = totalPreloaded = 0;
	        done = false;
	        skipped = false;
        }
        /// <summary>
        /// Returns true while placing objects, true once more on the first call after everything
        /// has been placed and destroyed, and false after that.
        /// </summary>
        public bool update() {
	        if (done)
	        {
		        while (placedGameObjs.Count>0)
		        {
			        tmp_go = placedGameObjs.Pop() as GameObject;
			        // remove particle system sounds
			        ParticleSystem ps_tmp = tmp_go.GetComponent<ParticleSystem>();
			        if (ps_tmp!=null)
			        {
				        ps_tmp.Stop();
			        }
			        Object.Destroy(tmp_go);
		        }
		        if (!skipped) {
			        skipped = true;
			        return true;
		        } else {
			        return false;
		        }
	        }
	        else
	        {
		        for (int i=0; i<preloadPerFrame; i++)
		        {
		        	tmp_go = poolsToPreload.Pop() as GameObject;
			        tmp_go.SetActive(true);
			        tmp_go.transform.position = new Vector3(-1000f, 1000f, -1000f);
			        Rigidbody rb_tmp = tmp_go.GetComponent<Rigidbody>();
			        if (rb_tmp!=null)
			        {
				        // Collisions are switched off so the warm-up copies stacked at the same
				        // position do not push one another.
				        rb_tmp.detectCollisions = false;
			        }
			        placedGameObjs.Push(tmp_go);
			        // done is set as soon as the queue runs dry, even in the middle of a batch, so
			        // the next call takes the cleanup branch. The queue must hold at least one
			        // object on the first call, because Pop on an empty Stack throws.
			        if (poolsToPreload.Count==0) 
			        {
				        done = true;
				        break;
			        }
		        }
		        totalPreloaded += preloadPerFrame;
		        if (loadingBarRectTransform) {
			        tmpv2 = loadingBarRectTransform.offsetMax;
			        // Example: with 4 objects, one per frame, on an 800-pixel-wide screen,
			        // offsetMax.x becomes 800 / 4 * (1 + 1) = 400 after the first frame.
			        tmpv2.x = ((float)Screen.width / totalToPreload) * (totalPreloaded+1);
			        loadingBarRectTransform.offsetMax = tmpv2;
		        }
		        return true;
	        }
        }
        public void reset() {
	        poolsToPreload.Clear ();
	        totalToPreload = preloadPerFrame = 0;
        }
        public void add(int poolIdx) {
	        poolsToPreload.Push(poolIdx);
        }
        public void add(GameObject prefab) {
	        poolsToPreload.Push(GameObject.Instantiate(prefab));
        }
        public void setup() {
            // The camera sits straight above the point where update places the objects and looks
            // down at it, so they are rendered while they sit there.
            Camera.main.transform.position = new Vector3(-1000f, 2000f, -1000f);
            Camera.main.transform.LookAt(new Vector3(-1000f, 1000f, -1000f));
            totalToPreload = poolsToPreload.Count;
	        if (totalToPreload < 500)
	        {
		        preloadPerFrame = totalToPreload;
	        }
	        else
	        {
		        preloadPerFrame = totalToPreload / 120;
	        }
			preloadPerFrame = 1;
        }
        GameObject tmp_go;
        Stack placedGameObjs;
        bool done;
        Vector2 tmpv2;
        float test_pause;
        bool skipped;
    }
}
