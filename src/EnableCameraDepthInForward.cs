/*
 * Makes the attached camera render a depth texture once at start.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class EnableCameraDepthInForward : MonoBehaviour {
	
	// Use this for initialization
	void Start () {
		Set();
	}
	
	void Set() {
		// Leaves any existing depth mode untouched.
		if (GetComponent<Camera>().depthTextureMode == DepthTextureMode.None) {
			GetComponent<Camera>().depthTextureMode = DepthTextureMode.Depth;
		}
	}
}
