/*
 * Ties a Selectable to one SelectableDock and reports each selection of it to that dock. When
 * SetNotifier runs on one notifier, every other notifier on the same GameObject is destroyed at
 * frame end. Before that, each of them removes the selectable from its old dock if that dock
 * differs from the new one.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SelectableDockNotifier : MonoBehaviour, ISelectHandler
{
    private SelectableDock selectableDock;
    private Selectable selectable;
    public void SetNotifier(SelectableDock selectableDock)
    {
        var notifiers = GetComponents<SelectableDockNotifier>();
        foreach (var notifier in notifiers)
        {
            if (notifier != this)
            {
                // Use a coroutine to release the old component at the end of the frame
                notifier.StartCoroutine(notifier.ReleaseAfterFrame(selectableDock));
            }
        }

        this.selectableDock = selectableDock;
        selectable = GetComponent<Selectable>();
    }
    
    public void OnSelect(BaseEventData eventData)
    {
        // selectableDock is set only in SetNotifier, so that call must come before the first
        // selection.
        selectableDock.UpdateLastSelected(selectable);
    }

    public void Release(SelectableDock newSelectableDock)
    {
        //Remove the component if the selectableDock is not the good one
        if (selectable != null && newSelectableDock != selectableDock)
        {
            selectableDock.RemoveSelectable(selectable);
        }
        Destroy(this);
    }

    private IEnumerator ReleaseAfterFrame(SelectableDock newSelectableDock)
    {
        yield return new WaitForEndOfFrame();
        Release(newSelectableDock);
    }
}
