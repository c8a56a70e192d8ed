using System;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;
using UnityEngine;

namespace SYSALIN {
    /// <summary>
    /// Game-wide settings and state. Start, in the first scene, is the start-up check: serial,
    /// latest version and licence status, after which SceneLoader may leave the first scene.
    /// </summary>
    public class GlobalCfg : MonoBehaviour {
        [DllImport ("hds")] private static extern void CG_gethds(StringBuilder s);
        [DllImport ("cglib")] private static extern void CG_get(string urlU, StringBuilder retData);

        public static string v = "1.0";
        public static int gameID = 1;
        public static bool useOldTank = false;

        // Every server URL is built on this one; GAME_SERVER_URL points it elsewhere.
        public static string serverUrl = Environment.GetEnvironmentVariable("GAME_SERVER_URL") ?? "http://127.0.0.1:8642/";
        public static string announceUrl { get { return serverUrl + "announce"; } }
        public static string checkversionUrl { get { return serverUrl + "version"; } }
        public static string statusUrl { get { return serverUrl + "status"; } }
        public static string phsUrl { get { return serverUrl + "phs"; } }
        public static string hiscoreUrl { get { return serverUrl + "hiscores/"; } }
        public static string purchaseUrl { get { return serverUrl + "buy"; } }
        public static string downloadUpdateUrl { get { return serverUrl + "download"; } }
        public static string ldAnnounceUrl { get { return serverUrl + "announce"; } }
        public static string ldUrl { get { return serverUrl + "ld"; } }
        public static string listNicksUrl { get { return serverUrl + "nicks/"; } }
        public static string checkNickUrl { get { return serverUrl + "checknick/"; } }
        public static string accountLoginUrl { get { return serverUrl + "login"; } }
        public static string accountRequestUrl { get { return serverUrl + "account"; } }

        // "3" is the full version; anything else is the demo.
        public static string Status = "0";
        public static bool OfflineMode = false;
        public static string latestVersion = string.Empty;
        public static string GameSerial = string.Empty;
        public static string GameSerialMD5 = string.Empty;
        public static string activeProfile = "0";
        public static ProfileData curProfile = new ProfileData();

        void Start () {
            StringBuilder sb = new StringBuilder(32);
            CG_gethds(sb);
            GameSerial = sb.ToString();
            GameSerialMD5 = MD5.md5(GameSerial);

            sb = new StringBuilder(300);
            CG_get(checkversionUrl, sb);
            latestVersion = sb.ToString();

            // Only the file VerifyPayment writes for this machine's serial unlocks the full version.
            string lic = Application.persistentDataPath + Path.DirectorySeparatorChar + "license.lic";
            Status = File.Exists(lic) && File.ReadAllText(lic).Equals(GameSerialMD5) ? "3" : "0";

            SceneLoader.FirstTime = false;
            SceneLoader.StatusCheckCompleted = true;
        }

        /// <summary>
        /// Loads the profile named in active.pro ("0" without it) into curProfile; false when it is
        /// missing or fails its hash check.
        /// </summary>
        public static bool ProfileLoad() {
            string active = Application.persistentDataPath + Path.DirectorySeparatorChar + "active.pro";
            activeProfile = File.Exists(active) ? File.ReadAllText(active).Trim() : "0";
            curProfile = new ProfileData();
            return curProfile.read(activeProfile);
        }
    }
}
