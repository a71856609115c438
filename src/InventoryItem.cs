/*
 * Drives one draggable item icon. Hovering fills the info panel, and pressing picks the item up
 * into the inventory dock. Releasing it uses it on the puzzle grid, sends it to the trash, places
 * it in an empty slot, or tweens it back to its base position. Scene services are looked up once
 * in Start and shared by every handler; in a scene without an InventoryDock the icon acts as a
 * collection entry instead. While held, Update moves it and DropUpdate highlights the tiles that
 * GetDropCaseTileList derives from the item's throw pattern. No pointer-down or pointer-up
 * handling happens until SetBasePos has run once.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using PrimeTween;
using System.Collections.Generic;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using UnityEngine.Localization;

/// <summary>
/// The four pointer interfaces feed isHover and isHold, which Update and the press/release handlers
/// read to decide between dragging, using and placing.
/// </summary>
public class InventoryItem : MonoBehaviour, IPointerExitHandler, IPointerEnterHandler, IPointerDownHandler, IPointerUpHandler
{
    [SerializeField]
    private ItemSO itemSO;

    [SerializeField]
    private LocalizedString ID_Item;
    [SerializeField]
    private LocalizedString ID_NotUnlocked;
    [SerializeField]
    private LocalizedString ID_NotFound;
    [SerializeField]
    private LocalizedString ID_FirstDiscovery;

    /// <summary>
    /// Holds per-item counts, the used-item counter and unlock checks; used both for
    /// first-discovery popups and for the collection view's found/new state.
    /// </summary>
    [SerializeField]
    private GlobalStatsSO globalStats;

    [SerializeField]
    private GameObject newTextGO;

    /// <summary>
    /// True from a successful pickup in OnPointerDown until release in OnPointerUp or a successful
    /// UseItem; Update only drags while it is set.
    /// </summary>
    private bool isHold = false;
    /// <summary>
    /// Set on pointer enter and cleared on exit; a press counts only while hovering or already
    /// holding.
    /// </summary>
    private bool isHover = false;

    private PlayerInput playerInput;
    /// <summary>
    /// Slot position the item returns to when a drop is rejected; also the reference for "resting"
    /// in OnPointerDown's 0.1 distance check.
    /// </summary>
    private Vector2 basePos = Vector2.zero;
    /// <summary>
    /// Stays false until SetBasePos runs, and both pointer handlers ignore all input until then, so
    /// a freshly spawned item cannot be grabbed.
    /// </summary>
    private bool basePosed = false;

    /// <summary>
    /// Found in Start; when no InventoryDock exists in the scene this stays null, and that null is
    /// what switches hover and new-text logic to collection mode.
    /// </summary>
    private InventoryDock inventoryDock;
    private InventoryCase inventoryCase;
    private InfoDock infoDock;
    /// <summary>
    /// Non-null when the item sits in a shop; use, trash, destroy and placement then require
    /// CanBuyInShop and charge through BuyInShop.
    /// </summary>
    private SpecificItemShop itemShop;
    private RewardsManager rewardsManager;
    private Main main;
    private TableauUIManager tableauUiManager;
    private UnlockPopupManager unlockPopupManager;
    private ArtifactManager artifactManager;
    private BossDock bossDock;
    /// <summary>
    /// Guards IncrementStats so one item instance adds to its global count at most once, even if
    /// placed, used or destroyed afterwards.
    /// </summary>
    private bool incrementedInStats = false;
    private ItemTrash itemTrash;

    [Header("Artifacts")]
    [SerializeField]
    private ArtifactSO ASO_RustyPickaxe;
    [SerializeField]
    private ArtifactSO ASO_MerchantBook;


    public ItemSO GetItemSO() { return itemSO; }

    [SerializeField]
    private float moveSpeed = 20f;

    /// <summary>
    /// Reapplies sprite, name and new-text marker right away, so an item can be retyped after
    /// spawning.
    /// </summary>
    public void SetItemSO(ItemSO item)
    {
        itemSO = item;
        ISO_SetUP();
    }

    public void SetInventoryCase(InventoryCase invCase)
    {
        inventoryCase = invCase;
    }

    public InventoryCase GetInventoryCase()
    {
        return inventoryCase;
    }

    /// <summary>
    /// Every service is cached here; the handlers and UseItem assume all of them were found and
    /// call them without null checks, except inventoryDock, whose null means collection mode.
    /// </summary>
    void Start()
    {
        itemTrash = FindFirstObjectByType<ItemTrash>();
        playerInput = FindFirstObjectByType<PlayerInput>();
        inventoryDock = FindFirstObjectByType<InventoryDock>();
        infoDock = FindFirstObjectByType<InfoDock>();
        rewardsManager = FindFirstObjectByType<RewardsManager>();
        main = FindFirstObjectByType<Main>();
        tableauUiManager = FindFirstObjectByType<TableauUIManager>();
        unlockPopupManager = FindFirstObjectByType<UnlockPopupManager>();
        artifactManager = FindFirstObjectByType<ArtifactManager>();
        bossDock = FindFirstObjectByType<BossDock>();

        ISO_SetUP();

    }

    /// <summary>
    /// Called from Start and SetItemSO. Because inventoryDock is only assigned in Start, a call
    /// made before Start runs takes UpdateNewText's collection branch.
    /// </summary>
    private void ISO_SetUP()
    {
        GetComponent<Image>().sprite = itemSO.GetIcon();
        name = itemSO.GetName();
        UpdateNewText();
    }

    public void SetItemShop(SpecificItemShop itemShop)
    {
        this.itemShop = itemShop;
    }

    /// <summary>
    /// Records the current world position as the return point and enables input. OnPointerUp
    /// schedules it with Invoke after a Time.deltaTime delay rather than calling it directly.
    /// </summary>
    public void SetBasePos()
    {
        basePos = transform.position;
        basePosed = true;
    }

    /// <summary>
    /// Runs every frame but acts only while held and the grab input is still down.
    /// </summary>
    void Update()
    {
        // Drag drop
        if (isHold)
        {
            bool testInput = false;
            // A mouse left press wins; if there is no mouse or the button is up, the "Submit"
            // action decides, so controller users hold Submit to keep dragging.
            if (Mouse.current != null && Mouse.current.leftButton.isPressed)
            {
                testInput = true;
            }
            else
            {
                testInput = playerInput.actions["Submit"].IsPressed();
            }
            if (testInput)
            {
                // With a controller active the item is not moved toward the pointer here, but the
                // drop preview below still refreshes.
                if (!ManageOnlyController.IsControllerActive())
                {
                    Vector2 mousePosition = Camera.main.ScreenToWorldPoint(playerInput.actions["Point"].ReadValue<Vector2>());
                    // Moves at most moveSpeed * deltaTime world units per frame, so the item
                    // trails the pointer instead of snapping; z is forced to 0.
                    transform.position = Vector3.MoveTowards(transform.position, new Vector3(mousePosition.x, mousePosition.y, 0), moveSpeed * Time.deltaTime);
                }
                DropUpdate();
            }
        }
    }

    /// <summary>
    /// Only throwable items in a puzzle get a preview. Every tile's alert is cleared first, so
    /// tiles from the previous frame's footprint do not stay lit.
    /// </summary>
    private void DropUpdate()
    {
        if(isHold && itemSO.IsThrowableOnGrid() && main.IsInPuzzle())
        {
            for(int i = 0; i < tableauUiManager.casesList.Count; i++)
            {
                tableauUiManager.casesList[i].GetComponent<TilePicross>().SetItemSelectionAlert(false);
            }

            List<TilePicross> tilesList = GetDropCaseTileList();

            // An empty list means the item is not within 0.1 of any tile, so nothing is
            // highlighted. The center tile is flagged first, then every other tile in the
            // footprint is flagged with the center as reference.
            if (tilesList.Count > 0)
            {
                TilePicross centerTile = GetHoverCenterTile();

                centerTile.SetItemSelectionAlert(true, GetHoverCenterTile());
                for (int i = 0; i < tilesList.Count; i++)
                {
                    if (tilesList[i] != centerTile)
                    {
                        tilesList[i].SetItemSelectionAlert(true, centerTile);
                    }
                }
            }
        }
    }

    /// <summary>
    /// True only in a puzzle and when some grid tile lies within 0.1 world units of the item.
    /// </summary>
    public bool IsOnGrid()
    {
        return GetHoverCenterTile() != null;
    }

    /// <summary>
    /// Scans every grid tile for the nearest one closer than 0.1 units and returns it, or null
    /// outside a puzzle or when none is that close.
    /// </summary>
    private TilePicross GetHoverCenterTile()
    {
        if (main.IsInPuzzle())
        {
            // Packs the best tile index into x and its distance into y; -1 in x marks "nothing
            // found yet".
            Vector2 idxAndDistance = -Vector2.one;

            for (int i = 0; i < tableauUiManager.casesList.Count;i++)
            {
                float distance = Vector2.Distance(tableauUiManager.casesList[i].transform.position, transform.position);
                
                if(distance < 0.1f)
                {
                    if(idxAndDistance.x == -1 || distance < idxAndDistance.y)
                    {
                        idxAndDistance = new Vector2(i, distance);
                    }
                }
            }

            if(idxAndDistance.x != -1)
            {
                return tableauUiManager.casesList[(int)idxAndDistance.x].GetComponent<TilePicross>();
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the tiles hit by dropping here: the footprint of the item's throw pattern, centered
    /// on the nearest tile and clipped to the grid. The list is empty outside a puzzle or away from
    /// the grid.
    /// </summary>
    public List<TilePicross> GetDropCaseTileList()
    {
        List<TilePicross> listToReturn = new List<TilePicross>();

        if (main.IsInPuzzle())
        {
            // Same nearest-tile search as GetHoverCenterTile; the index is needed here to derive
            // grid coordinates.
            Vector2 idxAndDistance = -Vector2.one;

            for (int i = 0; i < tableauUiManager.casesList.Count; i++)
            {
                float distance = Vector2.Distance(tableauUiManager.casesList[i].transform.position, transform.position);

                if (distance < 0.1f)
                {
                    if (idxAndDistance.x == -1 || distance < idxAndDistance.y)
                    {
                        idxAndDistance = new Vector2(i, distance);
                    }
                }
            }

            if (idxAndDistance.x != -1)
            {
                // casesList is row-major with dimensions.x columns. For example, index 7 on a
                // 5-wide grid gives coordY 7/5 = 1 and coordX 7%5 = 2.
                Vector2Int dimensions = main.GetDimensions();
                int coordY = (int)idxAndDistance.x / dimensions.x;
                int coordX = (int)idxAndDistance.x % dimensions.x;

                // patternSize is a radius: every pattern walks a (2*patternSize+1)-wide window
                // whose offsets run from -patternSize to +patternSize around the center.
                int patternSize = itemSO.GetPatternSize();
                ItemSO.ThrowPattern pattern = itemSO.GetThrowPattern();

                switch (pattern)
                {
                    // Full square, clipped to the grid. With patternSize 1 centered at (x 2, y 1)
                    // on a 5-wide grid, it covers rows 0–2 and columns 1–3, which is 9 tiles.
                    case ItemSO.ThrowPattern.Square:
                        for (int y = 0; y < 1 + patternSize * 2; y++)
                        {
                            for(int x = 0; x < 1 + patternSize * 2; x++)
                            {
                                int squareCoordY = coordY + y - patternSize;
                                int squareCoordX = coordX + x - patternSize;
                                // Cells outside the grid are skipped rather than wrapped, so tiles
                                // near an edge or corner yield fewer entries.
                                if (squareCoordY >= 0 && squareCoordY < dimensions.y && squareCoordX >= 0 && squareCoordX < dimensions.x)
                                {
                                    TilePicross tempTilePicross = tableauUiManager.casesList[squareCoordY * dimensions.x + squareCoordX].GetComponent<TilePicross>();
                                    listToReturn.Add(tempTilePicross);
                                }
                            }
                        }
                        break;
                    // Horizontal run in the center's row; only the column needs a bounds check
                    // because the row is the center's own.
                    case ItemSO.ThrowPattern.Line:
                        for (int x = 0; x < 1 + patternSize*2; x++)
                        {
                            int squareCoordY = coordY;
                            int squareCoordX = coordX + x - patternSize;
                            if (squareCoordX >= 0 && squareCoordX < dimensions.x)
                            {
                                TilePicross tempTilePicross = tableauUiManager.casesList[squareCoordY * dimensions.x + squareCoordX].GetComponent<TilePicross>();
                                listToReturn.Add(tempTilePicross);
                            }
                        }
                        break;
                    // Vertical run in the center's column; only the row is bounds-checked.
                    case ItemSO.ThrowPattern.Column:
                        for (int y = 0; y < 1 + patternSize*2; y++)
                        {
                            int squareCoordY = coordY + y - patternSize;
                            int squareCoordX = coordX;
                            if (squareCoordY >= 0 && squareCoordY < dimensions.y)
                            {
                                TilePicross tempTilePicross = tableauUiManager.casesList[squareCoordY * dimensions.x + squareCoordX].GetComponent<TilePicross>();
                                listToReturn.Add(tempTilePicross);
                            }
                        }
                        break;
                    // Cells where the row offset equals the column offset: from (-p,-p) through
                    // the center to (+p,+p).
                    case ItemSO.ThrowPattern.InvertedDiagonal:
                        for (int y = 0; y < 1 + patternSize * 2; y++)
                        {
                            for (int x = 0; x < 1 + patternSize * 2; x++)
                            {
                                if (y == x)
                                {
                                    int squareCoordY = coordY + y - patternSize;
                                    int squareCoordX = coordX + x - patternSize;
                                    if (squareCoordY >= 0 && squareCoordY < dimensions.y && squareCoordX >= 0 && squareCoordX < dimensions.x)
                                    {
                                        TilePicross tempTilePicross = tableauUiManager.casesList[squareCoordY * dimensions.x + squareCoordX].GetComponent<TilePicross>();
                                        listToReturn.Add(tempTilePicross);
                                    }
                                }
                            }
                        }
                        break;
                    // Cells where the offsets sum to zero (y + x == 2p): from (-p row, +p column)
                    // through the center to (+p row, -p column).
                    case ItemSO.ThrowPattern.Diagonal:
                        for (int y = 0; y < 1 + patternSize * 2; y++)
                        {
                            for (int x = 0; x < 1 + patternSize * 2; x++)
                                if (y + x == patternSize * 2)
                                {
                                    int squareCoordY = coordY + y - patternSize;
                                    int squareCoordX = coordX + x - patternSize;
                                    if (squareCoordY >= 0 && squareCoordY < dimensions.y && squareCoordX >= 0 && squareCoordX < dimensions.x)
                                    {
                                        TilePicross tempTilePicross = tableauUiManager.casesList[squareCoordY * dimensions.x + squareCoordX].GetComponent<TilePicross>();
                                        listToReturn.Add(tempTilePicross);
                                    }
                                }
                        }
                        break;
                    // Union of both diagonals. The center satisfies both tests but the || adds it
                    // once, so patternSize 1 yields 5 tiles on an open grid.
                    case ItemSO.ThrowPattern.Cross:
                        for (int y = 0; y < 1 + patternSize * 2; y++)
                        {
                            for (int x = 0; x < 1 + patternSize * 2; x++)
                            {
                                if (y + x == patternSize * 2 || y == x)
                                {
                                    int squareCoordY = coordY + y - patternSize;
                                    int squareCoordX = coordX + x - patternSize;
                                    if (squareCoordY >= 0 && squareCoordY < dimensions.y && squareCoordX >= 0 && squareCoordX < dimensions.x)
                                    {
                                        TilePicross tempTilePicross = tableauUiManager.casesList[squareCoordY * dimensions.x + squareCoordX].GetComponent<TilePicross>();
                                        listToReturn.Add(tempTilePicross);
                                    }
                                }
                            }
                        }
                        break;
                }
            }
        }

        return listToReturn;
    }

    /// <summary>
    /// Returns true and destroys this object when the item's action succeeds, and false with a
    /// camera shake when the shop refuses or the action fails. The use sound plays before any
    /// check, so it also plays on failure.
    /// </summary>
    public bool UseItem()
    {
        SoundManager.Instance.PlaySound2D("Item_Use");

        // A shop item that cannot be bought is rejected before ItemAction runs, so no effect
        // happens without payment.
        if (itemShop != null && !itemShop.CanBuyInShop(this))
        {
            ErrorShake();
            return false;
        }
        else if (itemSO.ItemAction(this))
        {
            // Side effects below run only after ItemAction reports success, in this order: stats
            // and unlock checks, artifact bonuses, shop charge, then slot and dock cleanup.
            IncrementStats();

            globalStats.stats.usedItemCount++;
            globalStats.CheckAllUnlockConditions(true);

            if(main.IsInPuzzle())
            {
                Artifact artifactRustyPickaxe = artifactManager.GetArtifactWithSO(ASO_RustyPickaxe);

                if(artifactRustyPickaxe != null)
                {
                    // The artifact's float value is rounded to a cell count, for example 2.6 gives
                    // 3 random cells filled with "Crystal_Yellow".
                    int numberOfCells = Mathf.RoundToInt(artifactRustyPickaxe.GetFloatValue());
                    artifactRustyPickaxe.UseVFXEffect();

                    main.FillXRandomCell(numberOfCells, "Crystal_Yellow");
                }

                // Only an active, undefeated boss is hit. The rounded value is negated so AddHP
                // removes health: a value of 2.4 gives AddHP(-2).
                if (bossDock.IsBossDockActive() && !bossDock.IsDefeated())
                {
                    Artifact artifactMerchantBook = artifactManager.GetArtifactWithSO(ASO_MerchantBook);
                    if (artifactMerchantBook != null)
                    {
                        int hpRemoved = -Mathf.RoundToInt(artifactMerchantBook.GetFloatValue());
                        artifactMerchantBook.UseVFXEffect();

                        bossDock.AddHP(hpRemoved);
                    }
                }
            }

            // The shop is charged only after the action succeeded, so a failed use costs nothing.
            if (itemShop != null)
            {
                itemShop.BuyInShop(this);
            }

            // Clears the dock's hold and the slot's back-reference before destruction so neither
            // keeps pointing at a destroyed object.
            inventoryDock.SetHoldItem(null);
            if(inventoryCase != null)
            {
                inventoryCase.SetItem(null);
                inventoryCase = null;
            }

            rewardsManager.UseItemVerification(this);

            infoDock.ChangeTexts(null, "", "", "", "");

            // Moves navigation focus to the selectable nearest the item's position before it
            // disappears.
            FindFirstObjectByType<AutoRefocusNavigation>().RefocusNearestPos(transform.position);

            // A throwable used by dropping it on the grid still counts as held, so the release
            // sound and hold cleanup that OnPointerUp would perform happen here instead.
            if (itemSO.IsThrowableOnGrid())
            {
                SoundManager.Instance.PlaySound2D("Item_ClickUp");
                isHold = false;
                inventoryDock.SetHoldItem(null);
            }
            Destroy(gameObject);

            return true;
        }
        else
        {
            ErrorShake();
            return false;
        }
    }

    /// <summary>
    /// Removal path used without the item's action: it counts stats and charges the shop like
    /// UseItem, but skips ItemAction, artifacts and the used-item counter. It fails only when a
    /// shop refuses the purchase.
    /// </summary>
    public bool DestroyItem()
    {
        if (itemShop != null && !itemShop.CanBuyInShop(this))
        {
            ErrorShake();
            return false;
        }
        else
        {
            IncrementStats();

            if (itemShop != null)
            {
                itemShop.BuyInShop(this);
            }

            inventoryDock.SetHoldItem(null);
            if (inventoryCase != null)
            {
                inventoryCase.SetItem(null);
                inventoryCase = null;
            }

            rewardsManager.UseItemVerification(this);

            infoDock.ChangeTexts(null, "", "", "", "");

            FindFirstObjectByType<AutoRefocusNavigation>().RefocusNearestPos(transform.position);

            Destroy(gameObject);

            return true;
        }
    }

    /// <summary>
    /// A true result from IncrementItemCE triggers the first-discovery popup with the item's icon
    /// and name. The flag is set even when no popup is shown, so later calls on this instance do
    /// nothing.
    /// </summary>
    private void IncrementStats()
    {
        if (!incrementedInStats)
        {
            if (globalStats.IncrementItemCE(itemSO, 1))
            {
                unlockPopupManager.CreatePopup(itemSO.GetIcon(), ID_FirstDiscovery.GetLocalizedString(), itemSO.GetName(), ArtifactRarity.Common);
            }
            incrementedInStats = true;
        }
    }

    /// <summary>
    /// Camera shake with strength and length taken from Main; unlike CannotBuyShake it leaves the
    /// item where it is.
    /// </summary>
    private void ErrorShake()
    {
        PrimeTween.Tween.ShakeCamera(Camera.main, main.GetItemErrorShakeForce(), main.GetItemErrorShakeLength());
    }

    /// <summary>
    /// Two separate steps. First, right mouse or the "X" action on a hovered or held non-throwable
    /// uses it at once; throwables can only be used by dropping them on the grid. Second, a left
    /// press or Submit picks the item up.
    /// </summary>
    public void OnPointerDown(PointerEventData eventData)
    {
        if (basePosed)
        {
            if (isHover || isHold)
            {
                bool testInput = false;
                if(Mouse.current != null && Mouse.current.rightButton.isPressed)
                {
                    testInput = true;
                }
                else
                {
                    testInput = playerInput.actions["X"].IsPressed();
                }
                if(testInput && !itemSO.IsThrowableOnGrid())
                {
                    UseItem();
                    return;
                }
            }

            // Only one item can be held at a time.
            if (!inventoryDock.IsHoldingAnyItem())
            {
                if (isHover || isHold)
                {
                    // Pickup also requires the item to rest within 0.1 of basePos, so it cannot be
                    // grabbed again mid-tween back to its slot.
                    if (Vector2.Distance(GetComponent<RectTransform>().position, basePos) < 0.1f)
                    {
                        bool testInput = false;
                        if (Mouse.current != null && Mouse.current.leftButton.isPressed)
                        {
                            testInput = true;
                        }
                        else
                        {
                            testInput = playerInput.actions["Submit"].IsPressed();
                        }
                        if (testInput)
                        {
                            SoundManager.Instance.PlaySound2D("Item_ClickDown");
                            isHold = true;
                            inventoryDock.SetHoldItem(this);
                            // The item leaves its slot's selectable list while dragged;
                            // OnPointerUp adds it back if it still has a slot.
                            if(inventoryCase != null)
                            {
                                inventoryCase.GetComponent<SelectableDock>().RemoveSelectable(GetComponent<Selectable>());
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Release is resolved in priority order: use on grid, trash, empty slot, then tween back to
    /// basePos. A grid use that returns false falls through to the remaining steps.
    /// </summary>
    public void OnPointerUp(PointerEventData eventData)
    {
        if (basePosed)
        {
            if (isHold)
            {
                if (itemSO.IsThrowableOnGrid() && IsOnGrid())
                {
                    if (UseItem())
                    {
                        return;
                    }
                }

                infoDock.ChangeTexts(null, "", "", "", "");

                SoundManager.Instance.PlaySound2D("Item_ClickUp");

                isHold = false;

                // Trashing a shop item requires it to be buyable; otherwise the camera shakes, the
                // item tweens back, and the slot checks below still run.
                if (itemTrash.IsNearEnough(this))
                {
                    bool couldBuy = true;

                    if(itemShop != null)
                    {
                        if(!itemShop.CanBuyInShop(this))
                        {
                            couldBuy = false;
                            CannotBuyShake();
                        }
                    }
                    if(couldBuy)
                    {
                        // Returns early, skipping the selectable re-add and the slot logic below.
                        itemTrash.DestroyItem(this);

                        inventoryDock.SetHoldItem(null);

                        return;
                    }
                }

                if (inventoryDock.currentHoverCase != null)
                {
                    // if case has no item and CanBeManualFill == true
                    if (!inventoryDock.currentHoverCase.hasItem() && inventoryDock.currentHoverCase.CanBeManualFill())
                    {
                        bool validatePlace = true;

                        if (itemShop != null)
                        {
                            if (!itemShop.CanBuyInShop(this))
                            {
                                validatePlace = false;
                            }
                            else
                            {
                                // Buying happens at placement, so moving an item out of a shop
                                // into a slot charges for it.
                                itemShop.BuyInShop(this);
                            }
                        }

                        if (validatePlace)
                        {
                            // The new slot takes the item before the old slot is cleared, and only
                            // then does inventoryCase switch to the new slot.
                            inventoryDock.currentHoverCase.SetItem(this);
                            if (inventoryCase != null)
                            {
                                inventoryCase.SetItem(null);
                            }
                            rewardsManager.UseItemVerification(this);

                            inventoryCase = inventoryDock.currentHoverCase;

                            transform.parent = inventoryDock.GetItemContainerTransform();
                            transform.position = inventoryDock.currentHoverCase.transform.position;
                            Invoke("SetBasePos", Time.deltaTime);

                            // Only slots belonging to the inventory dock count toward discovery
                            // stats.
                            if (inventoryDock.GetCasesList().Contains(inventoryCase))
                            {
                                IncrementStats();
                            }
                        }
                        else
                        {
                            CannotBuyShake();
                        }
                    }
                    else
                    {
                        // Animates the rect position from where it was dropped back to basePos
                        // over 0.2 seconds.
                        Tween.Custom((Vector2)GetComponent<RectTransform>().position, basePos, 0.2f, onValueChange: newValue => GetComponent<RectTransform>().position = newValue);
                    }
                }
                else
                {
                    Tween.Custom((Vector2)GetComponent<RectTransform>().position, basePos, 0.2f, onValueChange: newValue => GetComponent<RectTransform>().position = newValue);
                }

                // Restores the selectable to the current slot. After a placement this is the new
                // slot, so the item becomes navigable there.
                if (inventoryCase != null)
                {
                    inventoryCase.GetComponent<SelectableDock>().AddSelectable(GetComponent<Selectable>());
                }
                inventoryDock.SetHoldItem(null);
            }
        }
    }

    /// <summary>
    /// Shake plus a 0.2-second tween back to basePos, used where a shop refusal should also undo
    /// the drag.
    /// </summary>
    private void CannotBuyShake()
    {
        PrimeTween.Tween.ShakeCamera(Camera.main, main.GetItemErrorShakeForce(), main.GetItemErrorShakeLength());
        Tween.Custom((Vector2)GetComponent<RectTransform>().position, basePos, 0.2f, onValueChange: newValue => GetComponent<RectTransform>().position = newValue);
    }

    /// <summary>
    /// The marker is always hidden first and shown only in collection mode, when the item's stats
    /// entry is still flagged as new.
    /// </summary>
    public void UpdateNewText()
    {
        newTextGO.SetActive(false);
        if(inventoryDock == null)
        {
            CountSOEntry entry = globalStats.GetItemCE_Entry(itemSO);
            if(entry != null)
            {
                if(entry.isNewInCollection)
                    newTextGO.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Inventory mode shows name, description, price with the money sprite, and the item label.
    /// Collection mode shows a not-unlocked title with the unlock condition, a not-found title when
    /// the count is zero or there is no entry, or the full details when found.
    /// </summary>
    public void OnPointerEnter(PointerEventData eventData)
    {
        if (inventoryDock != null)
        {
            infoDock.ChangeTexts(gameObject, itemSO.GetName(), GetDescription(), itemSO.GetPrice()+" <sprite name=\"MoneySymbol\">", ID_Item.GetLocalizedString());
        }
        else
        {
            if (itemSO.CanUnlock(globalStats))
            {
                bool found = false;

                CountSOEntry entry = globalStats.GetItemCE_Entry(itemSO);
                if(entry != null)
                {
                    if(entry.count > 0)
                    {
                        found = true;
                        infoDock.ChangeTexts(gameObject, itemSO.GetName(), itemSO.GetDescription(), itemSO.GetPrice() + " <sprite name=\"MoneySymbol\">", ID_Item.GetLocalizedString());
                    }

                    // Hovering in the collection is what consumes the "new" flag; the marker is
                    // refreshed and the collection selector rechecks its own new state.
                    if (entry.isNewInCollection)
                    {
                        entry.isNewInCollection = false;
                        UpdateNewText();
                        FindFirstObjectByType<CollectionSelector>().CheckNewCollection();
                    }
                }
                if (!found)
                {
                    infoDock.ChangeTexts(gameObject, ID_NotFound.GetLocalizedString(), "", "", ID_Item.GetLocalizedString());
                }
            }
            else
            {
                infoDock.ChangeTexts(gameObject, ID_NotUnlocked.GetLocalizedString(), itemSO.GetConditionDescription(), "", ID_Item.GetLocalizedString());
            }
        }
        isHover = true;
    }

    /// <summary>
    /// The dock's suffix is appended only for non-throwable items, so the argument passed to
    /// GetItemDescriptionSuffix is always false. Throwables end with two blank lines and no suffix.
    /// </summary>
    private string GetDescription()
    {
        return itemSO.GetDescription() + "\n\n" + (inventoryDock != null && !itemSO.IsThrowableOnGrid() ? inventoryDock.GetItemDescriptionSuffix(itemSO.IsThrowableOnGrid()) : "");
    }

    /// <summary>
    /// While the left mouse button is down the panel keeps its text, so dragging off the icon does
    /// not blank it. Only the mouse is checked here, not the Submit action.
    /// </summary>
    public void OnPointerExit(PointerEventData eventData)
    {
        bool testInput = false;
        if (Mouse.current != null && Mouse.current.leftButton.isPressed)
        {
            testInput = true;
        }
        if (!testInput)
        {
            infoDock.ChangeTexts(null, "", "", "", "");
        }
        isHover = false;
    }
}
