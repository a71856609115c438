/*
 * Runs one cell of a nonogram-style board. A cell can hold a block, a cross or a mark, can become
 * a timed gold or hunt bonus cell, and takes part in drag selection along a row or column. Drag
 * state lives on `main` (`selectType`, `firstSelected`, `lastSelected`) and is shared by every
 * tile. Each tile's `Update` reads input. The hovered tile starts a drag, aligned tiles compete to
 * become `lastSelected` by cursor distance, and the last-selected tile previews the stroke or
 * applies it when the buttons are released. Block, cross and mark changes go through delayed
 * coroutines so a stroke is applied cell by cell. `Initialise` must run before `SetUp` or
 * `Update`, because both use the references it injects.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using PrimeTween;
using UnityEngine.Localization;
using TMPro;

/// <summary>
/// Raises hover flags through the pointer interfaces; all other input is polled every frame in
/// `Update`.
/// </summary>
public class TilePicross : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    private Button button;
    
    private Main main;
    private Animator animator;
    private TableauUIManager tableauUi;
    private BossDock bossDock;
    private ArtifactManager artifactManager;
    private SceneTransition sceneTransition;
    private InventoryDock inventoryDock;
    /// <summary>
    /// Money granted per collected gold cell, passed to `inventoryDock.AddMoney`.
    /// </summary>
    [SerializeField] private int goldAmount = 30;

    /// <summary>
    /// Column (x) and row (y) on the board; `tableauUi.casesList` is indexed as y * width + x with
    /// width from `main.GetDimensions().x`.
    /// </summary>
    private Vector2Int listPos;

    private bool isHovered = false;

    public GameObject cross;
    public GameObject block;
    public GameObject mark;

    public GameObject top5x5;
    public GameObject left5x5;
    public Animator tileFireAnimator;
    public Animator targetAnimator;

    private PlayerInput playerInput;
    private NavigationCursor navigationCursor;
    private Selectable selectable;

    private HPDock hpDock;
    private TutorialManager tutorialManager;
    private InfoDock infoDock;
    
    [SerializeField] private GlobalStatsSO globalStats;

    [Header("Gold")]
    [SerializeField] private Vector2 goldDelayRange;
    [SerializeField] private LocalizedString ID_GoldTile_Name;
    [SerializeField] private LocalizedString ID_GoldTile_Description;
    public Image goldImage;
    private bool isGold;
    /// <summary>
    /// Running timer and fill tween for the active gold state; both are stopped whenever
    /// `SetGoldTile` is called again, so a new activation restarts the countdown.
    /// </summary>
    private Coroutine goldDisableCoroutine;
    private Tween goldDisableTween;

    [Header("Hunt")]
    [SerializeField] private Vector2 huntDelayRange;
    [SerializeField] private TextMeshProUGUI huntCountdown;
    [SerializeField] private LocalizedString ID_HuntTile_Name;
    [SerializeField] private LocalizedString ID_HuntTile_Description;
    public Image huntImage;
    private bool isHunt;
    private Coroutine huntDisableCoroutine;
    private Tween huntDisableTween;
    /// <summary>
    /// Drives the numeric countdown text, alongside the radial fill driven by `huntDisableTween`.
    /// </summary>
    private Tween huntCountdownDisableTween;

    [Header("Artifacts")] 
    [SerializeField] private ArtifactSO ASO_GoldenHearts;
    [SerializeField] private ArtifactSO ASO_GoldenRadish;
    [SerializeField] private ArtifactSO ASO_GoldenSword;


    /// <summary>
    /// Caches components from the same GameObject; the injected references come later from
    /// `Initialise`.
    /// </summary>
    void Awake()
    {
        button = GetComponent<Button>();
        animator = GetComponent<Animator>();
        selectable = GetComponent<Selectable>();
    }

    /// <summary>
    /// Adds the tile to the pool before deactivating it; deactivating the GameObject also halts
    /// coroutines started on this component.
    /// </summary>
    public void ReleaseInPool()
    {
        tableauUi.AddTileInPool(this);
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Stores every scene reference the tile uses; none of them are looked up by the tile itself,
    /// so calling `SetUp`, `Update` or the setters before this throws on null.
    /// </summary>
    public void Initialise(Main main, PlayerInput playerInput, NavigationCursor navigationCursor, BossDock bossDock, ArtifactManager artifactManager, SceneTransition sceneTransition, TableauUIManager tableauUi, InventoryDock inventoryDock, HPDock hpDock, TutorialManager tutorialManager, InfoDock infoDock)
    {

        this.main = main;
        this.playerInput = playerInput;
        this.navigationCursor = navigationCursor;
        this.bossDock = bossDock;
        this.artifactManager = artifactManager;
        this.sceneTransition = sceneTransition;
        this.tableauUi = tableauUi;
        this.inventoryDock = inventoryDock;
        this.hpDock = hpDock;
        this.tutorialManager = tutorialManager;
        this.infoDock = infoDock;
    }

    /// <summary>
    /// Resets the tile's visuals, parents it under `layout` and records its grid position. It then
    /// clears any leftover gold or hunt state, so a pooled tile starts clean.
    /// </summary>
    public void SetUp(Vector2Int pos, Transform layout)
    {
        block.SetActive(false);
        cross.SetActive(false);
        mark.SetActive(false);

        transform.SetParent(layout);
        listPos = pos;
        


        name = "Button_" + pos.x + "_" + pos.y;

        // Separator lines mark every fifth column and row, skipping index 0 at the board edge; for
        // example x = 5 and x = 10 show the left line, x = 0 and x = 3 do not.
        left5x5.SetActive(false);
        top5x5.SetActive(false);
        if (pos.x % 5 == 0 && pos.x != 0)
        {
            left5x5.SetActive(true);
        }

        if (pos.y % 5 == 0 && pos.y != 0)
        {
            top5x5.SetActive(true);
        }
        
        // Activated before the gold and hunt resets, which call `StopCoroutine` on this component.
        gameObject.SetActive(true);
        
        SetGoldTile(false);
        SetHuntTile(false);
    }

    public Selectable GetSelectable()
    {
        return selectable;
    }

    public Animator GetAnimator()
    {
        return animator;
    }

    /// <summary>
    /// Turns the gold state on or off. Activation shows a full fill and starts a randomised drain
    /// timer, extended by the golden radish artifact. Deactivation clears the info panel if it
    /// currently describes this tile.
    /// </summary>
    public void SetGoldTile(bool active)
    {
        isGold = active;
        goldImage.gameObject.SetActive(active);
        // Starts full; `GoldDisableCoroutine` drains it to 0 over the chosen duration.
        goldImage.fillAmount = 1;

        // Any previous timer and tween are stopped first, so switching on twice does not leave two
        // countdowns running.
        if(goldDisableCoroutine != null) 
            StopCoroutine(goldDisableCoroutine);
        if(goldDisableTween.isAlive) 
            goldDisableTween.Stop();
        
        if (active)
        {
            float randomDuration = Random.Range(goldDelayRange.x, goldDelayRange.y);
            Artifact artifact = artifactManager.GetArtifactWithSO(ASO_GoldenRadish);
            if(artifact != null)
            {
                artifact.UseVFXEffect();
                // The artifact value is floored to whole seconds; for example a roll of 6.3 s with
                // a value of 2.7 gives 6.3 + 2 = 8.3 s.
                int artifactValue = Mathf.FloorToInt(artifact.GetFloatValue());
                randomDuration += artifactValue;
            }
            goldDisableCoroutine = StartCoroutine(GoldDisableCoroutine(randomDuration)); 
        }
        else
        {
            // The panel is cleared only when it is showing this tile, so another tile's
            // description is left intact.
            if (infoDock.GetCurrentShowGameObject() == gameObject)
            {
                infoDock.ChangeTexts(null, "", "", "", "", default(Color), default(Color));
            }
        }
    }
    
    
    /// <summary>
    /// Turns the hunt state on or off, mirroring `SetGoldTile`. The fill grows from 0 instead of
    /// draining, and an expired hunt explodes instead of quietly disappearing.
    /// </summary>
    public void SetHuntTile(bool active)
    {
        isHunt = active;
        huntImage.gameObject.SetActive(active);
        huntImage.fillAmount = 0;

        if(huntDisableCoroutine != null) 
            StopCoroutine(huntDisableCoroutine);
        if(huntDisableTween.isAlive) 
            huntDisableTween.Stop();
        if(huntCountdownDisableTween.isAlive) 
            huntCountdownDisableTween.Stop();
        
        if (active)
        {
            float randomDuration = Random.Range(huntDelayRange.x, huntDelayRange.y);
            huntDisableCoroutine = StartCoroutine(HuntDisableCoroutine(randomDuration));
            // The setup sound plays only if it is not already playing, so several hunt cells armed
            // in the same frame give one sound.
            if(!SoundManager.Instance.IsOneShotSoundPlayingByName("Tile_Hunt_SetUp"))
            {
                SoundManager.Instance.PlaySound2D("Tile_Hunt_SetUp");
            }
        }
        else
        {
            if (infoDock.GetCurrentShowGameObject() == gameObject)
            {
                infoDock.ChangeTexts(null, "", "", "", "", default(Color), default(Color));
            }
        }
    }

    /// <summary>
    /// Drains the gold fill linearly over `delay` and clears the gold state when the same delay
    /// elapses.
    /// </summary>
    IEnumerator GoldDisableCoroutine(float delay)
    {
        goldDisableTween = Tween.Custom(1f, 0f, delay, (newVal) =>
        {
            goldImage.fillAmount = newVal;
        }, Ease.Linear);
        yield return new WaitForSeconds(delay);
        SetGoldTile(false);
    }

    /// <summary>
    /// Grows the hunt fill and counts the displayed seconds down over `delay`, then explodes the
    /// cell.
    /// </summary>
    IEnumerator HuntDisableCoroutine(float delay)
    {
        huntDisableTween = Tween.Custom(0f, 1f, delay, (newVal) =>
        {
            huntImage.fillAmount = newVal;
        }, Ease.Linear);
        huntCountdownDisableTween = Tween.Custom(delay, 0f, delay, (newVal) =>
        {
            // Rounded to whole seconds, so 4.6 remaining shows as "5".
            huntCountdown.text = $"{Mathf.RoundToInt(newVal)}";
        }, Ease.Linear);
        yield return new WaitForSeconds(delay);
        ExplodeHuntTile();
    }

    /// <summary>
    /// Grants the gold cell's rewards: money, plus healing from golden hearts and boss damage from
    /// golden sword when those artifacts are owned. It then clears the state and updates counters;
    /// the early return makes repeat calls do nothing once the state is off.
    /// </summary>
    void CollectGoldTile()
    {
        if(!IsGold()) return;
        
        Artifact artifact = artifactManager.GetArtifactWithSO(ASO_GoldenHearts);
        if(artifact != null)
        {
            artifact.UseVFXEffect();
            int artifactValue = Mathf.FloorToInt(artifact.GetFloatValue());
            hpDock.AddHP(artifactValue);
        }
        
        if (bossDock.IsBossDockActive())
        {
            // The sword's damage is sent as a negative `AddHP` only while a boss fight is active
            // and the boss is still undefeated.
            if(!bossDock.IsDefeated())
            {
                artifact = artifactManager.GetArtifactWithSO(ASO_GoldenSword);
                if(artifact != null)
                {
                    artifact.UseVFXEffect();
                    int artifactValue = -Mathf.FloorToInt(artifact.GetFloatValue());
                    bossDock.AddHP(artifactValue);
                }
            }
        }

        inventoryDock.AddMoney(goldAmount, true);
        SetGoldTile(false);
        
        globalStats.stats.collectedGoldCellCount++;
        main.IncrementFillGoldCellArtifactCount(1, this);
    }
    
    /// <summary>
    /// Counts the hunt cell as disarmed and clears it, which stops its explosion timer.
    /// </summary>
    void CollectHuntTile()
    {
        if(!IsHunt()) return;
        
        globalStats.stats.disabledHuntCellCount++;
        SetHuntTile(false);
        SoundManager.Instance.PlaySound2D("Tile_Hunt_Disable");
    }
    
    /// <summary>
    /// Costs 10 HP only while a puzzle is in progress and not finished. The hunt state is cleared
    /// in every case, so an expired timer never fires twice.
    /// </summary>
    void ExplodeHuntTile()
    {
        if (!main.IsGameEnd() && main.IsInPuzzle())
        {
            hpDock.AddHP(-10);
            SoundManager.Instance.PlaySound2D("Tile_Hunt_Explode");
        }

        SetHuntTile(false);
    }

    public bool IsGold()
    {
        return isGold;
    }
    
    public bool IsHunt()
    {
        return isHunt;
    }

    /// <summary>
    /// Every tile runs this each frame. The hovered tile starts a drag, tiles in the dragged line
    /// update `main.lastSelected`, and the tile that is `lastSelected` either previews the stroke
    /// (buttons held) or applies it (buttons released).
    /// </summary>
    void Update()
    {
        // Each action merges a mouse button with an input action, so controller buttons drive the
        // same drag; the `Mouse.current` checks cover setups with no mouse.
        bool isMouseLeftDown = (Mouse.current != null && Mouse.current.leftButton.isPressed) || playerInput.actions["Submit"].IsPressed();
        bool isMouseRightDown = (Mouse.current != null && Mouse.current.rightButton.isPressed) || playerInput.actions["X"].IsPressed();
        bool isMouseMiddleDown = (Mouse.current != null && Mouse.current.middleButton.isPressed) || playerInput.actions["Y"].IsPressed();
        
        if(!main.GetCanInteractWithPuzzle()) 
        {
            return;
        }
        // During a pausing delay the shared selection is wiped, so a drag in progress is dropped
        // and not applied afterwards.
        if(main.IsPausingDelay())
        {
            main.selectType = Main.SelectType.Null;
            main.firstSelected = null;
            main.lastSelected = null;
            return;
        }

        if (isHovered && !main.IsHoldingItem())
        {
            if (isMouseLeftDown || isMouseRightDown || isMouseMiddleDown)
            {
                // Only starts a drag when none is in progress and cancel was not just used; with
                // several buttons held, left wins over right and right over middle.
                if (main.firstSelected == null && !main.GetCancelClicked())
                {
                    main.selectType = Main.SelectType.Null;

                    if (isMouseLeftDown)
                    {
                        main.selectType = Main.SelectType.Left_Add; // left click
                    }
                    else if(isMouseRightDown)
                    {
                        main.selectType = Main.SelectType.Right_Add; // right click
                    }
                    else if(isMouseMiddleDown)
                    {
                        // Middle click toggles based on this first tile: if it is already marked
                        // the whole stroke removes marks, otherwise it adds them. The left and
                        // right remove modes are never chosen in this method.
                        main.selectType = IsMarked() ? Main.SelectType.Mark_Remove : Main.SelectType.Mark_Add; // middle click
                    }
                    

                    if (main.selectType != Main.SelectType.Null)
                    {
                        if (main.IsInPuzzle())
                        {
                            // External navigation is turned off for the duration of the drag and
                            // turned back on when the stroke is applied.
                            tableauUi.SetExternalNavigation(false);

                            main.firstSelected = this;
                            main.lastSelected = this;
                        }
                    }

                }
            }
            else
            {
                animator.SetBool("hovered", true);
                // Passes this tile's column and row to the clue highlighting while the pointer
                // only rests on it.
                tableauUi.HoverIndices(listPos.x,listPos.y);
            }
        }
        else
        {
            animator.SetBool("hovered", false);
        }

        // While a drag is active, every tile in the first tile's row or column compares its own
        // distance to the cursor with that of the current `lastSelected` and takes over if closer.
        // Across frames this leaves the aligned tile nearest the cursor selected, so strokes stay
        // straight.
        if(main.firstSelected != null && main.lastSelected != this && main.IsInPuzzle())
        {
            if (listPos.x == main.firstSelected.listPos.x || listPos.y == main.firstSelected.listPos.y)
            {
                Vector2 cursorPosition = Camera.main.ScreenToWorldPoint(main.GetPlayerInput().actions["Point"].ReadValue<Vector2>());
                // With a controller the navigation cursor replaces the pointer position.
                if(ManageOnlyController.IsControllerActive())
                {
                    cursorPosition = navigationCursor.GetCursorPosition();
                }
                if(Vector2.Distance(cursorPosition, transform.position) <
                   Vector2.Distance(cursorPosition, main.lastSelected.transform.position))
                {
                    main.lastSelected = this;
                }
                
            }
        }
        
        
        if(main.lastSelected == this && main.IsInPuzzle())
        {
            // All buttons are up, so the stroke is committed from `firstSelected` to this tile.
            if (!isMouseLeftDown && !isMouseRightDown && !isMouseMiddleDown)
            {
                main.SetHasPlayerInteractWithGridThisPuzzle();
                tableauUi.SetExternalNavigation(true);
                main.SetCancelControl(false);

                Vector2Int start = main.firstSelected.listPos;
                Vector2Int end = main.lastSelected.listPos;

                float delay = 0.05f;
                List<Vector2Int> positions = new List<Vector2Int>();
                positions.Add(start);
                // Stroke length; tiles are aligned, so one component is 0. Start (2,3) to end
                // (5,3) gives dif 3, and the integer step (3/3, 0/3) = (1,0) yields (3,3), (4,3),
                // (5,3). If start equals end, dif is 0, the loop is skipped and only the start
                // cell is used.
                int dif = Mathf.Max(Mathf.Abs(start.x - end.x), Mathf.Abs(start.y - end.y));

                for (int i = 0; i < dif; i++)
                {
                    Vector2Int cellPos = new Vector2Int(start.x + ((end.x - start.x) / dif) * (i + 1), start.y + ((end.y - start.y) / dif) * (i+1));
                    positions.Add(cellPos);
                }

                for (int j = 0; j < positions.Count; j++)
                {
                    TilePicross caseTemp = tableauUi.casesList[positions[j].y * main.GetDimensions().x + positions[j].x].GetComponent<TilePicross>();
                    // Under the sun red light boss effect, each cell of the stroke that is still
                    // unfilled causes one damage call.
                    if(bossDock.IsSunRedLight())
                    {
                        if(!caseTemp.IsFilled())
                        {
                            bossDock.SunRedLightDamage();
                        }
                    }
                    // Left strokes skip crossed cells and cells locked by the tutorial.
                    if (main.selectType == Main.SelectType.Left_Add || main.selectType == Main.SelectType.Left_Remove) // left click
                    {
                        if (!caseTemp.cross.activeSelf && caseTemp.CanFillInTutorial())
                        {
                            
                            // Remove mode un-blocks the cell; add mode blocks it only if the
                            // solution has it filled. Each cell is delayed by its stroke index ×
                            // 0.05 s, so the fourth cell lands at 0.15 s.
                            if (main.selectType == Main.SelectType.Left_Remove)
                            {
                                caseTemp.SetBlock(false, j*delay);
                            }
                            else if(main.GetSolutionTableau().GetCase(caseTemp.listPos.x, caseTemp.listPos.y) && main.selectType == Main.SelectType.Left_Add)
                            {
                                caseTemp.SetBlock(true, j*delay);
                            }
                            else
                            {
                                // A wrong block is reported as an error. Against the dragon boss
                                // this burns the cell's whole row and column and ends the stroke.
                                // Otherwise the cell is crossed to show its true state, except
                                // during the goblin boss fight.
                                main.ErreurPose(caseTemp, false);
                                if (bossDock.GetCurrentBossNode() == bossDock.MNSO_Dragon && bossDock.IsBossDockActive())
                                {
                                    EraseLineColumn(caseTemp.listPos);
                                    break;
                                    
                                }
                                else if(!bossDock.IsBossDockActive() || (bossDock.IsBossDockActive() && bossDock.GetCurrentBossNode() != bossDock.MNSO_Gobelin))
                                {
                                    caseTemp.SetCross(true, j*delay);
                                }
                            }
                        }

                    }
                    else if (main.selectType == Main.SelectType.Right_Add || main.selectType == Main.SelectType.Right_Remove) // right click
                    {
                        // Right strokes skip blocked and tutorial-locked cells, and do nothing at
                        // all during the goblin boss fight.
                        if (!caseTemp.block.activeSelf && caseTemp.CanFillInTutorial() && (!bossDock.IsBossDockActive() || (bossDock.IsBossDockActive() && bossDock.GetCurrentBossNode() != bossDock.MNSO_Gobelin)))
                        {
                            if (main.selectType == Main.SelectType.Right_Remove)
                            {
                                caseTemp.SetCross(false, j*delay);
                            }
                            else if(!main.GetSolutionTableau().GetCase(caseTemp.listPos.x, caseTemp.listPos.y) && main.selectType == Main.SelectType.Right_Add)
                            {
                                // Placing a cross clears the flag passed to
                                // `SetIsWithoutCrossAndMark`.
                                main.SetIsWithoutCrossAndMark(false);
                                caseTemp.SetCross(true, j*delay);
                            }
                            else
                            {
                                // A cross on a cell the solution fills is reported as an error
                                // (flag true). The dragon boss again burns the row and column and
                                // stops the stroke; otherwise the cell is shown as blocked.
                                main.ErreurPose(caseTemp, true);
                                if (bossDock.GetCurrentBossNode() == bossDock.MNSO_Dragon && bossDock.IsBossDockActive())
                                {
                                    EraseLineColumn(caseTemp.listPos);
                                    break;
                                }
                                else
                                {
                                    caseTemp.SetBlock(true, j*delay);
                                }

                            }
                        }

                    }
                    else if (main.selectType == Main.SelectType.Mark_Add || main.selectType == Main.SelectType.Mark_Remove)
                    {
                        // Marks only change cells whose state differs from the mode: add marks
                        // unmarked cells, remove clears marked ones, others are left alone.
                        if (!caseTemp.IsMarked())
                        {
                            if (main.selectType == Main.SelectType.Mark_Add)
                            {
                                main.SetIsWithoutCrossAndMark(false);
                                caseTemp.SetMark(true, j*delay);
                            }
                        }
                        else
                        {
                            if (main.selectType == Main.SelectType.Mark_Remove)
                            {
                                caseTemp.SetMark(false, j*delay);
                            }
                        }
                    }
                }
                // Clears the shared drag state, so the next press can start a new stroke.
                main.ResetSelection();
            }
            else
            {
                // Buttons still held: shows which cells the stroke would change. All tiles are
                // un-highlighted first, then the line from first to this tile is highlighted
                // again.
                main.SetCancelControl(true);
                tableauUi.HoverIndices(listPos.x,listPos.y);
                
                for (int i = 0; i < tableauUi.casesList.Count; i++)
                {
                    tableauUi.casesList[i].animator.SetBool("selected",false);
                }

                Vector2Int firstV = main.firstSelected.listPos;
                Vector2Int lastV = main.lastSelected.listPos;

                // Reduces the line to one axis; if both tiles share a column (same x) the range
                // runs over rows, otherwise over columns. If first and last are the same tile, the
                // row range is a single value.
                Vector2Int localStartEnd = firstV.x == lastV.x ?
                    new Vector2Int(firstV.y, lastV.y) : 
                    new Vector2Int(firstV.x, lastV.x);
                int sign = (int)Mathf.Sign(localStartEnd.y - localStartEnd.x);
                
                // Walks inclusively from first to last in either direction, stepping by `sign`.
                for (int j = localStartEnd.x; (localStartEnd.x <= localStartEnd.y) ? j <= localStartEnd.y : j >= localStartEnd.y; j += sign)
                {
                    if (j == localStartEnd.x)
                    {
                        main.firstSelected.animator.SetBool("selected", true);
                    }
                    else
                    {
                        // For a horizontal line the row stays at `firstV.y` and `j` is the column;
                        // for a vertical line the column stays at `firstV.x` and `j` is the row.
                        TilePicross caseTemp = (firstV.x != lastV.x) ? 
                            tableauUi.casesList[firstV.y * main.GetDimensions().x + j].GetComponent<TilePicross>() : 
                            tableauUi.casesList[j * main.GetDimensions().x + firstV.x].GetComponent<TilePicross>();
                        
                        if (main.selectType == Main.SelectType.Left_Add || main.selectType == Main.SelectType.Left_Remove) // left click
                        {
                            if (!caseTemp.cross.activeSelf)
                            {
                                // Highlights only cells the stroke would change: add previews
                                // non-blocked cells, remove previews blocked ones; crossed cells
                                // are never previewed.
                                if ((main.selectType == Main.SelectType.Left_Add) ? !caseTemp.block.activeSelf : caseTemp.block.activeSelf)
                                {
                                    caseTemp.animator.SetBool("selected", true);

                                    // Starts each cell's animation at the first tile's phase
                                    // shifted by 0.1 per step, giving a travelling wave; for
                                    // example phase 1.7 with j = 3 and sign +1 gives (1.7 − 0.3) %
                                    // 1 = 0.4.
                                    caseTemp.animator.Play(main.firstSelected.animator.GetCurrentAnimatorStateInfo(0).shortNameHash, 0,
                                        (main.firstSelected.animator.GetCurrentAnimatorStateInfo(0).normalizedTime + (j * 0.1f * -sign)) % 1);
                                }

                            }

                        }
                        else if (main.selectType == Main.SelectType.Right_Add || main.selectType == Main.SelectType.Right_Remove) // right click
                        {
                            if (!caseTemp.block.activeSelf)
                            {
                                if ((main.selectType == Main.SelectType.Right_Add) ? !caseTemp.cross.activeSelf : caseTemp.cross.activeSelf)
                                {
                                    caseTemp.animator.SetBool("selected", true);

                                    caseTemp.animator.Play(main.firstSelected.animator.GetCurrentAnimatorStateInfo(0).shortNameHash, 0,
                                        (main.firstSelected.animator.GetCurrentAnimatorStateInfo(0).normalizedTime + (j * 0.1f * -sign)) % 1);
                                }

                            }
                        }
                        else if (main.selectType == Main.SelectType.Mark_Add || main.selectType == Main.SelectType.Mark_Remove) // middle click
                        {
                            // Mark previews appear only on cells with neither a block nor a cross.
                            if (!caseTemp.block.activeSelf && !caseTemp.cross.activeSelf)
                            {
                                if ((main.selectType == Main.SelectType.Mark_Add)
                                    ? !caseTemp.IsMarked()
                                    : caseTemp.IsMarked())
                                {
                                    caseTemp.animator.SetBool("selected", true);

                                    caseTemp.animator.Play(main.firstSelected.animator.GetCurrentAnimatorStateInfo(0).shortNameHash, 0,
                                        (main.firstSelected.animator.GetCurrentAnimatorStateInfo(0).normalizedTime + (j * 0.1f * -sign)) % 1);
                                }
                            }
                        }
                    }
                }

            }
        }
        
    }
    

    /// <summary>
    /// Toggles the selected highlight for an item preview; when another tile is given as
    /// `centerTile`, this tile's animation is jumped to that tile's state and phase so the group
    /// pulses together.
    /// </summary>
    public void SetItemSelectionAlert(bool active, TilePicross centerTile = null)
    {
        animator.SetBool("selected", active);

        if (centerTile != this && centerTile != null)
        {
            animator.Play(centerTile.animator.GetCurrentAnimatorStateInfo(0).shortNameHash, 0, centerTile.animator.GetCurrentAnimatorStateInfo(0).normalizedTime);
        }
    }

    /// <summary>
    /// Effect hooks below only fire animator triggers on the overlay animator; this one also plays
    /// a sound.
    /// </summary>
    public void SetCrystalTarget()
    {
        SoundManager.Instance.PlaySound2D("Crystal_Hit");
        targetAnimator.SetTrigger("CrystalTarget");
    }
    
    public void SetSifTarget()
    {
        targetAnimator.SetTrigger("SifTarget");
    }
    
    public void TriggerCrystalYellow()
    {
        targetAnimator.SetTrigger("Crystal_Yellow");
    }

    public void SetFireWandTarget()
    {
        targetAnimator.SetTrigger("FireWandTarget");
    }

    public void SetBloodTarget()
    {
        targetAnimator.SetTrigger("Blood");
    }

    /// <summary>
    /// Starts the row burn and the column burn at the same time from the same cell, so that cell is
    /// burned by both.
    /// </summary>
    public void EraseLineColumn(Vector2Int pos)
    {
        StartCoroutine(EraseLineCoroutine(pos));
        StartCoroutine(EraseColumnCoroutine(pos));
    }

    /// <summary>
    /// Burns the row outward from `pos`. The first pass burns the origin and both neighbours, then
    /// each pass moves one cell further left and right, 0.2 s apart, until both sides have passed
    /// the board edges. For example, width 6 from x = 2 burns {2,3,1}, then {4,0}, then {5}.
    /// </summary>
    IEnumerator EraseLineCoroutine(Vector2Int pos)
    {
        TilePicross baseTile = tableauUi.casesList[pos.y * main.GetDimensions().x + pos.x].GetComponent<TilePicross>();
        TilePicross tileLeft = null;
        TilePicross tileRight = null;
        while (baseTile != null || tileLeft!=null || tileRight!=null)
        {
            if (baseTile != null)
            {
                baseTile.Burn();
                tileLeft = null; 
                tileRight = null;
                if (baseTile.listPos.x > 0)
                {
                    tileLeft = tableauUi.casesList[pos.y * main.GetDimensions().x + pos.x - 1].GetComponent<TilePicross>();
                }
                if (baseTile.listPos.x < main.GetDimensions().x-1)
                {
                    tileRight = tableauUi.casesList[pos.y * main.GetDimensions().x + pos.x + 1].GetComponent<TilePicross>();
                }
                baseTile = null;
            }
            if (tileRight != null)
            {
                tileRight.Burn();
                if (tileRight.listPos.x < main.GetDimensions().x-1)
                {
                    tileRight = tableauUi.casesList[pos.y * main.GetDimensions().x + tileRight.listPos.x + 1].GetComponent<TilePicross>();
                }
                else
                {
                    tileRight = null;
                }
            }
            if (tileLeft != null)
            {
                tileLeft.Burn();
                if (tileLeft.listPos.x > 0)
                {
                    tileLeft = tableauUi.casesList[pos.y * main.GetDimensions().x + tileLeft.listPos.x - 1].GetComponent<TilePicross>();
                }
                else
                {
                    tileLeft = null;
                }
            }
            yield return new WaitForSeconds(0.2f);
        }
    }

    /// <summary>
    /// Plays the burn effect and clears block, cross and mark through their setters, so each clear
    /// is still subject to those setters' checks. The sound is not restarted while it is already
    /// playing, so a wave of burns gives one sound.
    /// </summary>
    public void Burn()
    {
        if(!SoundManager.Instance.IsOneShotSoundPlayingByName("Burn"))
        {
            SoundManager.Instance.PlaySound2D("Burn");
        }
        tileFireAnimator.SetTrigger("Burn");
        SetBlock(false);
        SetCross(false);
        SetMark(false);
    }
    /// <summary>
    /// Same outward spread as the row burn, moving up and down one row per 0.2 s pass.
    /// </summary>
    IEnumerator EraseColumnCoroutine(Vector2Int pos)
    {
        TilePicross baseTile = tableauUi.casesList[pos.y * main.GetDimensions().x + pos.x].GetComponent<TilePicross>();
        TilePicross tileUp = null;
        TilePicross tileDown = null;
        while (baseTile != null || tileUp != null || tileDown != null)
        {
            if (baseTile != null)
            {
                baseTile.Burn();
                tileUp = null;
                tileDown = null;
                if (baseTile.listPos.y > 0)
                {
                    tileUp = tableauUi.casesList[(pos.y - 1) * main.GetDimensions().x + pos.x].GetComponent<TilePicross>();
                }
                if (baseTile.listPos.y < main.GetDimensions().y-1)
                {
                    tileDown = tableauUi.casesList[(pos.y+1) * main.GetDimensions().x + pos.x].GetComponent<TilePicross>();
                }
                baseTile = null;
            }
            if (tileDown != null)
            {
                tileDown.Burn();
                if (tileDown.listPos.y < main.GetDimensions().y - 1)
                {
                    tileDown = tableauUi.casesList[(tileDown.listPos.y + 1) * main.GetDimensions().x + pos.x].GetComponent<TilePicross>();
                }
                else
                {
                    tileDown = null;
                }
            }
            if (tileUp != null)
            {
                tileUp.Burn();
                if (tileUp.listPos.y > 0)
                {
                    tileUp = tableauUi.casesList[(tileUp.listPos.y-1) * main.GetDimensions().x + pos.x].GetComponent<TilePicross>();
                }
                else
                {
                    tileUp = null;
                }
            }
            yield return new WaitForSeconds(0.2f);
        }
    }

    public bool GetIsHovered()
    {
        return isHovered;
    }

    /// <summary>
    /// Requests a block change after `delay`. It is ignored outside the puzzle view, after a
    /// defeated boss, for tutorial-locked cells, when nothing changes, or when adding a block where
    /// the solution is empty.
    /// </summary>
    public void SetBlock(bool active, float delay = 0)
    {
        if(!CanFillInTutorial()) return;
        
        if (sceneTransition.IsTransformRootFocus(sceneTransition.picrossRoot))
        {
            if (!bossDock.IsBossDockActive() || (bossDock.IsBossDockActive() && !bossDock.IsDefeated()))
            {
                if (block.activeSelf != active)
                {
                    if (!active || main.GetSolutionTableau().GetCase(GetListPos().x, GetListPos().y) == active)
                    {
                        StartCoroutine(BlockDelay(active, delay));
                        // The puzzle grid in `main` is updated at once while the visual waits for
                        // the delay, so `IsBlocked` already reports the new value during a
                        // staggered stroke.
                        main.SetCase(listPos.x, listPos.y, active);
                    }
                }
            }
        }

    }

    /// <summary>
    /// After the delay, shows the block, removes any cross and mark, and rechecks this row's and
    /// column's clues. Adding a block also plays a sound, updates artifact counters and stats, hits
    /// an active boss for 1, and collects any gold or hunt state on the cell.
    /// </summary>
    IEnumerator BlockDelay(bool active, float delay)
    {
        yield return new WaitForSeconds(delay);
        block.SetActive(active);
        cross.SetActive(false);
        SetMark(false);
        
        tableauUi.CheckIndicesCorrect(main.GetSolutionTableau(), listPos);
        if (active)
        {
            SoundManager.Instance.PlaySound2D("Block_Add");
            
            main.IncrementFillBlockArtifactCount(1, this);
            main.CrystalSpearCheck(GetListPos());
            
            globalStats.stats.completedBlockCount++;
            globalStats.stats.completedCellCount++;
        
            SteamStatsManager.Instance.AddStat("CELL_COMPLETED", 1, false);

            if (bossDock.IsBossDockActive())
            {
                int damage = 1;
                bossDock.Hit(this, damage);
            }

            if (IsGold())
            {
                CollectGoldTile();
            }
            if (IsHunt())
            {
                CollectHuntTile();
            }
        }
        else
        {
            SoundManager.Instance.PlaySound2D("Block_Remove");
        }
    }

    /// <summary>
    /// Outside the tutorial every cell is allowed. In the tutorial, steps 3 and 7 limit input to
    /// columns 3 and 4, and steps 5 and 8 limit it to rows 4 and 3.
    /// </summary>
    public bool CanFillInTutorial()
    {
        if(main.GetTutorialBool())
        {
            if(tutorialManager.GetTutorialStepIndex() == 3 && listPos.x != 3) return false;
            if(tutorialManager.GetTutorialStepIndex() == 5 && listPos.y != 4) return false;
            if(tutorialManager.GetTutorialStepIndex() == 7 && listPos.x != 4) return false;
            if(tutorialManager.GetTutorialStepIndex() == 8 && listPos.y != 3) return false;
        }
        return true;
    }

    /// <summary>
    /// Requests a cross change after `delay`, with the same checks as `SetBlock` plus a full lock
    /// during the goblin boss. Adding is refused where the solution is filled. Crosses are not
    /// stored in `main`'s grid.
    /// </summary>
    public void SetCross(bool active, float delay=0)
    {
        if(!CanFillInTutorial()) return;

        if (sceneTransition.IsTransformRootFocus(sceneTransition.picrossRoot))
        {
            if (!bossDock.IsBossDockActive() || (bossDock.IsBossDockActive() && bossDock.GetCurrentBossNode() != bossDock.MNSO_Gobelin && !bossDock.IsDefeated()))
            {
                if (cross.activeSelf != active)
                {
                    if (!active || main.GetSolutionTableau().GetCase(GetListPos().x, GetListPos().y) != active)
                    {
                        StartCoroutine(CrossDelay(active, delay));
                    }
                }
            }
        }
    }
    IEnumerator CrossDelay(bool active, float delay)
    {
        yield return new WaitForSeconds(delay);
        // Rechecked after the delay, because a burn or another stroke may already have set this
        // state; this keeps one cell from being counted twice.
        if (IsCrossed()!=active)
        {
            cross.SetActive(active);
            block.SetActive(false);
            SetMark(false);
        
            tableauUi.CheckIndicesCorrect(main.GetSolutionTableau(), listPos);
            if (active)
            {
                SoundManager.Instance.PlaySound2D("Cross_Add");
                
                main.IncrementFillCrossArtifactCount(1, this);
                main.CrystalSpearCheck(GetListPos());

                globalStats.stats.completedCrossCount++;
                globalStats.stats.completedCellCount++;
        
                SteamStatsManager.Instance.AddStat("CELL_COMPLETED", 1, false);
                
                if (IsGold())
                {
                    CollectGoldTile();
                }
                if (IsHunt())
                {
                    CollectHuntTile();
                }
            }
            else
            {
                SoundManager.Instance.PlaySound2D("Cross_Remove");
            }
        }

    }

    /// <summary>
    /// Marks skip the tutorial and boss checks. Adding is allowed only on cells with no cross or
    /// block; removing is always allowed.
    /// </summary>
    public void SetMark(bool active, float delay=0)
    {
        if (sceneTransition.IsTransformRootFocus(sceneTransition.picrossRoot) && IsMarked() != active)
        {
            if(!active || (!IsCrossed() && !IsBlocked()))
            {
                StartCoroutine(MarkDelay(active, delay));
            }
        }
    }

    IEnumerator MarkDelay(bool active, float delay)
    {
        yield return new WaitForSeconds(delay);
        // Checked again after the delay in case a block or cross arrived in the meantime.
        if(!active || (!IsCrossed() && !IsBlocked()))
        {
            mark.SetActive(active);

            if(active)
            {
                SoundManager.Instance.PlaySound2D("Mark_Add");
            }
            else
            {
                SoundManager.Instance.PlaySound2D("Mark_Remove");
            }
        }
    }
    
    /// <summary>
    /// Places the correct answer for this cell, a block if the solution is filled and a cross
    /// otherwise; each setter still applies its own checks.
    /// </summary>
    public void Fill()
    {
        if (sceneTransition.IsTransformRootFocus(sceneTransition.picrossRoot))
        {
            if (!bossDock.IsBossDockActive() || (bossDock.IsBossDockActive() && !bossDock.IsDefeated()))
            {
                if (main.GetSolutionTableau().GetCase(GetListPos().x, GetListPos().y))
                {
                    SetBlock(true);
                }
                else
                {
                    SetCross(true);
                }
            }
        }
    }

    public bool IsCrossed()
    {
        return cross.activeSelf;
    }

    /// <summary>
    /// Reads `main`'s grid, not the block visual, so it turns true as soon as `SetBlock` runs,
    /// before the delayed visual appears.
    /// </summary>
    public bool IsBlocked()
    {
        return main.GetCase(listPos.x,listPos.y);
    }

    public bool IsMarked()
    {
        return mark.activeSelf;
    }

    public bool IsFilled()
    {
        return IsCrossed() || IsBlocked();
    }
    

    /// <summary>
    /// The hunt description takes priority over gold. The tile passes itself as owner, so later
    /// clears only act while the panel still shows this tile.
    /// </summary>
    public void OnPointerEnter(PointerEventData eventData)
    {
        isHovered = true;
        if (IsHunt())
        {
            infoDock.ChangeTexts(gameObject, ID_HuntTile_Name.GetLocalizedString(),
                ID_HuntTile_Description.GetLocalizedString(), "", "", default(Color), default(Color));
        }
        else if(IsGold())
        {
            infoDock.ChangeTexts(gameObject, ID_GoldTile_Name.GetLocalizedString(),
                ID_GoldTile_Description.GetLocalizedString(), "", "", default(Color), default(Color));
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        isHovered = false;
        if (infoDock.GetCurrentShowGameObject() == gameObject)
        {
            infoDock.ChangeTexts(null, "", "", "", "", default(Color), default(Color));
        }
    }
    
    public Vector2Int GetListPos()
    {
        return listPos;
    }
}
