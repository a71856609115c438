using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// On-screen gamepad cursor. It sits on the EventSystem's selected object and carries the attached
/// Selectable (the held item) along with it. The held item keeps the focus, so that its
/// SelectableCall hears the release that drops it: once a move has settled on an object, the
/// cursor stays there and the item takes the focus back with that object's navigation.
/// </summary>
public class NavigationCursor : MonoBehaviour
{
    private Selectable attachSelectable;
    private GameObject lastSelected;

    /// <summary>
    /// World position of the selected object; with nothing selected, or the held item selected,
    /// the cursor stays where it is.
    /// </summary>
    public Vector2 GetCursorPosition()
    {
        GameObject selected = EventSystem.current.currentSelectedGameObject;
        if (selected != null && (attachSelectable == null || selected != attachSelectable.gameObject))
        {
            return selected.transform.position;
        }
        return transform.position;
    }

    // null detaches
    public void SetAttachSelectable(Selectable selectable)
    {
        attachSelectable = selectable;
    }

    private void LateUpdate()
    {
        Vector2 cursorPosition = GetCursorPosition();
        transform.position = cursorPosition;
        if (attachSelectable != null && ManageOnlyController.IsControllerActive())
        {
            attachSelectable.transform.position = cursorPosition;
            // A move has settled when the selection held through a frame (redirects passed it on).
            GameObject selected = EventSystem.current.currentSelectedGameObject;
            if (selected != null && selected == lastSelected && selected != attachSelectable.gameObject)
            {
                attachSelectable.navigation = selected.GetComponent<Selectable>().navigation;
                SelectIfController.StaticSelect(attachSelectable);
            }
        }
        lastSelected = EventSystem.current.currentSelectedGameObject;
    }
}
