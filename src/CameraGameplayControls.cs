/*
 * Feeds input to the main camera's CameraGameplay each frame. The temporary overview flag mirrors
 * its held button, and a press of one of four buttons asks doMode for mode 1 to 4.
 */
using UnityEngine;
using UnityEngine.UI;
using SYSALIN;

namespace SYSALIN
{
	public class CameraGameplayControls : MonoBehaviour
	{
		private CameraGameplay cg;

		void Start()
		{
			cg = Camera.main.GetComponent<CameraGameplay> ();
		}

		void Update()
		{
			if (Input.GetButton ("Temporary overview"))
				cg.controller_InstantOverview = true;
			else
				cg.controller_InstantOverview = false;
			if (Input.GetButtonDown ("Close camera"))
				cg.doMode (1);
			else if (Input.GetButtonDown ("Default camera"))
				cg.doMode (2);
			else if (Input.GetButtonDown ("Sideline camera"))
				cg.doMode (3);
			else if (Input.GetButtonDown ("Overview camera"))
				cg.doMode (4);
		}
	}
}
