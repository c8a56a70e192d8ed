/*
 * Registers a new online account. check asks the server whether the typed nick is free. submit
 * validates the form locally, then posts the nick, the password's MD5.md5 value, the email and the
 * serial through the native CG_post. On a "1" reply it opens the email provider's site in a
 * browser and returns to the change-profile menu with a confirmation message. Both ways back
 * recreate that menu and copy the email into it.
 */
namespace SYSALIN
{
    using System;
    using System.Runtime.InteropServices;
    using System.Text;
    using UnityEngine;
    using UnityEngine.Events;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;

    public class MenuCreateNewProfile : MonoBehaviour
    {
        public Button btn_check;
        public Button btn_go_back;
        public Button btn_submit;
        [DllImport("cglib")]
        private static extern void CG_browser(string urlU);
        [DllImport("cglib")]
        private static extern void CG_get(string urlU, StringBuilder retData);
        [DllImport("cglib")]
        private static extern void CG_post(string urlU, string post_data, StringBuilder retData);
        public InputField input_email;
        public InputField input_nick;
        public InputField input_pass;
        public InputField input_pass_again;
        public Text msg_text;
        private bool nick_available;
        public GameObject prefab_menu_profile_change;
        private StringBuilder retData;
        /// <summary>
        /// Set only by an accepted request; onGoBack reads it to decide whether to show the
        /// confirmation message.
        /// </summary>
        private bool success;

        private void check()
        {
            if (this.input_nick.text.Trim().Length < 2)
            {
                this.msg_text.text = "<color=#ff0000>nick must have at least 2 characters</color>";
            }
            else
            {
                this.retData.Length = 0;
                CG_get(GlobalCfg.checkNickUrl + WWW.EscapeURL(this.input_nick.text), this.retData);
                string reply = this.retData.ToString();
                // Replies other than "-1", "1" or blank leave the message unchanged.
                if (reply == "-1")
                {
                    this.msg_text.text = "<color=#ff0000>nick is already taken</color>";
                }
                else if (reply == "1")
                {
                    this.msg_text.text = "<color=#22ff22>nick is available</color>";
                }
                else if (reply.Trim().Length == 0)
                {
                    this.msg_text.text = "<color=#ff2222>check your connection</color>";
                }
            }
        }

        private void onGoBack()
        {
            UnityEngine.Object.Destroy(base.gameObject);
            // Destroy is deferred to the end of the frame, so the rest of this method still runs.
            // MenuChangeProfile.Start runs later and replaces the copied email with the current
            // profile's when that profile is neither null nor Guest.
            GameObject changeProfileMenu = UnityEngine.Object.Instantiate(this.prefab_menu_profile_change);
            if (this.success)
            {
                changeProfileMenu.GetComponent<MenuChangeProfile>().msg_text.text = "<color=#22ff22>Confirmation link sent to email! Opening browser.</color>";
            }
            changeProfileMenu.GetComponent<MenuChangeProfile>().input_email.text = this.input_email.text;
        }

        private void Start()
        {
            this.nick_available = false;
            this.retData = new StringBuilder(20000);
            this.success = false;
            EventSystem.current.SetSelectedGameObject(this.input_nick.gameObject);
            this.btn_check.onClick.AddListener(new UnityAction(this.check));
            this.btn_submit.onClick.AddListener(new UnityAction(this.submit));
            this.btn_go_back.onClick.AddListener(new UnityAction(this.onGoBack));
        }

        private void Update()
        {
        }

        private void submit()
        {
            // Checks run in order and only the first failure is shown; the server is contacted
            // only when all of them pass.
            if (this.input_nick.text.Trim().Length < 2)
            {
                this.msg_text.text = "<color=#ff0000>nick must have at least 2 characters</color>";
            }
            else if (this.input_pass.text.Trim().Length < 5)
            {
                this.msg_text.text = "<color=#ff0000>password should have 5 chars or more</color>";
            }
            else if (!this.input_pass.text.Equals(this.input_pass_again.text))
            {
                this.msg_text.text = "<color=#ff0000>passwords are different</color>";
            }
            else if (((this.input_email.text.Trim().Length < 2) || !this.input_email.text.Contains(".")) || !this.input_email.text.Contains("@"))
            {
                this.msg_text.text = "<color=#ff0000>email is not proper</color>";
            }
            else
            {
                this.retData.Length = 0;
                CG_post(GlobalCfg.accountRequestUrl, "nick=" + WWW.EscapeURL(this.input_nick.text) + "&pass=" + MD5.md5(this.input_pass.text) + "&email=" + WWW.EscapeURL(this.input_email.text) + "&sn=" + WWW.EscapeURL(GlobalCfg.GameSerialMD5), this.retData);
                string reply = this.retData.ToString();
                // Known replies: "-1" nick taken, "-2" email at its nick limit, "-3" too many
                // requests, "1" accepted, blank no connection; any other reply changes nothing.
                if (reply == "-1")
                {
                    this.msg_text.text = "<color=#ff0000>Someone just took that nick, sorry!</color>";
                }
                else if (reply == "-2")
                {
                    this.msg_text.text = "<color=#ff0000>You already have 3 nicks under this email.</color>";
                }
                else if (reply == "-3")
                {
                    this.msg_text.text = "<color=#ff0000>Too many requests!</color>";
                }
                else if (reply == "1")
                {
                    this.success = true;
                    string mailHost = this.input_email.text.Substring(this.input_email.text.IndexOf("@") + 1);
                    if (mailHost == "yahoo.com")
                    {
                        mailHost = "mail.yahoo.com";
                    }
                    CG_browser("https://" + mailHost);
                    // success is already true here, so the recreated menu shows the confirmation
                    // text.
                    this.onGoBack();
                }
                else if (reply.Trim() == string.Empty)
                {
                    this.msg_text.text = "<color=#ffff00>connection to server lost, check connection</color>";
                }
            }
        }
    }
}
