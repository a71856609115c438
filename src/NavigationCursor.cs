using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// On-screen gamepad cursor. It sits on the EventSystem's selected object and carries the attached
/// Selectable (the held item) along with it.
/// </summary>
public class NavigationCursor : MonoBehaviour
{
    private Selectable attachSelectable;

    /// <summary>
    /// World position of the selected object; with nothing selected the cursor stays where it is.
    /// </summary>
    public Vector2 GetCursorPosition()
    {
        GameObject selected = EventSystem.current.currentSelectedGameObject;
        if (selected != null)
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
        }
    }
}
