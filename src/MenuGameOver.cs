/*
 * Shown at the end of a run: Start reports a positive Gameplay.PostScore through the native CG_phs
 * call, then displays the score and focuses the proceed button. Proceed either opens the
 * high-score prompt or loads the main menu scene.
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

    public class MenuGameOver : MonoBehaviour
    {
        public Button btn_proceed;
        [DllImport("cglib")]
        private static extern void CG_phs(string urlU_a, string urlU, int gameID, string v, string sn, string nick, string p, int score, string achievements, StringBuilder retData);
        public GameObject prefab_menu_open_hiscore;
        private StringBuilder retData;
        public Text text_score;

        private void Proceed()
        {
            if (Gameplay.AskToOpenHiscoreTable)
            {
                UnityEngine.Object.Instantiate(this.prefab_menu_open_hiscore);
                UnityEngine.Object.Destroy(base.gameObject);
            }
            else
            {
                // SceneLoader is added to this object with its target; this menu is not destroyed
                // first.
                base.gameObject.AddComponent<SceneLoader>().targetScene = "main menu";
            }
        }

        private void Start()
        {
            this.retData = new StringBuilder(30000);
            // A zero score is not reported. The value passed is what Gameplay.pps.uporedi_vrati
            // returns for PostScore, with an empty achievements string.
            if (Gameplay.PostScore > 0)
            {
                CG_phs(GlobalCfg.announceUrl, GlobalCfg.phsUrl, GlobalCfg.gameID, GlobalCfg.v, GlobalCfg.GameSerialMD5, GlobalCfg.curProfile.nick, GlobalCfg.curProfile.pass, Gameplay.pps.uporedi_vrati(Gameplay.PostScore), string.Empty, this.retData);
            }
            this.text_score.text = "You final score is: " + Gameplay.PostScore;
            EventSystem.current.SetSelectedGameObject(this.btn_proceed.gameObject);
            this.btn_proceed.onClick.AddListener(new UnityAction(this.Proceed));
        }
    }
}
