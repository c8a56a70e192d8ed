/*
 * Translates player input into the sibling Tank component's movement flags every frame. The Tank
 * reference is fetched once in Awake, and each Update clears every flag before setting those whose
 * axis or button is active, so a flag stays true only while its input is held.
 */
using UnityEngine;


namespace SYSALIN {
	/// <summary>
	/// Tank controls.
	/// </summary>
	public class TankControls : MonoBehaviour {
		Tank tank;
		
		void Awake() {
			tank = GetComponent<Tank>();
		}
		
		// Update is called once per frame
		void Update () {
			tank.go_fire = tank.go_down = tank.go_up = tank.go_left = tank.go_right = tank.go_top_left = tank.go_top_right = tank.go_tube_up = tank.go_tube_down = false;
			
			// Only the sign of each axis counts; a zero axis leaves both flags false.
			if (Input.GetAxis("Tank Forward/Backward") < 0) {
                tank.go_down = true;
			}
			
			if (Input.GetAxis("Tank Forward/Backward") > 0) {
				tank.go_up = true;
			}
			
			if (Input.GetAxis("Tank Right/Left") < 0) {
                tank.go_left = true;
			}
			
			if (Input.GetAxis("Tank Right/Left") > 0) {
                tank.go_right = true;
			}
			
			if (Input.GetAxis("Turret Right/Left") < 0) {
                tank.go_top_left = true;
			}
			
			if (Input.GetAxis("Turret Right/Left") > 0) {
                tank.go_top_right = true;
			}
			
			if (Input.GetAxis("Turret Up/Down") > 0) {
                tank.go_tube_up = true;
			}
			
			if (Input.GetAxis("Turret Up/Down") < 0) {
                tank.go_tube_down = true;
			}
			
			if (Input.GetButton("Fire")) {
				tank.go_fire = true;
			}
		}
	}
}
