/*
 * Asks after a game whether to view the high-score table: yes opens the table in a browser for the
 * current nick and PostScore, and both answers then load the main menu scene through no.
 */
namespace SYSALIN
{
    using System.Runtime.InteropServices;
    using UnityEngine;
    using UnityEngine.Events;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;

    public class MenuOpenHiscore : MonoBehaviour
    {
        public Button btn_no;
        public Button btn_yes;
        [DllImport("cglib")]
        private static extern void CG_browser(string urlU);

        private void no()
        {
            SceneLoader loader = base.gameObject.AddComponent<SceneLoader>();
            loader.targetScene = "main menu";
        }

        private void Start()
        {
            EventSystem.current.SetSelectedGameObject(this.btn_yes.gameObject);
            this.btn_no.onClick.AddListener(new UnityAction(this.no));
            this.btn_yes.onClick.AddListener(new UnityAction(this.yes));
        }

        private void yes()
        {
            // The nick is URL-escaped before being placed in the path.
            CG_browser(GlobalCfg.hiscoreUrl + WWW.EscapeURL(GlobalCfg.curProfile.nick) + "/" + Gameplay.PostScore);
            this.no();
        }
    }
}
