using UnityEngine;
using System.Text;
using System.Runtime.InteropServices;

namespace SYSALIN {
	/// <summary>
	/// Hds.
	/// </summary>
	public class hds : MonoBehaviour {
		[DllImport ("hds")]
		private static extern void CG_gethds(StringBuilder s);

		StringBuilder sn;
		
		// Use this for initialization
		void Start () {
			 // The native call writes into this 32-character buffer, which is drawn at the top
			 // left every GUI pass.
			 sn = new StringBuilder(32);
			CG_gethds(sn);
		}
		
		// Update is called once per frame
		void Update () {
		
		}
		
		void OnGUI () {
			GUI.Label(new Rect(25, 15, 500, 30), sn.ToString());
		}
	}
}
