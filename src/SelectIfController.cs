/*
 * Moves UI focus to a given Selectable only while ManageOnlyController reports an active
 * controller, either at once through the static method or at the end of the frame through a
 * coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SelectIfController : MonoBehaviour
{
    public void Select(Selectable selectable)
    {
        if (ManageOnlyController.IsControllerActive() == true)
        {
            StartCoroutine(SelectCoroutine(selectable));
        }
    }
    public static void StaticSelect(Selectable selectable)
    {
        if (ManageOnlyController.IsControllerActive() == true)
        {
            selectable.Select();
            EventSystem.current.SetSelectedGameObject(selectable.gameObject);
        }
    }

    private IEnumerator SelectCoroutine(Selectable selectable)
    {
        // Waiting until frame end lets the selection happen after the rest of this frame's work.
        yield return new WaitForEndOfFrame();
        selectable.Select();
        EventSystem.current.SetSelectedGameObject(selectable.gameObject);
    }
}
