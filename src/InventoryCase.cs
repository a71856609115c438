/*
 * Makes each case a hover target and a holder for one InventoryItem. Update checks the distance to
 * the pointer or controller cursor and claims or releases the dock's shared currentHoverCase.
 * SetItem keeps the altar flag and the case's selectable list in step with the held item.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class InventoryCase : MonoBehaviour
{
    [SerializeField] private float moveSpeed = 20f;
    [SerializeField] private bool canBeManualFill = true;

    private InventoryItem item;
    private InventoryDock inventoryDock;
    private PlayerInput playerInput;
    private AutelManager autelManager;
    private NavigationCursor navigationCursor;
    [SerializeField] private bool forAltar = false;
    [SerializeField] private SelectableDock selectableDock;

    void Start()
    {
        inventoryDock = FindFirstObjectByType<InventoryDock>();
        playerInput = FindFirstObjectByType<PlayerInput>();
        autelManager = FindFirstObjectByType<AutelManager>();
        navigationCursor = FindFirstObjectByType<NavigationCursor>();
    }

    void Update()
    {
        // test if hit
        Vector2 position = Camera.main.ScreenToWorldPoint(playerInput.actions["Point"].ReadValue<Vector2>());
        if (ManageOnlyController.IsControllerActive()) position = navigationCursor.GetCursorPosition();
        // Within 0.2 world units a case claims the hover slot only if it is empty, and releases it
        // only if it holds it, so overlapping cases cannot take it from each other.
        if (Vector2.Distance(position, transform.position) < .2f && inventoryDock.currentHoverCase == null)
        {
            inventoryDock.currentHoverCase = this;
            return;
        }
        else if (Vector2.Distance(position, transform.position) >= .2f && inventoryDock.currentHoverCase == this)
        {
            inventoryDock.currentHoverCase = null;
        }
    }

    public void SetItem(InventoryItem newItem)
    {
        item = newItem;
        if (forAltar)
        {
            autelManager.SetAltarCaseItem(newItem != null);
        }
        // The selectable list is rebuilt from scratch, leaving it empty when the case is cleared.
        selectableDock.ResetSelectable();
        if (newItem != null) selectableDock.AddSelectable(newItem.GetComponent<Selectable>());
    }

    public bool hasItem()
    {
        return item != null;
    }

    public bool CanBeManualFill()
    {
        return canBeManualFill;
    }

    public InventoryItem GetInventoryItem()
    {
        return item;
    }

    public void DestroyInventoryItem()
    {
        if (hasItem())
        {
            Destroy(item.gameObject);
            SetItem(null);
        }
    }
}
