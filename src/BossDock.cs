/*
 * Runs a boss encounter around a sequence of puzzle grids. It picks a boss from a pool, scales its
 * HP by floor, slides this dock in and, after an intro, starts puzzles one after another until the
 * stored HP reaches zero. Damage comes in through Hit for single tiles and PicrossEnd for a
 * finished grid, and both go through AddHP. The tweens started by AddHP drive SetHP_UI, which
 * calls BossDefeat once the stored HP is zero. Each boss node turns on its own rule, mostly
 * through self-restarting coroutines that stop when the boss changes, the dock goes inactive or
 * the game ends. ChooseNewBossNode must run before StartBossDock, because the name text and the HP
 * scaling both read bossNode.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;
using UnityEngine.Localization;
using System.Collections;
using PrimeTween;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class BossDock : MonoBehaviour
{
    [SerializeField]
    int baseMaxHP = 100;

    [SerializeField]
    float moveShakeForce = 1f;

    [SerializeField]
    Sprite[] lifeBackgroundSprites = new Sprite[0];

    /// <summary>
    /// Tiles that have already dealt damage in the current grid, so a tile cannot hit twice;
    /// StartPicross clears it for each new grid.
    /// </summary>
    List<TilePicross> hitTiles = new List<TilePicross>();

    MapNodeSO bossNode;

    /// <summary>
    /// Bosses not yet beaten this run; BossDefeat moves the beaten boss into defeatedBossNodes,
    /// which ChooseNewBossNode only draws from once this list is empty.
    /// </summary>
    List<MapNodeSO> leftBossNodes = new List<MapNodeSO>();
    List<MapNodeSO> defeatedBossNodes = new List<MapNodeSO>();

    [SerializeField]
    MapNodeSO debugOverrideBossNode;

    [SerializeField]
    TextMeshProUGUI bossNameText;
    /// <summary>
    /// Mask Y range: x is the position at 0 HP and y the position at full HP, interpolated linearly
    /// in SetHP_UI.
    /// </summary>
    [SerializeField]
    Vector2 clampMaskPosY;
    /// <summary>
    /// x is the current HP and y the maximum; x is always clamped to 0..y by AddHP.
    /// </summary>
    Vector2Int bossHP;
    [SerializeField]
    Vector2 outInPosX;
    [SerializeField]
    RectTransform HP_Blood_Mask;
    [SerializeField]
    GainLoseArrow gainLoseArrow;
    [SerializeField]
    Transform bossDetailsRoot;
    [SerializeField]
    Image backgroundImage;
    [SerializeField]
    TextMeshProUGUI hpText;
    [SerializeField]
    LocalizedString ID_HP;
    [SerializeField]
    Color baseTextColor;
    [SerializeField]
    Color damageColor;
    [SerializeField]
    Transform bloodHighlight;
    [SerializeField]
    TextMeshProUGUI detailsBossDescription;
    [SerializeField]
    LocalizedString specialRuleID;
    [SerializeField]
    PuzzleControlsHelp puzzleControlsHelp;
    [SerializeField]
    GlobalStatsSO globalStats;
    [SerializeField]
    LocalizedString ID_DefeatFirstTime;

    bool bossDockActive;
    bool defeatedBool;
    float startTime;

    [Header("Boss Nodes")]
    public MapNodeSO MNSO_Dragon;
    public MapNodeSO MNSO_Gobelin;
    public MapNodeSO MNSO_Balance;
    public MapNodeSO MNSO_Torch;
    public MapNodeSO MNSO_Crow;
    public MapNodeSO MNSO_Dummy;
    public MapNodeSO MNSO_Ash;
    public MapNodeSO MNSO_Jester;
    public MapNodeSO MNSO_Shadow;
    public MapNodeSO MNSO_Harpy;
    public MapNodeSO MNSO_Sun;
    public MapNodeSO MNSO_Bastion;
    public MapNodeSO MNSO_Rempart;
    public MapNodeSO MNSO_Leech;
    public MapNodeSO MNSO_BlackCat;
    public MapNodeSO MNSO_Golem;
    public MapNodeSO MNSO_Blaze;
    public MapNodeSO MNSO_Trapper;
    public MapNodeSO MNSO_Sandglass;
    public MapNodeSO MNSO_Butterfly;

    [Header("Sun")]
    [SerializeField]
    Material M_BlendFullscreen;
    Coroutine sunCoroutine;
    [SerializeField]
    Color[] sunColors = new Color[3];

    [SerializeField]
    Image sunIcon;

    [Header("Shield")]
    [SerializeField]
    Material M_Shield;

    int puzzleDefeatedCount;

    Coroutine rempartCoroutine;

    [Header("Invert Screen")]
    [SerializeField]
    InvertScreen invertScreen;
    Coroutine blackCatCoroutine;

    [Header("Butterfly")]
    float timeMultiplicatorAddedSinceStart = 0f;

    RectTransform rectTransform;
    Main main;
    SceneTransition sceneTransition;
    NodeMap nodeMap;
    RewardsManager rewardsManager;
    TimeDock timeDock;
    TableauUIManager tableauUI;
    ExtraDock extraDock;
    FloorDock floorDock;
    TutorialManager tutorialManager;
    UnlockPopupManager unlockPopupManager;
    DamageTextManager damageTextManager;
    DefeatStats defeatStats;
    HPDock hpDock;

    void Start()
    {
        damageTextManager = FindFirstObjectByType<DamageTextManager>();
        main = FindFirstObjectByType<Main>();
        rectTransform = GetComponent<RectTransform>();
        sceneTransition = FindFirstObjectByType<SceneTransition>();
        rewardsManager = FindFirstObjectByType<RewardsManager>();
        nodeMap = FindFirstObjectByType<NodeMap>();
        timeDock = FindFirstObjectByType<TimeDock>();
        tableauUI = FindFirstObjectByType<TableauUIManager>();
        extraDock = FindFirstObjectByType<ExtraDock>();
        floorDock = FindFirstObjectByType<FloorDock>();
        tutorialManager = FindFirstObjectByType<TutorialManager>();
        unlockPopupManager = FindFirstObjectByType<UnlockPopupManager>();
        defeatStats = FindFirstObjectByType<DefeatStats>();
        hpDock = FindFirstObjectByType<HPDock>();
        invertScreen = FindFirstObjectByType<InvertScreen>();
        AddAllBossNodesInLeftNodes();
        rectTransform.anchoredPosition = new Vector2(outInPosX.y, rectTransform.anchoredPosition.y);
        bossHP = new Vector2Int(GetNewBossMaxHP(), GetNewBossMaxHP());
        SetHP_UI(0);

        // Clears any leftover sun overlay and shield material state without playing a sound,
        // before any boss is active.
        DefeatSun();
        SetShield(false, false);
    }

    int GetNewBossMaxHP()
    {
        // Tutorial floor 0 bypasses all scaling and uses the tutorial's fixed HP.
        if (main.GetTutorialBool() && floorDock.GetFloor() == 0)
        {
            return tutorialManager.GetTutorialBossHP();
        }

        int result = baseMaxHP;

        // Each floor past the first multiplies by 1.65 and floors the result. With base 100 on
        // floor 3, the loop runs twice: 100 becomes 165, then 272. Floors 0 and 1 keep 100.
        for (int i = 0; i < floorDock.GetFloor() - 1; i++)
        {
            result = Mathf.FloorToInt(result * 1.65f);
        }

        // Golem then gets 1.5 times that, rounded, for example 272 becomes 408. This relies on
        // bossNode already being chosen.
        if (GetCurrentBossNode() == MNSO_Golem)
        {
            result = Mathf.RoundToInt(result * 1.5f);
        }

        return result;
    }

    void AddAllBossNodesInLeftNodes()
    {
        // Restores the full pool of 19 bosses. Dummy is left out because it is only assigned
        // directly for the tutorial.
        leftBossNodes.Clear();
        defeatedBossNodes.Clear();

        leftBossNodes.Add(MNSO_Dragon);
        leftBossNodes.Add(MNSO_Balance);
        leftBossNodes.Add(MNSO_Gobelin);
        leftBossNodes.Add(MNSO_Torch);
        leftBossNodes.Add(MNSO_Crow);
        leftBossNodes.Add(MNSO_Ash);
        leftBossNodes.Add(MNSO_Jester);
        leftBossNodes.Add(MNSO_Shadow);
        leftBossNodes.Add(MNSO_Harpy);
        leftBossNodes.Add(MNSO_Sun);
        leftBossNodes.Add(MNSO_Bastion);
        leftBossNodes.Add(MNSO_Rempart);
        leftBossNodes.Add(MNSO_Leech);
        leftBossNodes.Add(MNSO_BlackCat);
        leftBossNodes.Add(MNSO_Golem);
        leftBossNodes.Add(MNSO_Blaze);
        leftBossNodes.Add(MNSO_Trapper);
        leftBossNodes.Add(MNSO_Sandglass);
        leftBossNodes.Add(MNSO_Butterfly);
    }

    public MapNodeSO ChooseNewBossNode()
    {
        // The inspector override wins over every other rule, including the tutorial, and never
        // touches the left or defeated lists.
        if (debugOverrideBossNode != null)
        {
            Debug.LogError("ATTENTION : Debug Boss Override Active");
            bossNode = debugOverrideBossNode;
            return debugOverrideBossNode;
        }

        if (main.GetTutorialBool() && floorDock.GetFloor() == 0)
        {
            bossNode = MNSO_Dummy;
        }
        else if (leftBossNodes.Count > 0)
        {
            // Random.Range with ints excludes the max, so any index from 0 to Count-1 can be
            // picked. The pick stays in the list until BossDefeat removes it, so a boss can repeat
            // if it is not beaten.
            bossNode = leftBossNodes[Random.Range(0, leftBossNodes.Count)];
        }
        else
        {
            // Once every boss has been beaten, repeats are drawn from those already defeated.
            bossNode = defeatedBossNodes[Random.Range(0, defeatedBossNodes.Count)];
        }

        return bossNode;
    }

    public MapNodeSO GetCurrentBossNode()
    {
        return bossNode;
    }

    public void StartBossDock()
    {
        timeMultiplicatorAddedSinceStart = 0f;
        defeatedBool = false;
        bossDockActive = true;
        bossNameText.text = bossNode.nodeName.GetLocalizedString();
        // HP is recomputed here, after bossNode is set, so the Golem multiplier and the current
        // floor apply. SetHP_UI(0) shows an empty bar that MoveOutEndCoroutine later fills.
        bossHP = new Vector2Int(GetNewBossMaxHP(), GetNewBossMaxHP());
        puzzleDefeatedCount = 0;
        SetHP_UI(0);
        MoveDock(true, 2);
        // The 2.5 s delay lets the 2 s slide-in tween finish before the intro sequence starts.
        StartCoroutine(MoveOutEndCoroutine(2.5f));

        if (GetCurrentBossNode() == MNSO_Sandglass)
        {
            // Sandglass adds a one-time +1 multiplier for the whole fight and records it so that
            // DefeatSandglass can undo it.
            timeDock.AddTimeMultiplicator(1);
            timeMultiplicatorAddedSinceStart += 1;
        }
    }

    void MoveDock(bool goOut, float length)
    {
        float beginning = goOut ? outInPosX.y : outInPosX.x;
        float end = goOut ? outInPosX.x : outInPosX.y;

        // Both the position tween and the camera shake use the same length, so the shake stops
        // when the slide ends.
        Tween.Custom(beginning, end, length, newVal =>
        {
            rectTransform.anchoredPosition = new Vector2(newVal, rectTransform.anchoredPosition.y);
        });

        Tween.ShakeCamera(Camera.main, moveShakeForce, length);
    }

    public bool IsBossDockActive()
    {
        return bossDockActive;
    }

    public void AddHPWithPorcent(int porcent)
    {
        // Takes a percentage of the max HP, not of the current HP. For example, -20 with max 272
        // gives -54.4, which rounds to -54.
        int value = Mathf.RoundToInt((porcent * bossHP.y) / 100f);
        AddHP(value);
    }
    public void AddHP(int amount, bool instant = false)
    {
        float duration = instant ? 0 : 1;

        // The gain arrow is skipped when already at full HP. A loss always shows the arrow, even
        // when the shield then cancels the damage.
        if (amount > 0 && bossHP.x != bossHP.y)
        {
            gainLoseArrow.GainArrow();
        }
        else if (amount < 0)
        {
            gainLoseArrow.LoseArrow();

            if (IsShield()) amount = 0;
        }

        if (!instant)
        {
            // Damage colour is lerped toward white by amount/-100, so -50 lands halfway and -100
            // or more is pure white. Any heal is green.
            Color textColor = amount < 0 ? Color.Lerp(damageColor, Color.white, amount / -100f) : Color.green;
            string damageSound = amount < 0 ? "Boss_Damage" : "Boss_Heal";

            // Any zero amount, whether blocked by the shield or passed in as 0, is shown grey with
            // the shield sound.
            if (amount == 0)
            {
                damageSound = "BossShield_Damage";
                textColor = Color.grey;
            }

            SoundManager.Instance.PlaySound2D(damageSound);

            // Font size grows with the magnitude, and Lerp clamps at 100. For example, -50 gives
            // size 13 and -100 or more gives 17.
            float fontSize = Mathf.Lerp(9, 17, Mathf.Abs(amount) / 100f);
            Vector2 textPosition = (Vector2)bloodHighlight.position + new Vector2
            (
                Random.Range(-0.15f, 0.15f),
                Random.Range(-0.15f, 0.15f)
            );
            damageTextManager.CreateDamageText(textPosition, $"{amount} {ID_HP.GetLocalizedString()}", textColor, fontSize);
        }

        // The result is clamped, so overkill damage stops at 0 and heals stop at max.
        int newHP = Mathf.Clamp(bossHP.x + amount, 0, bossHP.y);

        // Only the display is animated. bossHP.x is written immediately below, so every later
        // check sees the new value, and the first tween callback that runs SetHP_UI with x at 0
        // triggers defeat.
        Tween.Custom(bossHP.x, newHP, duration, newVal =>
        {
            SetHP_UI(Mathf.FloorToInt(newVal));
        });

        bossHP.x = newHP;
    }

    IEnumerator MoveOutEndCoroutine(float delay)
    {
        yield return new WaitForSeconds(delay);

        // Fills the bar from 0 to the real HP, because StartBossDock left it displayed at 0.
        Tween.Custom(0, bossHP.x, 1.5f, newVal =>
        {
            SetHP_UI(Mathf.FloorToInt(newVal));
        });

        detailsBossDescription.text = bossNode.description.GetLocalizedString();
        sceneTransition.MoveIn(bossDetailsRoot);
        // The boss description stays on screen for 5 s before the fight actually starts and the
        // timer runs.
        yield return new WaitForSeconds(5);

        extraDock.ChangeTexts(specialRuleID.GetLocalizedString(), bossNode.description.GetLocalizedString());

        sceneTransition.MoveOut(bossDetailsRoot);
        timeDock.StartTimeDock();
        // startTime marks the start of the fight. MoveInEnd uses it to report the elapsed seconds
        // to rewards.
        startTime = Time.time;
        puzzleControlsHelp.ExitDock(true);

        if (GetCurrentBossNode() == MNSO_Torch)
        {
            StartCoroutine(TorchCoroutine());
        }
        else if (GetCurrentBossNode() == MNSO_Dummy)
        {
            StartCoroutine(DummyCoroutine());
        }
        else if (GetCurrentBossNode() == MNSO_Harpy)
        {
            StartCoroutine(HarpyCoroutine());
        }
        else if (GetCurrentBossNode() == MNSO_Sun)
        {
            // The handle is kept so that DefeatSun can stop the cycle.
            sunCoroutine = StartCoroutine(SunCoroutine());
        }      
        else if (GetCurrentBossNode() == MNSO_Bastion)
        {
            // Bastion starts shielded. PicrossEnd drops the shield after the second completed
            // grid.
            SetShield(true);
        }
        else if (GetCurrentBossNode() == MNSO_Rempart)
        {
            rempartCoroutine = StartCoroutine(RempartCoroutine());
        }
        else if (GetCurrentBossNode() == MNSO_BlackCat)
        {
            blackCatCoroutine = StartCoroutine(BlackCatCoroutine());
        }
        else if (GetCurrentBossNode() == MNSO_Trapper)
        {
            StartCoroutine(TrapperCoroutine());
        }

        if (main.GetTutorialBool() && floorDock.GetFloor() == 0)
        {
            tutorialManager.LoadTutorialStep();
        }

        unlockPopupManager.SetCanShow(false);
        // StartPicross must run before TrapperAction, so the first grid exists when cells are
        // hunted. TrapperCoroutine then repeats the action every 10 s.
        StartPicross();

        if (GetCurrentBossNode() == MNSO_Trapper)
        {
            TrapperAction();
        }

        SoundManager.Instance.PlayMusic2D("Boss", true);
    }

    /// <summary>
    /// Called by name through Invoke two seconds after BossDefeat, matching the slide-back tween.
    /// The elapsed time is floored to whole seconds.
    /// </summary>
    void MoveInEnd()
    {
        bossDockActive = false;
        rewardsManager.SetRewards(null, null, true, Mathf.FloorToInt(Time.time - startTime), main.GetMistakeCount());
        sceneTransition.MoveIn(sceneTransition.rewardsRoot);
    }

    public void Hit(TilePicross tilePicross, int damage)
    {
        // Each tile deals damage at most once per puzzle. The list is cleared in StartPicross.
        if (!hitTiles.Contains(tilePicross))
        {
            AddHP(-damage);
            hitTiles.Add(tilePicross);
        }
    }

    public void PicrossEnd()
    {
        if (main.IsGameEnd())
        {
            return;
        }

        // A finished grid deals damage equal to main.TotalCasesNumber(), which passes through
        // AddHP, so the shield also blocks it.
        AddHP(-main.TotalCasesNumber());
        timeDock.StopTimeDock();
        puzzleDefeatedCount++;

        // The check is == 2, so the Bastion shield is removed exactly once, on the second
        // completed grid.
        if (puzzleDefeatedCount == 2 && GetCurrentBossNode() == MNSO_Bastion)
        {
            SetShield(false);
        }

        // The next grid is queued only while the boss is alive. At 0 HP the defeat flow from
        // SetHP_UI takes over.
        if (bossHP.x > 0)
        {
            StartCoroutine(PicrossEndCoroutine());
        }
    }

    void StartPicross()
    {
        if (main.IsGameEnd())
        {
            return;
        }

        // Resets per-tile damage tracking so tiles of the new grid can hit again.
        hitTiles.Clear();
        sceneTransition.MoveIn(sceneTransition.picrossRoot);
        main.SelectPicrossPNG(nodeMap.GetMNSOIndexPicrossDifficulty());
        main.StartPuzzle();
        timeDock.StartTimeDock();

        if (GetCurrentBossNode() == MNSO_Blaze)
        {
            // Blaze hunts 10 percent of the grid cells, rounded. A 10x10 grid gives 10 and a 12x12
            // grid gives 14.4, which rounds to 14.
            int cellsToHunt = Mathf.RoundToInt(main.GetDimensions().x * main.GetDimensions().y * 0.10f);
            main.HuntXRandomCell(cellsToHunt);
        }
        else if (GetCurrentBossNode() == MNSO_Butterfly)
        {
            // Butterfly adds 0.25 per grid and the additions stack: after three grids the total is
            // +0.75, and all of it is removed on defeat.
            float value = 0.25f;
            timeDock.AddTimeMultiplicator(value);
            timeMultiplicatorAddedSinceStart += value;
        }
    }

    IEnumerator PicrossEndCoroutine()
    {
        yield return new WaitForSeconds(sceneTransition.GetMoveDuration());

        // Rechecked after the transition wait, because damage or defeat can happen while waiting.
        if (bossHP.x > 0 && !defeatedBool)
        {
            StartPicross();
        }
    }

    public bool IsDefeated()
    {
        return defeatedBool;
    }

    void SetHP_UI(int current)
    {
        int max = bossHP.y;
        // p is the displayed HP as a percentage of max, taken from the animated value rather than
        // bossHP.x.
        float p = (float)current / bossHP.y * 100f;

        // Defeat reads the stored HP, not the displayed value, so it fires on the first UI update
        // after HP reaches 0. defeatedBool keeps it from firing again on later tween frames.
        if (bossHP.x <= 0 && !main.IsGameEnd() && !defeatedBool)
        {
            BossDefeat();
        }

        // Picks a sprite by missing HP. With 4 sprites and 30 of 100 displayed, (100-30)*0.04 =
        // 2.8 floors to index 2. Full HP gives 0, and empty HP gives 4, which is clamped to 3.
        Sprite sprite = lifeBackgroundSprites[Mathf.Clamp(Mathf.FloorToInt((100 -p) * (lifeBackgroundSprites.Length / 100f)), 0, lifeBackgroundSprites.Length - 1)];
        backgroundImage.sprite = sprite;
        hpText.text = $"{current}/{max} {ID_HP.GetLocalizedString()}";

        // Integer division: with max 272 the text turns red at 68 stored HP or below, whatever
        // value is currently displayed.
        if (bossHP.x <= max / 4)
        {
            hpText.color = Color.red;
        }
        else
        {
            hpText.color = baseTextColor;
        }

        // Linear map of the displayed HP, clamped to 0..max, onto the mask range. Half HP sits
        // midway between clampMaskPosY.x and .y.
        float posY = (clampMaskPosY.y - clampMaskPosY.x) * Mathf.Max(Mathf.Min(current, max), 0) / max + clampMaskPosY.x;
        HP_Blood_Mask.anchoredPosition = new Vector2(HP_Blood_Mask.anchoredPosition.x, posY);
    }

    void BossDefeat()
    {
        unlockPopupManager.SetCanShow(true);
        IncrementBossCE(bossNode);

        puzzleControlsHelp.ExitDock(false);
        defeatedBool = true;
        main.SetIsInPuzzle(false);
        main.ResetSelection();

        SoundManager.Instance.PlaySound2D("Boss_Death");

        // The tutorial floor-0 dummy fight does not move bosses between the pools and is not
        // recorded in defeat stats.
        if (!main.GetTutorialBool() || floorDock.GetFloor() != 0)
        {
            defeatedBossNodes.Add(bossNode);
            leftBossNodes.Remove(bossNode);
            defeatStats.AddDefeatBossWithTime(bossNode);
        }

        extraDock.ChangeTexts("", "");
        timeDock.StopTimeDock();

        // XP grows with the square root of the floor. Floor 4 gives 50+2*40 = 130, and floor 2
        // gives 50+56.57, which rounds to 107.
        int xp = Mathf.RoundToInt(50f + Mathf.Sqrt(floorDock.GetFloor()) * 40f);
        main.AddXPToGive(xp);

        // The grid is moved out only if cells remain unfilled. Index cleanup is delayed by name
        // until that move has finished.
        if (main.CasesToFillNumber() > 0)
        {
            sceneTransition.MoveOut(sceneTransition.picrossRoot);
            tableauUI.Invoke("DeleteAllIndices", sceneTransition.GetMoveDuration());
        }

        // Undoes the lasting effect of the bosses that leave one behind: overlays, shield,
        // inversion or time multipliers.
        if (bossNode == MNSO_Sun)
        {
            DefeatSun();
        }
        else if (bossNode == MNSO_Rempart)
        {
            DefeatRempart();
        }
        else if (bossNode == MNSO_BlackCat)
        {
            DefeatBlackCat();
        }else if (bossNode == MNSO_Sandglass)
        {
            DefeatSandglass();
        }else if (bossNode == MNSO_Butterfly)
        {
            DefeatButterfly();
        }

        globalStats.stats.defeatedBossCount++;
        globalStats.CheckAllUnlockConditions(true);

        MoveDock(false, 2);
        // The 2 s delay matches the slide-back tween length passed just above.
        Invoke("MoveInEnd", 2);
    }

    void IncrementBossCE(MapNodeSO mapNodeSO)
    {
        // A popup appears only when the stats call returns true, using the ID_DefeatFirstTime text
        // with the boss icon and name.
        if (globalStats.IncrementBossCE(mapNodeSO, 1))
        {
            unlockPopupManager.CreatePopup(mapNodeSO.icon, ID_DefeatFirstTime.GetLocalizedString(), mapNodeSO.nodeName.GetLocalizedString(), ArtifactRarity.Common);
        }
    }

    IEnumerator TorchCoroutine()
    {
        yield return new WaitForSeconds(5);

        // Each cycle checks again that this boss is still active, and stops instead of restarting
        // when it is not.
        if (GetCurrentBossNode() == MNSO_Torch && IsBossDockActive() && !main.IsGameEnd())
        {
            if (main.CasesToFillNumber() > 0)
            {
                // A coin flip picks a block or a cross to remove. If none of the chosen kind is
                // placed, the other kind is removed instead.
                if (Random.Range(0,2) == 0)
                {
                    if (tableauUI.IsThereBlockPlaced())
                    {
                        main.RemoveXRandomBlock(1);
                    }
                    else
                    {
                        main.RemoveXRandomCross(1);
                    }
                }
                else
                {
                    if (tableauUI.IsThereCrossPlaced())
                    {
                        main.RemoveXRandomCross(1);
                    }
                    else
                    {
                        main.RemoveXRandomBlock(1);
                    }
                }
            }

            // The loop restarts even when no cells were left to fill, so the 5 s rhythm continues.
            StartCoroutine(TorchCoroutine());
        }
    }

    IEnumerator DummyCoroutine()
    {
        yield return new WaitForSeconds(10);

        if (GetCurrentBossNode() == MNSO_Dummy && IsBossDockActive() && !main.IsGameEnd())
        {
            // The dummy heals 1 HP every 10 s while active.
            AddHP(1);
            StartCoroutine(DummyCoroutine());
        }
    }

    IEnumerator HarpyCoroutine(bool row = true)
    {
        // The first swap happens immediately with row true. After that the flag flips every 5 s,
        // so the two index groups alternate.
        if (GetCurrentBossNode() == MNSO_Harpy && IsBossDockActive() && !main.IsGameEnd())
        {
            HarpySwap(row);

            yield return new WaitForSeconds(5);

            StartCoroutine(HarpyCoroutine(!row));
        }
    }

    void HarpySwap(bool row)
    {
        // The hide and unhide calls get opposite flag pairs, so whatever one call hides, the call
        // with the flipped flag shows again.
        tableauUI.HideAllIndices(row, !row);
        tableauUI.UnhideAllIndices(!row, row);
    }

    IEnumerator SunCoroutine()
    {
        // One 10 s cycle: 5 s clear, 1 s in the first colour, 1 s in the second, then 3 s in the
        // third with the icon shown. The condition is checked only at the start of each cycle.
        if (GetCurrentBossNode() == MNSO_Sun && IsBossDockActive() && !main.IsGameEnd())
        {
            yield return new WaitForSeconds(5);
            M_BlendFullscreen.SetInt("_IsActive", 1);
            M_BlendFullscreen.SetColor("_BlendColor", sunColors[0]);
            SoundManager.Instance.PlaySound2D("Sun_Green");
            yield return new WaitForSeconds(1);
            M_BlendFullscreen.SetColor("_BlendColor", sunColors[1]);
            SoundManager.Instance.PlaySound2D("Sun_Yellow");
            yield return new WaitForSeconds(1);
            M_BlendFullscreen.SetColor("_BlendColor", sunColors[2]);
            SoundManager.Instance.PlaySound2D("Sun_Red");
            sunIcon.gameObject.SetActive(true);
            sunIcon.material.SetFloat("_Opacity", 0.02f);
            yield return new WaitForSeconds(3);
            M_BlendFullscreen.SetInt("_IsActive", 0);
            sunIcon.gameObject.SetActive(false);
            SoundManager.Instance.PlaySound2D("Sun_Reset");
            // Stores the new handle. The new coroutine runs to its first yield before this one
            // returns, so sunCoroutine always points at the live cycle for DefeatSun to stop.
            sunCoroutine = StartCoroutine(SunCoroutine());
        }
    }

    IEnumerator RempartCoroutine()
    {
        if (GetCurrentBossNode() == MNSO_Rempart && IsBossDockActive() && !main.IsGameEnd())
        {
            // Unshielded for 5 s, then shielded for 3 s, repeating in 8 s cycles. DefeatRempart
            // stops the loop and forces the shield off.
            yield return new WaitForSeconds(5);
            SetShield(true);
            yield return new WaitForSeconds(3);
            SetShield(false);
            rempartCoroutine = StartCoroutine(RempartCoroutine());
        }
    }

    IEnumerator BlackCatCoroutine()
    {
        if (GetCurrentBossNode() == MNSO_BlackCat && IsBossDockActive() && !main.IsGameEnd())
        {
            // The screen inversion toggles every 15 s, so it can end on either state.
            // DefeatBlackCat forces it off.
            yield return new WaitForSeconds(15);
            invertScreen.SwapInvertScreen();
            blackCatCoroutine = StartCoroutine(BlackCatCoroutine());
        }
    }

    IEnumerator TrapperCoroutine()
    {
        if (GetCurrentBossNode() == MNSO_Trapper && IsBossDockActive() && !main.IsGameEnd())
        {
            yield return new WaitForSeconds(10);
            TrapperAction();
            StartCoroutine(TrapperCoroutine());
        }
    }

    void TrapperAction()
    {
        if (GetCurrentBossNode() == MNSO_Trapper && IsBossDockActive() && !main.IsGameEnd())
        {
            // The int version of Range excludes the max, so this hunts 1 to 5 cells.
            int cellsToHunt = UnityEngine.Random.Range(1,6);
            main.HuntXRandomCell(cellsToHunt);
        }
    }

    void DefeatSun()
    {
        if (sunCoroutine != null)
        {
            StopCoroutine(sunCoroutine);
        }
        sunIcon.gameObject.SetActive(false);
        M_BlendFullscreen.SetInt("_IsActive", 0);
    }

    void DefeatRempart()
    {
        if (rempartCoroutine != null)
        {
            StopCoroutine(rempartCoroutine);
        }
        SetShield(false);
    }

    void DefeatBlackCat()
    {
        if (blackCatCoroutine != null)
        {
            StopCoroutine(blackCatCoroutine);
        }
        invertScreen.SetInvertScreen(false);
    }    
    
    void DefeatButterfly()
    {
        RemoveAddTimeMultiplicatorSinceStart();
    }    
    
    void DefeatSandglass()
    {
        RemoveAddTimeMultiplicatorSinceStart();
        
    }

    void RemoveAddTimeMultiplicatorSinceStart()
    {
        // Subtracts exactly what this boss added and then zeroes the record, so a second call adds
        // nothing.
        timeDock.AddTimeMultiplicator(-timeMultiplicatorAddedSinceStart);
        timeMultiplicatorAddedSinceStart = 0;
    }

    public void SunRedLightDamage()
    {
        Material sunMaterial = sunIcon.material;

        // Flashes the icon: opacity rises to 1 over 0.25 s, and the second tween starts after a
        // 0.25 s delay to fade it back. The 10 damage goes to the HPDock, not to the boss.
        Tween.Custom(0.02f, 1, 0.25f, newVal =>
        {
            sunMaterial.SetFloat("_Opacity", newVal);
        }, Ease.InOutQuad);

        Tween.Custom(1, 0.02f, 0.25f, newVal =>
        {
            sunMaterial.SetFloat("_Opacity", newVal);
        }, Ease.InOutQuad, 1, CycleMode.Restart, 0.25f);

        hpDock.AddHP(-10);
    }

    public bool IsSunRedLight()
    {
        // The red phase is detected from the material itself: the overlay must be active and its
        // colour must equal the third sun colour set by SunCoroutine.
        return GetCurrentBossNode() == MNSO_Sun && IsBossDockActive() && !main.IsGameEnd() && !IsDefeated() && M_BlendFullscreen.GetInt("_IsActive") == 1 && M_BlendFullscreen.GetColor("_BlendColor") == sunColors[2];
    }

    public void SetShield(bool active, bool withSound = true)
    {
        // Shield state lives only in the material's _IsActive value, which IsShield reads back, so
        // the material is the single record of whether damage is blocked.
        M_Shield.SetInt("_IsActive", active ? 1 : 0);

        if (withSound)
        {
            string sound = active ? "BossShield_Active" : "BossShield_Active"; //Il n'y a pas de son pour la désactivation du bouclier
            SoundManager.Instance.PlaySound2D(sound);
        }
    }

    public bool IsShield()
    {
        return M_Shield.GetInt("_IsActive") == 1;
    }
}
