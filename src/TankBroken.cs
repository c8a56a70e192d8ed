using UnityEngine;

namespace SYSALIN {
	/// <summary>
	/// Tank broken. 
	/// </summary>
	public class TankBroken : MonoBehaviour {
		/// <summary>
		/// Cleared in Awake and by backToPool, so each use of a pooled wreck is thrown once.
		/// </summary>
		bool explosionForcesApplied;
		bool sounds_played; // if danger sounds played
		public bool player;		
		Rigidbody rbb;
		AudioSource audio;
		bool fireRemoved;
		float startTime; // time from the moment tank booms
		Vector3 tmpv3;
		bool waterSplash;
		
		bool initialized;
		
		GameObject tmp_go;
		GameObject fire;
		bool fireStarted;
		Rigidbody rb;
		
		void Awake() {
			explosionForcesApplied = false;
			rbb = GetComponent<Rigidbody>();
			
			initialized = false;
			rb = GetComponent<Rigidbody>();
		}
		
		// Update is called once per frame
		void Update () {
			// Runs on the first frame after each activation, because backToPool clears the flag so
			// a reused tank takes a fresh flame and start time.
			if (!initialized) {
				sounds_played = false;
				startTime = Time.time;
				waterSplash = fireRemoved = false;
				fire = Pool.pools[Pool.FIRE_IDX].pool.Pop() as GameObject; // getting flame
				fireRemoved = false;
				fireStarted = false;
				initialized = true;
			}
			
			if (!sounds_played) {
				fire.transform.position = transform.position;
				
				sounds_played = true;
			}
			
			// The flame stays hidden for the first second after the blast.
			if (!fireStarted && Time.time - startTime > 1) {
				fireStarted = true;
				fire.SetActive(true);
			}
			
			tmpv3 = transform.position;
			
			// A burning enemy wreck keeps its flame for at most 30 seconds; the player's wreck
			// keeps it until it sinks.
			if (!player && !fireRemoved && Time.time - startTime > 30) { // not on player - deleting torch
				fireRemoved = true;
				
				fire.AddComponent<FireRemove>();
			}
			
			// Sea level is y 0: once the wreck reaches it the flame is put out and no longer
			// follows the hull.
			if (tmpv3.y <= 0) {
				if (!fireRemoved) {
					fire.AddComponent<FireRemove>();
					fireRemoved = true;
				}
			} else if (!fireRemoved) {
				fire.transform.position = transform.position;
			}
			
			// The splash is placed at the surface (y 0) under the wreck, and only once per
			// sinking.
			if (tmpv3.y < -1 && !waterSplash) {
				tmp_go = Pool.pools[Pool.WATER_SPLASHES_TANKS_IDX].pool.Pop() as GameObject;
				tmpv3 = transform.position;
				tmpv3.y = 0;
				tmp_go.transform.position = tmpv3;
				
				tmp_go.SetActive(true);
				waterSplash = true;
			}
			
			// Sinking below -2 recycles the wreck.
			if (transform.position.y < -2) {
				backToPool();
			}
		}
		
		/// <summary>
		/// Defeats the tank and transmits it to the pool
		/// </summary>
		public void explode() {
			// The player's wreck is never removed this way.
			if (player) return;
			
			tmp_go = Pool.pools[Pool.EXPLOSION_MEDIUM_IDX].pool.Pop() as GameObject;
			// Uses the position sampled in the last Update, not the current one.
			tmp_go.transform.position = tmpv3;
			
			tmp_go.SetActive(true);
			
			if (!fireRemoved) {
				fireRemoved = true;
				fire.AddComponent<FireRemove>();
			}

			backToPool();
		}
		
		void FixedUpdate() {
			if (!explosionForcesApplied) {
				// Applied once on the first physics step: a push down and forward plus a strong
				// spin about the local z axis throws the wreck.
				rbb.AddForce(-rbb.transform.up * 800 + rbb.transform.forward * 2500, ForceMode.Impulse);
				rbb.AddTorque(new Vector3(-2000, -3000, -18000));
				
				explosionForcesApplied = true;
			}
		}
		
		void backToPool() {
			// Motion is cleared so a reused object does not keep the old momentum.
			rb.velocity = rb.angularVelocity = Vector3.zero;
			initialized = explosionForcesApplied = false;
			gameObject.GetComponent<Prefab>().returnToPool();
		}
	}
}
