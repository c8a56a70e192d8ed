/*
 * Fixed-size object pools. Each Pool instantiates its prefab a set number of times up front,
 * deactivates the copies and keeps them on a Stack. The static pools array, indexed by the *_IDX
 * constants, lets Prefab.returnToPool and GOActivity push objects back by index. Callers pop a
 * GameObject, position and activate it, and the object returns itself when finished.
 */
using UnityEngine;
using System.Collections;

namespace SYSALIN {
    public class Pool {
	    public const int TANK_IDX = 1;
	    public const int TANK_BROKEN_IDX = 2;
	    public const int FIRE_SMALL_IDX = 3;
	    public const int FIRE_IDX = 4;
	    public const int EXPLOSION_MEDIUM_IDX = 5;
	    public const int EXPLOSION_STANDARD_IDX = 6;
	    public const int EXPLOSIONS_LARGE_IDX = 7;
	    public const int TANK_SHELL_IDX = 8;
	    public const int WATER_SPLASHES_TANKS_IDX = 9;
	    public const int WATER_SPLASHES_BULLETS_IDX = 10;
        public const int BURST_IDX = 11;
	    public const int ACTIVITIES_IDX = 49;
	    public const int MAX_ACTIVITIES_INSTANT = 50;
	    public const int MAX_ACTIVITIES = 50;
	    public const int MAX_TANKS = 12;
	    public const int MAX_TANKS_BROKEN = 50;
	    public const int MAX_FIRE_SMALL = 12;
	    public const int MAX_FIRE = 50;
	    public const int MAX_EXPLOSION_MEDIUM = 12;
	    public const int MAX_EXPLOSION_STANDARD = 12;
	    public const int MAX_EXPLOSIONS_LARGE = 12;
	    public const int MAX_TANK_SHELLS = 12;
	    public const int MAX_WATER_SPLASHES_TANKS = 12;
	    public const int MAX_WATER_SPLASHES_BULLETS = 12;
        public const int MAX_BURSTS = 6;
	    /// <summary>
	    /// There are fifty slots, and the constants use indexes 1 to 11 and 49. A pool's size caps
	    /// how many of its objects can be out at once, because Pop on an empty Stack throws
	    /// InvalidOperationException.
	    /// </summary>
	    public static Pool[] pools = new Pool[50];
        public static bool tank_bug_switch = false;
        public Stack pool;
        public Pool(int pool_idx, GameObject prefab, int total)
        {
	        pool = new Stack ();
	        for (int i=0; i<total; i++) {

				// Once per run, guarded by the static switch, the first pool built from a prefab
				// named tank_body creates and destroys one extra instance before its first pooled
				// copy.
				if (!tank_bug_switch && prefab.name=="tank_body")
				{
                    GameObject go = GameObject.Instantiate(prefab);
					GameObject.Destroy(go);
					tank_bug_switch = true;
				} 
				GameObject g = GameObject.Instantiate(prefab);
				// returnToPool uses the index stored here, so it must match the slot this Pool is
				// placed in.
				g.GetComponent<Prefab>().belongsToPool = pool_idx;
		        g.SetActive(false);
		        pool.Push(g);
	        }
        }

        public Pool(GameObject prefab, int total) {
	        pool = new Stack ();
	        for (int i=0; i<total; i++) {
		        GameObject g = GameObject.Instantiate(prefab);
		        g.GetComponent<GOActivity>().belongsToPool = ACTIVITIES_IDX;
		        g.SetActive(false);
		        pool.Push(g);
	        }
        }
    }
}
