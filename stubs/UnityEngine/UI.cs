// Stand-in for the Unity engine (UnityEngine.UI, UnityEngine.Events, UnityEngine.EventSystems):
// texts, images, buttons, input fields, dropdowns, selection and clicks.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    /// <summary>
    /// Keeps UI state in plain fields. Events run their listeners from a snapshot list, and
    /// selectables join a static registry in Awake. Buttons fire onClick, and input fields take
    /// selection, on a pointer click only while active and interactable.
    /// </summary>
    public class Canvas : Behaviour { }

    public class RectTransform : Component
    {
        public Vector2 offsetMax;
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void Invoke() { foreach (var l in listeners.ToList()) l(); }
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public class EventSystem : UIBehaviour
    {
        public static EventSystem current;
        public GameObject currentSelectedGameObject { get; private set; }
        public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;
        void Awake() => current = this;
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        public Color color = Color.white;
    }

    public class MaskableGraphic : Graphic { }

    public class Text : MaskableGraphic
    {
        public string text = "";
    }

    public class Image : MaskableGraphic { }

    /// <summary>Navigation picks the nearest active selectable below (Down) or above (Up).</summary>
    public class Selectable : UIBehaviour
    {
        internal static readonly List<Selectable> registry = new List<Selectable>();
        public static List<Selectable> allSelectables => registry.Where(s => s != null && s.IsActive()).ToList();
        public bool interactable = true;

        void Awake() { registry.RemoveAll(s => s == null); registry.Add(this); }

        public bool IsInteractable() => interactable && enabled;

        Selectable Find(float dir)
        {
            Vector3 p = transform.position;
            return allSelectables.Where(s => s != this && s.IsInteractable() && (s.transform.position.y - p.y) * dir > 0)
                .OrderBy(s => (s.transform.position - p).sqrMagnitude).FirstOrDefault();
        }

        public Selectable FindSelectableOnDown() => Find(-1f);
        public Selectable FindSelectableOnUp() => Find(1f);
    }

    public class Button : Selectable
    {
        public UnityEvent onClick = new UnityEvent();

        public void OnPointerClick(PointerEventData eventData)
        {
            if (IsActive() && IsInteractable()) onClick.Invoke();
        }
    }

    public class InputField : Selectable
    {
        public string text = "";
        public void OnPointerClick(PointerEventData eventData)
        {
            if (!IsActive() || !IsInteractable()) return;
            EventSystem.current?.SetSelectedGameObject(gameObject);
        }
    }

    public class Dropdown : Selectable
    {
        public class OptionData
        {
            public string text;
            public OptionData(string text) { this.text = text; }
        }

        public List<OptionData> options = new List<OptionData>();
        public int value;
    }
}
