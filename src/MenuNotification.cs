/*
 * A popup whose message callers set through msg_text right after instantiating it; Start focuses
 * the OK button, and clicking it destroys the popup.
 */
namespace SYSALIN
{
    using System;
    using UnityEngine;
    using UnityEngine.Events;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;

    public class MenuNotification : MonoBehaviour
    {
        public Button btn_ok;
        public Text msg_text;

        private void ok()
        {
            UnityEngine.Object.Destroy(base.gameObject);
        }

        private void Start()
        {
            EventSystem.current.SetSelectedGameObject(this.btn_ok.gameObject);
            this.btn_ok.onClick.AddListener(new UnityAction(this.ok));
        }
    }
}
