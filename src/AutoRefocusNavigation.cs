/*
 * Keeps gamepad focus on something usable. A repeating check notices when the selected UI object
 * is missing, off screen or inactive, waits two seconds, checks again, and then selects the active
 * on-screen Selectable nearest the world origin. RefocusNearestPos can also be called with another
 * position, and it does nothing unless the controller scheme is active.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using UnityEngine.EventSystems;

public class AutoRefocusNavigation : MonoBehaviour
{
    [SerializeField] private bool canAutoRefocus = true; // If auto-refocus is allowed
    void Start()
    {
        // The first check runs after 5 seconds and then every 2 seconds; the method is found by
        // its name, so renaming it breaks this call.
        InvokeRepeating("AutoSelectCenteredSelectable", 5, 2);
    }

    public void AutoSelectCenteredSelectable()
    {
        if (EventSystem.current.currentSelectedGameObject == null ||
            !StaticUIMethods.IsOnScreen(EventSystem.current.currentSelectedGameObject)||
            !EventSystem.current.currentSelectedGameObject.activeInHierarchy)
        {
            StartCoroutine(AutoSelectCoroutine());
        }
    }

    IEnumerator AutoSelectCoroutine()
    {
        if (canAutoRefocus)
        {
            // This wait uses real time, so Time.timeScale does not affect it; the recheck below
            // skips refocusing if something was selected in the meantime.
            yield return new WaitForSecondsRealtime(2);

            if (EventSystem.current.currentSelectedGameObject == null ||
                !StaticUIMethods.IsOnScreen(EventSystem.current.currentSelectedGameObject) ||
                !EventSystem.current.currentSelectedGameObject.activeInHierarchy)
            {
                RefocusNearestPos(Vector2.zero);
            }
        }
    }

    public void RefocusNearestPos(Vector2 position)
    {
        if (!ManageOnlyController.IsControllerActive())
            return;
        StartCoroutine(RefocusNearestPosCoroutine(position));
    }
    IEnumerator RefocusNearestPosCoroutine(Vector2 position)
    {
        yield return new WaitForEndOfFrame();
        Selectable nearestSelectable = GetNearestSelectable(position);
        if (nearestSelectable != null)
        {
            EventSystem.current.SetSelectedGameObject(nearestSelectable.gameObject);
        }
    }

    public Selectable GetCenteredSelectable()
    {
        return GetNearestSelectable(Vector2.zero);
    }

    public Selectable GetNearestSelectable(Vector2 position)
    {
        var allSelectables = FindObjectsByType<Selectable>(FindObjectsSortMode.None);
        Selectable nearest = null;
        // Starting at 0 is harmless because the first candidate is always taken while nearest is
        // still null.
        float minDistance = 0;

        foreach (var sel in allSelectables)
        {
            if(sel != null)
                if(!sel.TryGetComponent<NotAutoFocusSelectable>(out _))
                    if (sel.gameObject.activeSelf && StaticUIMethods.IsOnScreen(sel.gameObject))
                    {
                        // This compares a world position with the given point, so Vector2.zero
                        // means the world origin, not the centre of the screen.
                        float distance = Vector2.Distance(sel.transform.position, position);
                        if (nearest == null || distance < minDistance)
                        {
                            minDistance = distance;
                            nearest = sel;
                        }
                    }
        }

        return nearest;
    }
}
