using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Gamepad navigation group. Its members are linked explicitly in a grid, row by row with the grid
/// size, one page of gridSize.x * gridSize.y members at a time. A zero x puts every member in one
/// row, a zero y puts every row on one page. The edges lead where this object's own Selectable
/// navigates, and selecting that Selectable passes focus on to the last selected member.
/// </summary>
public class SelectableDock : MonoBehaviour, ISelectHandler
{
    [SerializeField] private Vector2Int gridSize;
    [SerializeField] private bool selectableLink = true;

    private List<Selectable> selectableList = new List<Selectable>();
    private Selectable lastSelected;
    private int page;

    public void AddSelectable(Selectable selectable)
    {
        // The newest notifier releases the older ones, which takes the selectable out of its
        // previous dock.
        selectable.gameObject.AddComponent<SelectableDockNotifier>().SetNotifier(this);
        if (!selectableList.Contains(selectable))
        {
            selectableList.Add(selectable);
        }
        LinkSelectables();
    }

    public void RemoveSelectable(Selectable selectable)
    {
        selectableList.Remove(selectable);
        if (lastSelected == selectable)
        {
            lastSelected = null;
        }
        LinkSelectables();
    }

    public void ResetSelectable()
    {
        selectableList.Clear();
        lastSelected = null;
    }

    /// <summary>
    /// Moves the remembered member to the same slot of the new page. Unless it is the first setup,
    /// focus held by a member of this dock follows it.
    /// </summary>
    public void SetPage(int page, bool firstSetup)
    {
        // An empty dock gets page -1 from its caller, which is taken as page 0.
        this.page = Mathf.Max(0, page);
        selectableList.RemoveAll(s => s == null);
        int pageSize = GetPageSize();
        int slot = Mathf.Max(0, selectableList.IndexOf(lastSelected)) % pageSize;
        int index = Mathf.Min(this.page * pageSize + slot, selectableList.Count - 1);
        lastSelected = index >= 0 ? selectableList[index] : null;

        GameObject selected = EventSystem.current.currentSelectedGameObject;
        if (!firstSetup && lastSelected != null && selected != null
            && selectableList.Contains(selected.GetComponent<Selectable>()))
        {
            SelectIfController.StaticSelect(lastSelected);
        }
    }

    /// <summary>
    /// false leaves the edges unlinked so focus stays inside the dock; true also relinks after this
    /// object's own navigation changed.
    /// </summary>
    public void SetSelectableLink(bool active)
    {
        selectableLink = active;
        LinkSelectables();
    }

    public void SetGridSize(Vector2Int size)
    {
        gridSize = size;
        LinkSelectables();
    }

    public void UpdateLastSelected(Selectable selectable)
    {
        lastSelected = selectable;
    }

    public void OnSelect(BaseEventData eventData)
    {
        Selectable target = lastSelected;
        if (target == null)
        {
            int first = page * GetPageSize();
            target = first < selectableList.Count ? selectableList[first] : null;
        }
        if (target != null)
        {
            StartCoroutine(RedirectCoroutine(target));
        }
    }

    private IEnumerator RedirectCoroutine(Selectable target)
    {
        // A selection cannot change while one is running, so the redirect waits for the frame end.
        yield return new WaitForEndOfFrame();
        if (EventSystem.current.currentSelectedGameObject == gameObject && target != null)
        {
            SelectIfController.StaticSelect(target);
        }
    }

    private int GetColumnCount()
    {
        return gridSize.x > 0 ? gridSize.x : Mathf.Max(1, selectableList.Count);
    }

    private int GetPageSize()
    {
        return gridSize.y > 0 ? GetColumnCount() * gridSize.y : Mathf.Max(1, selectableList.Count);
    }

    private void LinkSelectables()
    {
        selectableList.RemoveAll(s => s == null);

        Selectable dockSelectable = GetComponent<Selectable>();
        Navigation outside = new Navigation();
        if (selectableLink && dockSelectable != null)
        {
            outside = dockSelectable.navigation;
        }

        int columns = GetColumnCount();
        int pageSize = GetPageSize();
        for (int i = 0; i < selectableList.Count; i++)
        {
            // Each page is its own grid: members link to their neighbours on the same page only.
            int pageEnd = Mathf.Min((i / pageSize + 1) * pageSize, selectableList.Count);
            int column = i % pageSize % columns;
            int row = i % pageSize / columns;

            Selectable selectable = selectableList[i];
            Navigation nav = selectable.navigation;
            nav.mode = Navigation.Mode.Explicit;
            nav.selectOnLeft = column > 0 ? selectableList[i - 1] : outside.selectOnLeft;
            nav.selectOnRight = column < columns - 1 && i + 1 < pageEnd ? selectableList[i + 1] : outside.selectOnRight;
            nav.selectOnUp = row > 0 ? selectableList[i - columns] : outside.selectOnUp;
            nav.selectOnDown = i + columns < pageEnd ? selectableList[i + columns] : outside.selectOnDown;
            selectable.navigation = nav;

            // A member that is itself a dock relinks its own edges to the links just set.
            if (selectable.TryGetComponent(out SelectableDock innerDock) && innerDock != this)
            {
                innerDock.LinkSelectables();
            }
        }
    }
}
