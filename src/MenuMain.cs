/*
 * Drives the main menu: Start refreshes version info, loads the saved profile, wires every button
 * and publishes itself as mm_instance so popups can call back into it. Several actions disable
 * their button and stamp startUpdatePause, and Update re-enables those buttons once two seconds
 * have passed. The change-profile button also waits for the static ChangeProfileBtnEnabled flag.
 * GlobalCfg.Status "3" unlocks continuing and profile changes and hides the purchase buttons.
 * GlobalCfg.OfflineMode, set from the version check, routes profile changes to a reconnect helper.
 */
namespace SYSALIN
{
    using System;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Text;
    using UnityEngine;
    using UnityEngine.Events;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;

    public class MenuMain : MonoBehaviour
    {
        public Button btn_buy_the_game;
        public Button btn_change_profile;
        public Button btn_continue;
        public Button btn_credits;
        public Button btn_hall_of_fame;
        public Button btn_instructions;
        public Button btn_multiplayer;
        public Button btn_new_game;
        public Button btn_options;
        public Button btn_quit;
        public Button btn_update;
        public Button btn_verify_payment;
        [DllImport("cglib")]
        private static extern void CG_browser(string urlU);
        [DllImport("cglib")]
        private static extern void CG_cp(string urlU_a, string urlU, int gameID, string sn, StringBuilder retData);
        /// <summary>
        /// Cleared while the change-profile menu is open and set again by its onGoBack; Update only
        /// re-enables the button while this is true.
        /// </summary>
        public static bool ChangeProfileBtnEnabled;
        /// <summary>
        /// Set by the new-game confirmation popup so later clicks skip the prompt; Start clears it.
        /// </summary>
        public static bool ConfirmedNewGame = false;
        /// <summary>
        /// Set in Start; other menus reach this instance's buttons and labels through it.
        /// </summary>
        public static MenuMain mm_instance;
        public GameObject prefab_menu_credits;
        public GameObject prefab_menu_instructions;
        public GameObject prefab_menu_new_game_confirmation;
        public GameObject prefab_menu_notification;
        public GameObject prefab_menu_profile_change;
        public GameObject prefab_menu_reconnect;
        private StringBuilder retData;
        /// <summary>
        /// Time.time of the last click that disabled a button; Update waits two seconds from it.
        /// </summary>
        private float startUpdatePause;
        public Text text_profile_nick;
        public Text text_serial;
        public Text text_version;

        public void BuyTheGame()
        {
            // The verify button is revealed once the buyer has been sent to the purchase page.
            this.btn_verify_payment.gameObject.SetActive(true);
            this.startUpdatePause = Time.time;
            this.btn_buy_the_game.enabled = false;
            CG_browser(GlobalCfg.purchaseUrl);
        }

        private void ContinueGame()
        {
            this.startUpdatePause = Time.time;
            this.btn_continue.enabled = false;
            // Without status "3", continuing only shows the demo-completed notice.
            if (!GlobalCfg.Status.Equals("3"))
            {
                GameObject obj2 = (GameObject) UnityEngine.Object.Instantiate(this.prefab_menu_notification);
                obj2.GetComponent<MenuNotification>().msg_text.text = "<color=#00ff00>Congrats, you completed the demo level! :)</color>";
            }
            else
            {
                // Saved profile values are copied into Gameplay, and each of pl, ps and ph is
                // reset before being set to the matching value.
                Gameplay.score = GlobalCfg.curProfile.score;
                Gameplay.curLevel = GlobalCfg.curProfile.level;
                Gameplay.health = GlobalCfg.curProfile.health;
                Gameplay.pl.reset();
                Gameplay.pl.set(Gameplay.curLevel);
                Gameplay.ps.reset();
                Gameplay.ps.set(Gameplay.score);
                Gameplay.ph.reset();
                Gameplay.ph.set(Gameplay.health);
                // When the profile's check returns false, ps.dodajJedan is called on top of the
                // restored score.
                if (!GlobalCfg.curProfile.check())
                {
                    Gameplay.ps.dodajJedan();
                }
                SceneLoader loader = base.gameObject.AddComponent<SceneLoader>();
                loader.targetScene = "gameplay";
            }
        }

        private void ChangeProfile()
        {
            // Three cases: demo status shows a notice, offline mode attaches a TryToReconnect
            // helper with the two prefabs, and otherwise the change-profile menu opens.
            if (GlobalCfg.Status != "3")
            {
                this.startUpdatePause = Time.time;
                this.btn_change_profile.enabled = false;
                GameObject obj2 = (GameObject) UnityEngine.Object.Instantiate(this.prefab_menu_notification);
                obj2.GetComponent<MenuNotification>().msg_text.text = "Not available in demo mode.";
            }
            else if (GlobalCfg.OfflineMode)
            {
                TryToReconnect reconnect = base.gameObject.AddComponent<TryToReconnect>();
                reconnect.prefab_menu_notification = this.prefab_menu_notification;
                reconnect.prefab_menu_reconnect = this.prefab_menu_reconnect;
            }
            else
            {
                // Clearing the static flag first keeps Update from re-enabling the button while
                // the menu is open.
                ChangeProfileBtnEnabled = false;
                this.btn_change_profile.enabled = ChangeProfileBtnEnabled;
                UnityEngine.Object.Instantiate(this.prefab_menu_profile_change);
            }
        }

        public void Credits()
        {
            UnityEngine.Object.Instantiate(this.prefab_menu_credits);
        }

        public void HallOfFame()
        {
            this.startUpdatePause = Time.time;
            this.btn_hall_of_fame.enabled = false;
            // The score in the URL is PostScore, or the saved profile score when PostScore is 0;
            // e.g. PostScore 0 and saved 1200 end the URL with "/1200".
            CG_browser(GlobalCfg.hiscoreUrl + GlobalCfg.curProfile.nick + "/" + ((Gameplay.PostScore == 0) ? GlobalCfg.curProfile.score : Gameplay.PostScore));
        }

        public void Instructions()
        {
            UnityEngine.Object.Instantiate(this.prefab_menu_instructions);
        }

        public void Multiplayer()
        {
            GameObject notification = UnityEngine.Object.Instantiate(this.prefab_menu_notification);
            notification.GetComponent<MenuNotification>().msg_text.text = "Multiplayer mode coming in v2.0";
        }

        public void NewGame()
        {
            // Update never re-enables this button; only the confirmation popup's no does.
            this.btn_new_game.enabled = false;
            // A fresh run sets level 1, score 0 and health 100. pl gets dodajJedan after its
            // reset, and ph is set from Gameplay.gvals[0] minus 0x8d.
            Gameplay.score = 0;
            Gameplay.curLevel = 1;
            Gameplay.health = 100;
            Gameplay.pl.reset();
            Gameplay.pl.dodajJedan();
            Gameplay.ps.reset();
            Gameplay.ph.reset();
            Gameplay.ph.set(Gameplay.gvals[0] - 0x8d);
            SceneLoader loader = base.gameObject.AddComponent<SceneLoader>();
            loader.targetScene = "gameplay";
        }

        private void Start()
        {
            // Runs first so OfflineMode is known before any button can be clicked.
            this.UpdateServerInfo();
            ConfirmedNewGame = false;
            this.retData = new StringBuilder(20000);
            ChangeProfileBtnEnabled = true;
            // No saved profile hides Continue and selects profile "0"; a saved profile still at
            // level 1 also hides it.
            if (!GlobalCfg.ProfileLoad())
            {
                this.btn_continue.gameObject.SetActive(false);
                GlobalCfg.activeProfile = "0";
            }
            else if (GlobalCfg.curProfile.level == 1)
            {
                this.btn_continue.gameObject.SetActive(false);
            }
            this.text_profile_nick.text = GlobalCfg.curProfile.nick;
            if (this.btn_continue.IsActive())
            {
                EventSystem.current.SetSelectedGameObject(this.btn_continue.gameObject);
            }
            else
            {
                EventSystem.current.SetSelectedGameObject(this.btn_new_game.gameObject);
            }
            this.btn_continue.onClick.AddListener(delegate {
                this.ContinueGame();
            });
            this.btn_new_game.onClick.AddListener(delegate {
                // The prompt appears only for a profile past level 1 that has not yet been
                // confirmed since Start; otherwise the game starts at once.
                if ((GlobalCfg.curProfile.level > 1) && !ConfirmedNewGame)
                {
                    this.btn_new_game.enabled = false;
                    UnityEngine.Object.Instantiate(this.prefab_menu_new_game_confirmation);
                }
                else
                {
                    this.NewGame();
                }
            });
            this.btn_change_profile.onClick.AddListener(new UnityAction(this.ChangeProfile));
            this.btn_update.onClick.AddListener(new UnityAction(this.UpdateGame));
            this.btn_multiplayer.onClick.AddListener(new UnityAction(this.Multiplayer));
            this.btn_hall_of_fame.onClick.AddListener(new UnityAction(this.HallOfFame));
            this.btn_credits.onClick.AddListener(new UnityAction(this.Credits));
            this.btn_instructions.onClick.AddListener(new UnityAction(this.Instructions));
            this.btn_quit.onClick.AddListener(delegate {
                Application.Quit();
            });
            this.btn_buy_the_game.onClick.AddListener(new UnityAction(this.BuyTheGame));
            this.btn_verify_payment.onClick.AddListener(new UnityAction(this.VerifyPayment));
            mm_instance = this;
            // Passing false keeps the failure notice from appearing at startup; a paid Guest still
            // gets the thank-you notice.
            this.UpdatePaymentParts(false);
        }

        private void Update()
        {
            // Example: a click at Time.time 10 leaves its button disabled until the first frame
            // after 12.
            if ((Time.time - this.startUpdatePause) > 2f)
            {
                if (ChangeProfileBtnEnabled && !this.btn_change_profile.enabled)
                {
                    this.btn_change_profile.enabled = true;
                }
                if (!this.btn_hall_of_fame.enabled)
                {
                    this.btn_hall_of_fame.enabled = true;
                }
                if (!this.btn_buy_the_game.enabled)
                {
                    this.btn_buy_the_game.enabled = true;
                }
                if (!this.btn_continue.enabled)
                {
                    this.btn_continue.enabled = true;
                }
            }
        }

        private void UpdateGame()
        {
            CG_browser(GlobalCfg.downloadUpdateUrl);
        }

        public void UpdatePaymentParts(bool showMsg)
        {
            // Status "3" hides both payment buttons and, for a Guest profile, explains how to
            // register a nick.
            if (GlobalCfg.Status == "3")
            {
                if (GlobalCfg.curProfile.nick == "Guest")
                {
                    GameObject obj2 = (GameObject) UnityEngine.Object.Instantiate(this.prefab_menu_notification);
                    obj2.GetComponent<MenuNotification>().msg_text.text = "<color=#00ff00>Thank you for buying the game!</color>\n\nNow you can register a game account with your wanted nick to be able to post scores by clicking change profile button at the bottom right side of the screen.";
                }
                this.btn_buy_the_game.gameObject.SetActive(false);
                this.btn_verify_payment.gameObject.SetActive(false);
            }
            else if (showMsg)
            {
                GameObject obj3 = (GameObject) UnityEngine.Object.Instantiate(this.prefab_menu_notification);
                obj3.GetComponent<MenuNotification>().msg_text.text = "Unable to verify payment.\n\nIf you made the payment and 48h have passed, contact me for manual activation instructions.";
            }
        }

        public void UpdateServerInfo()
        {
            this.text_version.text = "v" + GlobalCfg.v;
            this.text_serial.text = GlobalCfg.GameSerial;
            // There are three outcomes. A different latest version shows a notice and keeps the
            // update button. An empty latest version means no connection, so offline mode is set.
            // A matching version shows up-to-date. The last two cases hide the update button.
            if ((GlobalCfg.latestVersion != string.Empty) && !GlobalCfg.v.Equals(GlobalCfg.latestVersion))
            {
                this.text_version.text += "                         <color=#ff2222>(new version available: v" + GlobalCfg.latestVersion + ")</color>";
                GlobalCfg.OfflineMode = false;
            }
            else
            {
                if (GlobalCfg.latestVersion == string.Empty)
                {
                    this.text_version.text = this.text_version.text + " <color=#ff2222>(unable to check version, connection not established)</color>";
                    GlobalCfg.OfflineMode = true;
                }
                else
                {
                    this.text_version.text = this.text_version.text + " <color=#22ff22>(up-to-date)</color>";
                    GlobalCfg.OfflineMode = false;
                }
                this.btn_update.gameObject.SetActive(false);
            }
        }

        public void VerifyPayment()
        {
            if (!GlobalCfg.Status.Equals("3"))
            {
                // The reply is split on '|' and its first field becomes Status, e.g. "3|..." sets
                // "3"; an empty reply sets Status to an empty string.
                StringBuilder retData = new StringBuilder(0x7530);
                CG_cp(GlobalCfg.announceUrl, GlobalCfg.statusUrl, GlobalCfg.gameID, GlobalCfg.GameSerialMD5, retData);
                string[] strArray = retData.ToString().Split(new char[] { '|' });
                GlobalCfg.Status = strArray[0];
                // A confirmed status is saved as license.lic holding GameSerialMD5.
                if (GlobalCfg.Status.Equals("3"))
                {
                    File.WriteAllText(Application.persistentDataPath + Path.DirectorySeparatorChar + "license.lic", GlobalCfg.GameSerialMD5);
                }
            }
            // Called with true so a status other than "3" shows the failure notice.
            this.UpdatePaymentParts(true);
        }
    }
}
