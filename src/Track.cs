/*
 * Drives a tread's looping forward and backward animation clips from the parent Tank. The
 * two-argument setSpeed starts or reverses a clip, while the one-argument one stops it or rescales
 * its playback speed. movDir records which clip plays, and on stopping the current time is stored,
 * with a mirrored time for the other clip, so playback resumes where the tread left off.
 */
using UnityEngine;


namespace SYSALIN {
	
	/// <summary>
	/// Track caterpillar.
	/// </summary>
	public class Track : MonoBehaviour {
		Animation anim;
		
		int movDir;
		bool stopped;
		
		float forwardTime;
		float backwardTime;
		
		Tank tank;
		
		void Awake() {
			anim = GetComponent<Animation>();
			stopped = false;
			movDir = 0;
			tank = GetComponentInParent<Tank>();
			
			setSpeed(0);
		}
		
		// Update is called once per frame
		void Update () {
		}
		
		public void setSpeed(float speed) {
			if (speed == 0 && !stopped) {
				if (movDir == 1) {
					forwardTime = anim["forward"].time;
					// Mirrors the position into the reverse clip as its length minus the forward
					// time plus a small fixed offset, so length 1 and time 0.3 give about 0.74.
					backwardTime = anim["backward"].length - anim["forward"].time + 0.041666f;
				} else if (movDir == -1) {
					backwardTime = anim["backward"].time;
					forwardTime = anim["forward"].length - anim["backward"].time + 0.041666f;
				}
				
				movDir = 0;
				
				anim.Stop();
				
				stopped = true;
			} else {
				// A tank turning on the spot without driving plays its tread at half the rate used
				// while driving.
				if (tank.movDir == 0 && tank.tankTurnDir != 0) {
					if (movDir == 1) {
						anim["forward"].speed = speed * 2;
					} else if (movDir == -1) {
						anim["backward"].speed = speed * 2;
					}
				} else if (movDir == 1) {
					anim["forward"].speed = speed * 4;
				} else if (movDir == -1) {
					anim["backward"].speed = speed * 4;
				}
			}
		}
		
		public void setSpeed(float speed, bool goForward) {
			if (goForward) {
				if (movDir == 0) {
					anim["forward"].time = forwardTime;
				} else if (movDir != 1) {
					anim["forward"].time = anim["forward"].length - anim["backward"].time + 0.041666f;
				}
				
				anim["forward"].speed = speed * 4;
				
				anim.Play("forward");
				
				movDir = 1;
			} else {
				if (movDir == 0) {
					anim["backward"].time = backwardTime;
				} else if (movDir != -1) {
					anim["backward"].time = anim["backward"].length - anim["forward"].time + 0.041666f;
				}
				
				anim["backward"].speed = speed * 4;
				
				anim.Play("backward");
				
				movDir = -1;
			}
			
			stopped = false;
		}
	}
}
