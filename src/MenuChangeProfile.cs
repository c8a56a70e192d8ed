/*
 * Lets the player switch to an existing online account in two submits kept apart by phase_email.
 * The first submit sends the email through the native CG_get and fills the nick dropdown from the
 * reply. The second posts the chosen nick and password through CG_post. A "-1" email reply hands
 * over to the create-profile menu with the email copied across. A login that the reply confirms
 * saves the profile under the dropdown index, makes it GlobalCfg.curProfile and updates the main
 * menu label through MenuMain.mm_instance before closing.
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

    public class MenuChangeProfile : MonoBehaviour
    {
        public Button btn_create_new_profile;
        public Button btn_go_back;
        public Button btn_submit;
        [DllImport("cglib")]
        private static extern void CG_get(string urlU, StringBuilder retData);
        [DllImport("cglib")]
        private static extern void CG_post(string urlU, string post_data, StringBuilder retData);
        public InputField input_email;
        public InputField input_pass;
        public Text msg_text;
        private bool nick_available;
        public GameObject prefab_menu_profile_new;
        public Text pass_label_text;
        public Text pick_one_label_text;
        /// <summary>
        /// True while the next submit is the email lookup. It is set false once the nick list is
        /// shown and never set back afterwards, so options are added only once.
        /// </summary>
        private bool phase_email;
        public Dropdown dropdown_nick;
        private string res;
        private StringBuilder retData;
        public Text text_profile_details;
        /// <summary>
        /// Failed logins since Start; at five the submit button is disabled for the life of this
        /// menu.
        /// </summary>
        private int tries = 0;

        private void Start()
        {
            this.nick_available = false;
            this.retData = new StringBuilder(20000);
            EventSystem.current.SetSelectedGameObject(this.input_email.gameObject);
            this.btn_submit.onClick.AddListener(new UnityAction(this.onSubmit));
            this.btn_go_back.onClick.AddListener(new UnityAction(this.onGoBack));
            this.btn_create_new_profile.onClick.AddListener(new UnityAction(this.onNewProfile));
            // Nick and password controls stay hidden until the lookup returns nicks.
            this.pick_one_label_text.gameObject.SetActive(false);
            this.dropdown_nick.gameObject.SetActive(false);
            this.pass_label_text.gameObject.SetActive(false);
            this.input_pass.gameObject.SetActive(false);
            // Only a real signed-in profile pre-fills its email; a null or Guest nick leaves the
            // field as it is.
            if ((GlobalCfg.curProfile.nick != null) && !GlobalCfg.curProfile.nick.Equals("Guest"))
            {
                this.input_email.text = GlobalCfg.curProfile.email;
            }
            this.phase_email = true;
            this.tries = 0;
        }

        private void Update()
        {
        }

        private void onGoBack()
        {
            // Destroy takes effect at the end of the frame, so the flag below is still set;
            // MenuMain.Update then re-enables its change-profile button.
            UnityEngine.Object.Destroy(base.gameObject);
            MenuMain.ChangeProfileBtnEnabled = true;
        }

        private void onNewProfile()
        {
            GameObject newProfileMenu = UnityEngine.Object.Instantiate(this.prefab_menu_profile_new);
            newProfileMenu.GetComponent<MenuCreateNewProfile>().input_email.text = this.input_email.text;
            UnityEngine.Object.Destroy(base.gameObject);
        }

        private void onNickPicked()
        {
            // Shows details only when the file for the selected index holds this nick and email,
            // so a file left there by another account is not shown.
            ProfileData prof = new ProfileData();
            if (prof.read(this.dropdown_nick.value.ToString()) && prof.nick == this.dropdown_nick.options[this.dropdown_nick.value].text && prof.email == this.input_email.text)
            {
                this.text_profile_details.text = "level: " + prof.level + "\nscore: " + prof.score + "\nhealth: " + prof.health;
            }
        }

        private void onSubmit()
        {
            if (this.phase_email)
            {
                if ((this.input_email.text.Trim().Length < 5) || !this.input_email.text.Contains("@") || !this.input_email.text.Contains("."))
                {
                    this.msg_text.text = "<color=#ff0000>email is not well formatted</color>";
                }
                else
                {
                    this.retData.Length = 0;
                    CG_get(GlobalCfg.listNicksUrl + WWW.EscapeURL(this.input_email.text), this.retData);
                    this.res = this.retData.ToString();
                    // "-1" means no account uses this email and blank means no connection; any
                    // other reply is read as '|'-separated nicks, e.g. "alice|bob" adds two
                    // options.
                    if (this.res == "-1")
                    {
                        GameObject newProfileMenu = UnityEngine.Object.Instantiate(this.prefab_menu_profile_new);
                        newProfileMenu.GetComponent<MenuCreateNewProfile>().msg_text.text = "<color=#ffff00>no profiles associated with this email,\nmake a new one</color>";
                        newProfileMenu.GetComponent<MenuCreateNewProfile>().input_email.text = this.input_email.text;
                        UnityEngine.Object.Destroy(base.gameObject);
                    }
                    else if (this.res.Trim() == string.Empty)
                    {
                        this.msg_text.text = "<color=#ff0000>connection to server lost, try again later</color>";
                    }
                    else
                    {
                        this.pick_one_label_text.gameObject.SetActive(true);
                        this.dropdown_nick.gameObject.SetActive(true);
                        this.pass_label_text.gameObject.SetActive(true);
                        this.input_pass.gameObject.SetActive(true);
                        string[] nicks = this.res.Split('|');
                        foreach (string nick in nicks)
                        {
                            this.dropdown_nick.options.Add(new Dropdown.OptionData(nick));
                        }
                        if ((nicks.Length > 0) && ((GlobalCfg.curProfile.nick != null) && !GlobalCfg.curProfile.nick.Equals("Guest")))
                        {
                            this.onNickPicked();
                        }
                        // Adding to options directly does not refresh the shown caption, so the
                        // selected option's text is copied into the first Text under the dropdown.
                        this.dropdown_nick.GetComponentInChildren<Text>().text = this.dropdown_nick.options[this.dropdown_nick.value].text;
                        this.phase_email = false;
                    }
                }
            }
            else
            {
                this.retData.Length = 0;
                CG_post(GlobalCfg.accountLoginUrl, "nick=" + WWW.EscapeURL(this.dropdown_nick.options[this.dropdown_nick.value].text) + "&pass=" + WWW.EscapeURL(MD5.md5(this.input_pass.text)), this.retData);
                this.res = this.retData.ToString();
                // The login is accepted only when the reply equals MD5.md5 of the selected nick
                // followed by the fixed suffix; any other reply, blank included, counts as a wrong
                // password.
                if (!this.res.Equals(MD5.md5(this.dropdown_nick.options[this.dropdown_nick.value].text + "LOGIN_SALT_PLACEHOLDER")))
                {
                    this.msg_text.text = "<color=#ffff00>wrong password</color>";
                    this.tries++;
                    if (this.tries >= 5)
                    {
                        this.msg_text.text = "<color=#ff0000>too many failed logins</color>";
                        this.btn_submit.enabled = false;
                    }
                }
                else
                {
                    ProfileData profile = new ProfileData();
                    // Profile files are named by dropdown index, e.g. index 1 is "1.pro" under
                    // persistentDataPath; a matching file keeps its saved progress.
                    if (System.IO.File.Exists(Application.persistentDataPath + "/" + this.dropdown_nick.value + ".pro"))
                    {
                        profile.read(this.dropdown_nick.value.ToString());
                        profile.pass = MD5.md5(this.input_pass.text);
                        // The file holds whoever last had this list position; another account's
                        // progress is not carried over.
                        if (profile.nick != this.dropdown_nick.options[this.dropdown_nick.value].text || profile.email != this.input_email.text)
                        {
                            profile = new ProfileData();
                        }
                    }
                    // Nick, email and password are set after the match check, so the kept profile
                    // and the fresh one both get them.
                    profile.nick = this.dropdown_nick.options[this.dropdown_nick.value].text;
                    profile.email = this.input_email.text;
                    profile.pass = MD5.md5(this.input_pass.text);
                    profile.write(this.dropdown_nick.value);
                    // active.pro records which index file holds the current profile.
                    System.IO.File.WriteAllText(Application.persistentDataPath + "/active.pro", this.dropdown_nick.value.ToString());
                    GlobalCfg.curProfile = profile;
                    MenuMain.mm_instance.text_profile_nick.text = GlobalCfg.curProfile.nick;
                    this.onGoBack();
                }
            }
        }
    }
}
