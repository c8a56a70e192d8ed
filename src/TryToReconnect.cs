/*
 * Checks the server's latest version once, shortly after the scene starts, then removes itself.
 * Start builds the reconnect menu and a reusable buffer, and the first Update is skipped. The
 * second Update calls the native CG_get into that buffer, stores the reply in
 * GlobalCfg.latestVersion, refreshes MenuMain, and then destroys the menu and this component.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Text;
using System.Runtime.InteropServices;

namespace SYSALIN {
	/// <summary>
	/// Try to reconnect.
	/// </summary>
	public class TryToReconnect : MonoBehaviour {
		[DllImport ("cglib")]
		private static extern void CG_get(string urlU, StringBuilder retData);

		StringBuilder retData;
		
		public GameObject prefab_menu_reconnect;
		public GameObject prefab_menu_notification;
		
		bool contactedServer;
		
		GameObject menu_reconnect;
		
		bool skipFrame; // skip the initializing frame
		
		// Use this for initialization
		void Start () {
			retData = new StringBuilder(300);
			menu_reconnect = UnityEngine.Object.Instantiate(prefab_menu_reconnect);
			contactedServer = false;
			
			skipFrame = true;
		}
		
		// Update is called once per frame
		void Update () {
			if (skipFrame) {
				skipFrame = false;
				return;
			}
			
			if (!contactedServer) {
				contactedServer = true;
				contactServer();
				
				// Both branches drop the menu and this component; in offline mode a notification
				// with the failure message is also shown.
				if (!GlobalCfg.OfflineMode) {
					Destroy(menu_reconnect);
					Destroy(this);
				} else {
					Destroy(menu_reconnect);
					UnityEngine.Object.Instantiate(prefab_menu_notification).GetComponent<MenuNotification>().msg_text.text = "Failed to connect to server. Check your Internet connection.";
					Destroy(this);
				}
			}
		}
		
		/// <summary>
		/// Contacts the server.
		/// </summary>
		void contactServer() {
			retData.Length = 0;
			CG_get(GlobalCfg.checkversionUrl, retData);
			
			GlobalCfg.latestVersion = retData.ToString();
			
			GetComponent<MenuMain>().UpdateServerInfo();
		}
	}
}
