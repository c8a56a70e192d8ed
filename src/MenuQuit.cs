/*
 * Quit confirmation: no is handled by GameplayCommon.no, while yes restores Time.timeScale to 1 so
 * time runs normally after leaving, then loads the main menu.
 */
namespace SYSALIN
{
    using UnityEngine;
    using UnityEngine.Events;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;

    public class MenuQuit : MonoBehaviour
    {
        public Button btn_no;
        public Button btn_yes;
        private bool timeStopped;

        private void Start()
        {
            this.timeStopped = false;
            EventSystem.current.SetSelectedGameObject(this.btn_yes.gameObject);
            this.btn_no.onClick.AddListener(new UnityAction(GameplayCommon.no));
            this.btn_yes.onClick.AddListener(delegate {
                this.timeStopped = false;
                Time.timeScale = 1f;
                this.gameObject.AddComponent<SceneLoader>().targetScene = "main menu";
            });
        }
    }
}
