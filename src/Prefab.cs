/*
 * Marks a pooled object with its pool index so it can deactivate itself and push itself back onto
 * that pool's Stack.
 */
using UnityEngine;
using SYSALIN;

namespace SYSALIN {
    public class Prefab : MonoBehaviour {
	    public int belongsToPool;
	    public void returnToPool() {
		    this.gameObject.SetActive(false);
		    Pool.pools[belongsToPool].pool.Push(this.gameObject);
	    }
    }
}
