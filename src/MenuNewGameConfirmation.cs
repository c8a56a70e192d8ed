/*
 * Confirms starting over. no re-enables the main menu's new-game button that the click disabled.
 * yes sets ConfirmedNewGame and calls MenuMain.NewGame directly. Both close the popup.
 */
namespace SYSALIN
{
    using System;
    using UnityEngine;
    using UnityEngine.Events;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;

    public class MenuNewGameConfirmation : MonoBehaviour
    {
        public Button btn_no;
        public Button btn_yes;

        private void no()
        {
            MenuMain.mm_instance.btn_new_game.enabled = true;
            UnityEngine.Object.Destroy(base.gameObject);
        }

        private void Start()
        {
            EventSystem.current.SetSelectedGameObject(this.btn_yes.gameObject);
            this.btn_no.onClick.AddListener(new UnityAction(this.no));
            this.btn_yes.onClick.AddListener(new UnityAction(this.yes));
        }

        private void yes()
        {
            // The flag stays set until MenuMain.Start runs again, so further new-game clicks skip
            // this prompt.
            MenuMain.ConfirmedNewGame = true;
            MenuMain.mm_instance.NewGame();
            UnityEngine.Object.Destroy(base.gameObject);
        }
    }
}
