/*
 * Adds keyboard Tab navigation to the UI. Tab moves the selection to the selectable below the
 * current one and Shift+Tab to the one above, following the selectables' navigation links.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace SYSALIN {
    public class TabForUI : MonoBehaviour {
        EventSystem system;
        void Start ()
	    {
            system = EventSystem.current;
	    }

	    void Update ()
	    {
		    if (Input.GetKeyDown (KeyCode.Tab)
		        && system.currentSelectedGameObject != null 
			    && system.currentSelectedGameObject.GetComponent<Selectable>() != null) 
		    {
			    Selectable next = 
				    !Input.GetKey(KeyCode.LeftShift) && !Input.GetKey(KeyCode.RightShift) ?
				    system.currentSelectedGameObject.GetComponent<Selectable>().FindSelectableOnDown() :
				    system.currentSelectedGameObject.GetComponent<Selectable>().FindSelectableOnUp();
			    if (next != null)
			    {
					// An input field also receives a simulated pointer click so it becomes active
					// for typing, not just highlighted.
					InputField inputfield = next.GetComponent<InputField>();
					if (inputfield!=null)
				    {
						inputfield.OnPointerClick(new PointerEventData(system));
				    }
				    system.SetSelectedGameObject(next.gameObject);
			    } else {
				    // When there is no neighbour in that direction, the selection jumps to the
				    // first entry of Selectable.allSelectables.
				    next = Selectable.allSelectables[0];
				    system.SetSelectedGameObject(next.gameObject);
			    }
		    }
	    }
    }
}
