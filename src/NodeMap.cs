/*
 * Builds and runs a floor map of clickable places. GenerateNodeMap lays out a grid of rows, carves
 * several random upward walks through it and gives each kept node a MapNodeSO (puzzle, extra
 * place, chamber of time or workshop). It then starts DrawNodeMap, which chains into
 * CreateLineRenderer and CreateBossNode; only CreateBossNode sets isGenerationEnd, and only then
 * does SelectNode accept clicks. SelectNode appends to selectedNodes and opens the matching
 * screen. HighlightNodes and MoveEndEnumerator then read the last selected node to decide which
 * nodes are selectable next and when the boss wakes. The map list, selectedNodes and the explicit
 * controller navigation links are state shared by all these steps.
 */
using PrimeTween;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.SmartFormat.PersistentVariables;
using UnityEngine.UI;

/// <summary>
/// Manager Node map (Game/NodeMap)
/// </summary>
public class NodeMap : MonoBehaviour
{
    /// <summary>
    /// Rows of the grid, indexed by height: map[i] is row i and map[i].row[j] is column j, and each
    /// node's mapPos.y matches its row index. Nodes that are not kept stay in the grid but never
    /// get a physic node.
    /// </summary>
    private List<NodeMapRow> map = new();
    /// <summary>
    /// Nodes picked so far on this floor, in order; the last entry decides which nodes are
    /// selectable next. Cleared on each generation.
    /// </summary>
    private List<MapNode> selectedNodes = new();

    /// <summary>
    /// Chance, compared against Random.Range(0f, 1f), that a kept node outside the first and middle
    /// rows becomes a puzzle.
    /// </summary>
    [SerializeField] private float puzzleProbability = 0.9f;

    /// <summary>
    /// Half the vertical span of the grid: the row spacing is mapRadius * 2 divided by the row
    /// count.
    /// </summary>
    [SerializeField] private float mapRadius = 200f;
    [SerializeField] private Vector2 mapOffset = new Vector2(0, -30);
    /// <summary>
    /// Anchored position where the boss node first appears, before MoveEndEnumerator slides it to
    /// zero.
    /// </summary>
    [SerializeField] private Vector2 bossPos = new Vector2(0, 180);

    /// <summary>
    /// x is the column count and y the row count, used when GenerateNodeMap gets no specific size.
    /// </summary>
    [SerializeField] Vector2Int mapSize = new Vector2Int(5, 8);
    /// <summary>
    /// Number of random walks carved from the first row to the last. Each walk keeps one node per
    /// row and walks can merge, so a row holds at most this many kept nodes.
    /// </summary>
    [SerializeField] int mapPathCount = 3;
    /// <summary>
    /// Maximum random offset, in anchored units, added to each node's x and y when it is placed.
    /// </summary>
    [SerializeField] private float nodeOffsetNoiseMax = 0.2f;

    /// <summary>
    /// Lowest floor from which SetChamberOfTime replaces one extra place with the chamber of time.
    /// </summary>
    [SerializeField] int chamberOfTimeMinFloor = 2;

    /// <summary>
    /// Added to the target puzzle difficulty for each floor after the first. loseExponDifficulty
    /// sets how fast the weight of the other difficulties falls off with their distance from that
    /// target.
    /// </summary>
    [SerializeField] private float difficultyPerFloor = 0.2f;
    [SerializeField] private float loseExponDifficulty = 1.2f;

    /// <summary>
    /// Puzzle node types ordered by difficulty: a type's index in this list is the difficulty
    /// passed to Main, PuzzleFileManager and RewardsManager.
    /// </summary>
    [SerializeField] private List<MapNodeSO> MNSO_Picross_List = new();

    /// <summary>
    /// Every path line drawn on this floor; PathRendererExists reads it so the same link is not
    /// drawn twice.
    /// </summary>
    private List<LineRenderer> pathRendererList = new();
    /// <summary>
    /// Created by CreateBossNode one row above the top row; null until the first map has finished
    /// drawing.
    /// </summary>
    private MapNode bossNode;
    [SerializeField] private GameObject nodePrefab;
    [SerializeField] private GameObject pathPrefab;
    /// <summary>
    /// Receives Despawn when a new map is generated and Spawn when the boss wakes in
    /// MoveEndEnumerator.
    /// </summary>
    [SerializeField] private Animator selectableBossAnimator;

    [SerializeField] GlobalStatsSO globalStats;
    [SerializeField] LocalizedString ID_FirstDiscovery;

    /// <summary>
    /// False from the start of GenerateNodeMap until CreateBossNode finishes; SelectNode ignores
    /// clicks while it is false.
    /// </summary>
    private bool isGenerationEnd;

    [SerializeField] private InfoDock infoDock;
    /// <summary>
    /// Node whose text the info dock currently shows, so a hover exit from another node does not
    /// clear it.
    /// </summary>
    private MapNode currentDisplayMapNode;

    private SceneTransition sceneTransition;
    private CampfireManager campfireManager;
    private ShopManager shopManager;
    [SerializeField] SpecificItemShop chamberOfTimeManager;
    [SerializeField] WorkshopManager workshopManager;
    private BossDock bossDock;
    private FloorDock floorDock;
    private AutelManager autelManager;
    private TutorialManager tutorialManager;
    private Main main;
    private UnlockPopupManager unlockPopupManager;
    private RewardsManager rewardsManager;
    private PuzzleFileManager puzzleFileManager;
    private InventoryDock inventoryDock;
    /// <summary>
    /// Receives the node that controller navigation should jump to: the first kept node at setup,
    /// then the next node or the boss.
    /// </summary>
    [SerializeField] RedirectNavigation redirectNavigation;
    /// <summary>
    /// Target when moving right from the rightmost kept node of a row, and when moving left from
    /// the awakened boss.
    /// </summary>
    [SerializeField] Selectable inventoryCasesSelectable;

    #region SpecificSO_For_Node

    // Car liste MNSO_Picross_List

    [Header("Difficulty")]
    [SerializeField] private float difficultyFloor0 = 0; // difficulte de la premiere map
    [Header("MNSO")]
    [SerializeField] private List<MapNodeSO> MNSO_ExtraRandomPlacesList; // le random liste des places extra. Random
    /// <summary>
    /// These types are matched by reference in SelectNode to choose which screen opens.
    /// </summary>
    [SerializeField] private MapNodeSO MNSO_Shop;
    [SerializeField] private MapNodeSO MNSO_Campfire;
    [SerializeField] private MapNodeSO MNSO_Altar;
    [SerializeField] private MapNodeSO MNSO_ChamberOfTime;
    [SerializeField] private MapNodeSO MNSO_Workshop;

    #endregion

    /// <summary>
    /// Looks up the scene managers by type; Start depends on main being found here. Managers
    /// assigned in the inspector are not looked up.
    /// </summary>
    private void Awake()
    {
        sceneTransition = FindFirstObjectByType<SceneTransition>();
        campfireManager = FindFirstObjectByType<CampfireManager>();
        shopManager = FindFirstObjectByType<ShopManager>();
        bossDock = FindFirstObjectByType<BossDock>();
        floorDock = FindFirstObjectByType<FloorDock>();
        autelManager = FindFirstObjectByType<AutelManager>();
        tutorialManager = FindFirstObjectByType<TutorialManager>();
        main = FindFirstObjectByType<Main>();
        unlockPopupManager = FindFirstObjectByType<UnlockPopupManager>();
        rewardsManager = FindFirstObjectByType<RewardsManager>();
        puzzleFileManager = FindFirstObjectByType<PuzzleFileManager>();
        inventoryDock = FindFirstObjectByType<InventoryDock>();
    }

    // Start is called before the first frame update
    void Start()
    {
        // In the tutorial the map is 2 columns by 4 rows; otherwise mapSize is used.
        if (main.GetTutorialBool())
        {
            GenerateNodeMap(new Vector2Int(2, 4));
        }
        else
        {
            GenerateNodeMap();
        }

    }

    /// <summary>
    /// difficulty is used directly as an index into MNSO_Picross_List, with no range check.
    /// </summary>
    public MapNodeSO GetPuzzleMNSOWithDifficulty(int difficulty)
    {
        return MNSO_Picross_List[difficulty];
    }

    /// <summary>
    /// Returns (rows, columns), the reverse of mapSize's (columns, rows) order: the default 5x8
    /// mapSize gives (8, 5). An empty map gives zero.
    /// </summary>
    public Vector2Int GetDimensions()
    {
        int rows = map.Count;
        if (rows == 0) return Vector2Int.zero;
        return new Vector2Int(rows, map[0].row.Count);
    }



    #region Coroutines / animations

    /// <summary>
    /// Pulses a node to 1.5 times its scale and back over two seconds. It then restarts itself
    /// while the node is still selectable by the same rule HighlightNodes uses: in the first row
    /// when nothing is selected, otherwise among the last selected node's next nodes. Once the
    /// selection moves on, the loop stops after its current pulse.
    /// </summary>
    private IEnumerator BounceInteractable(MapNode mn)
    {
        Tween.Scale(mn.physicNode.transform, mn.physicNode.transform.localScale * 1.5f, 1f, Ease.InOutCubic);
        yield return new WaitForSeconds(1f);
        Tween.Scale(mn.physicNode.transform, mn.physicNode.transform.localScale / 1.5f, 1f, Ease.InOutCubic);
        yield return new WaitForSeconds(1f);

        if (selectedNodes.Count == 0)
        {
            if (mn.mapPos.y == 0)
                StartCoroutine(BounceInteractable(mn));
        }
        else if (selectedNodes[selectedNodes.Count - 1].nextNodes.Contains(mn))
        {
            StartCoroutine(BounceInteractable(mn));
        }
    }

    /// <summary>
    /// If the last selected node is in the top row, this makes the boss the navigation target and
    /// waits delay plus half a second. It then slides the boss to the centre with a camera shake
    /// and, 2.2 seconds later, spawns it and makes it clickable. Otherwise it points navigation at
    /// the next node and resumes the map music. Either way the visited place is counted through
    /// IncrementPlaceCE, after all the waits.
    /// </summary>
    public IEnumerator MoveEndEnumerator(float delay)
    {
        if (bossNode != null && selectedNodes.Count > 0)
        {
            // si le dernier node est a la hauteur max
            if (selectedNodes[selectedNodes.Count - 1].mapPos.y == map.Count - 1)
            {
                Selectable bossNodeSelectable = bossNode.physicNode.GetComponent<Selectable>();
                redirectNavigation.SetRedirectSelectable(bossNodeSelectable);

                // Navigation is a struct, so it is copied, edited and assigned back. selectOnDown
                // is cleared because SetSelectableLink pointed the boss down at a top-row node,
                // and DestroyAllExceptBoss has scaled those nodes to zero.
                var bossNav = bossNodeSelectable.navigation;
                bossNav.selectOnDown = null;
                bossNav.selectOnLeft = inventoryCasesSelectable;
                bossNodeSelectable.navigation = bossNav;


                SoundManager.Instance.PlayMusic2D("", true);
                yield return new WaitForSeconds(delay);

                yield return new WaitForSeconds(0.5f);

                // set la position a 0
                Tween.Custom(
                    bossNode.physicNode.GetComponent<RectTransform>().anchoredPosition,
                    Vector2.zero, 2f,
                    (newValue) => bossNode.physicNode.GetComponent<RectTransform>().anchoredPosition = newValue,
                    ease: Ease.InOutCubic);

                Tween.ShakeCamera(Camera.main, 0.5f, 2, 10);
                SoundManager.Instance.PlaySound2D("BossNode_Shake");

                yield return new WaitForSeconds(2.2f);
                selectableBossAnimator.SetTrigger("Spawn");
                // CreateBossNode left the boss button non-interactable; it is enabled only here.
                bossNode.physicNode.GetComponent<Button>().interactable = true;
                bossNode.physicNode.GetComponent<Animator>().SetBool("Disabled", false);
            }
            else
            {
                SetAutoRedirect();
                SoundManager.Instance.PlayMusic2D("Map", true);
            }
        }
        else
        {
            SoundManager.Instance.PlayMusic2D("Map", true);
        }

        if (selectedNodes.Count > 0)
        {
            IncrementPlaceCE(selectedNodes[selectedNodes.Count - 1].mapNodeSO);
        }

    }

    #endregion

    /// <summary>
    /// Points the redirect navigation at the first next node of the last selected node. It is
    /// called only for nodes below the top row, and each of those got at least one next node during
    /// generation.
    /// </summary>
    private void SetAutoRedirect()
    {
        if (selectedNodes.Count > 0)
        {
            redirectNavigation.SetRedirectSelectable(selectedNodes[selectedNodes.Count - 1].nextNodes[0].physicNode.GetComponent<Selectable>());
        }
    }

    /// <summary>
    /// Shows the first-discovery popup only when globalStats.IncrementPlaceCE returns true for this
    /// node type.
    /// </summary>
    private void IncrementPlaceCE(MapNodeSO mapNodeSO)
    {
        if (globalStats.IncrementPlaceCE(mapNodeSO, 1))
        {
            // si une nouvelle sont discover
            unlockPopupManager.CreatePopup(mapNodeSO.icon, ID_FirstDiscovery.GetLocalizedString(), mapNodeSO.nodeName.GetLocalizedString(), ArtifactRarity.Common);
        }
    }

    #region infodock

    /// <summary>
    /// Called on hover enter and exit. An exit clears the dock only if it belongs to the node
    /// currently shown, so leaving an old node after entering a new one keeps the new text. Puzzle
    /// nodes get a description filled with size, gold, time, artifact and item values for their
    /// difficulty; other nodes show their plain description.
    /// </summary>
    public void InfoDockHover(GameObject go, MapNode mn, bool activate)
    {
        if (!activate && currentDisplayMapNode == mn)
        {
            infoDock.ChangeTexts(null, "", "", "", "", default, default);

            currentDisplayMapNode = null;
            return;
        }

        if (activate)
        {
            if (MNSO_Picross_List.Contains(mn.mapNodeSO))
            {
                int difficulty = MNSO_Picross_List.IndexOf(mn.mapNodeSO);
                // A new LocalizedString is built from the same table and entry, so the variables
                // added below go on this instance and not on the description held by the
                // MapNodeSO.
                LocalizedString description = new LocalizedString(mn.mapNodeSO.description.TableReference, mn.mapNodeSO.description.TableEntryReference);

                // The array must hold at least one size: the first is read without a check and
                // drives the gold and time values.
                Vector2Int[] puzzleSizes = puzzleFileManager.GetPuzzleDifficultySizeArray(difficulty);

                Vector2Int firstSize = puzzleSizes[0];
                string sizeString = "";

                // Lists at most two sizes and adds "..." when there are more: [5x5, 10x10, 15x15]
                // gives "5x5, 10x10...", while [5x5, 10x10] gives "5x5, 10x10".
                for (int i = 0; i < puzzleSizes.Length; i++)
                {
                    if (i != 0)
                        sizeString += ", ";

                    Vector2Int size = puzzleSizes[i];
                    sizeString += $"{size.x}x{size.y}";

                    if (i == 1 && puzzleSizes.Length > 2)
                    {
                        sizeString += "...";
                        break;
                    }
                }

                description.Add("size", new StringVariable() { Value = sizeString });

                int rewardInt = rewardsManager.MoneyBaseRewardWithSize(firstSize);
                string rewardString = $"{rewardInt}";
                description.Add("gold", new StringVariable() { Value = rewardString });

                int timeInt = rewardsManager.TimeBaseRewardWithSize(difficulty, firstSize);
                // Minutes and seconds with no zero padding: 125 gives 2'5".
                string timeString = $"{timeInt / 60}'{timeInt % 60}\"";
                description.Add("time", new StringVariable() { Value = timeString });

                int artifactsInt = rewardsManager.GetArtifactSelectableCount(difficulty, false);
                // Always shown as a range starting at zero: a count of 3 gives "0-3".
                string artifactsString = $"0-{artifactsInt}";
                description.Add("artifacts", new StringVariable() { Value = artifactsString });

                int itemsInt = rewardsManager.GetItemLuckWithDifficulty(difficulty);
                string itemsString = $"{itemsInt}X";
                description.Add("items", new StringVariable() { Value = itemsString });

                infoDock.ChangeTexts(go, mn.mapNodeSO.nodeName.GetLocalizedString(), description.GetLocalizedString(), "", "", default, default);
            }
            else
            {
                infoDock.ChangeTexts(go, mn.mapNodeSO.nodeName.GetLocalizedString(), mn.mapNodeSO.description.GetLocalizedString(), "", "", default, default);
            }

            currentDisplayMapNode = mn;
        }
    }

    #endregion

    #region SelectNode

    /// <summary>
    /// Rebuilds which nodes can be clicked. The first pass disables every kept node and fades it
    /// out. The second re-enables only the first row when nothing is selected, or only the last
    /// selected node's next nodes. It starts a bounce on each of them and clears the fade on
    /// everything reachable from them, so the remaining route stays visible.
    /// </summary>
    public void HighlightNodes()
    {
        // Met tout les noeuds garder non interactables et les faire disparaitre
        for (int x = 0; x < map.Count; x++)
        {
            // Here x walks rows and y walks columns, the reverse of mapSize's naming.
            for (int y = 0; y < map[0].row.Count; y++)
            {
                if (map[x].row[y].keep)
                {
                    map[x].row[y].physicNode.GetComponent<Button>().interactable = false;
                    Animator animator = map[x].row[y].physicNode.GetComponent<Animator>();
                    animator.SetBool("Disabled", true);
                    animator.SetBool("WayOut", true);
                    animator.SetBool("Selectable", false);
                }
            }
        }
        // Parcour et hightlight le cemin a suivre

        for (int x = 0; x < map.Count; x++)
        {
            for (int y = 0; y < map[0].row.Count; y++)
            {
                if (map[x].row[y].keep)
                {
                    Button physicNodeButton = map[x].row[y].physicNode.GetComponent<Button>();
                    Animator physicNodeAnimator = map[x].row[y].physicNode.GetComponent<Animator>();

                    if (selectedNodes.Count == 0)
                    {
                        if (x == 0)
                        {
                            physicNodeButton.interactable = true;
                            physicNodeAnimator.SetBool("Disabled", false);
                            physicNodeAnimator.SetBool("WayOut", false);
                            physicNodeAnimator.SetBool("Selectable", true);

                            StartCoroutine(BounceInteractable(map[x].row[y]));
                            WayHighlightReset(map[x].row[y]);
                        }
                    }
                    else if (selectedNodes[selectedNodes.Count - 1].nextNodes.Contains(map[x].row[y]))
                    {
                        physicNodeButton.interactable = true;
                        physicNodeAnimator.SetBool("Disabled", false);
                        physicNodeAnimator.SetBool("WayOut", false);
                        physicNodeAnimator.SetBool("Selectable", true);

                        StartCoroutine(BounceInteractable(map[x].row[y]));
                        WayHighlightReset(map[x].row[y]);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Recurses through every node reachable from mn, and stops at nodes with no next nodes. Merged
    /// walks make some nodes reachable by several routes, so a node can be visited more than once.
    /// Once CreateBossNode has linked the boss, the reached nodes include it.
    /// </summary>
    private void WayHighlightReset(MapNode mn)
    {
        foreach (MapNode n in mn.nextNodes)
        {
            n.physicNode.GetComponent<Animator>().SetBool("WayOut", false);
            WayHighlightReset(n);
        }
    }

    /// <summary>
    /// invoked by <see cref="MapNodeButton"/>
    /// </summary>
    /// <param name="mn"></param>
    public void SelectNode(MapNode mn)
    {
        // Clicks are ignored until CreateBossNode has finished drawing the floor.
        if (isGenerationEnd)
        {
            // Added first, so that HighlightNodes and DestroyAllExceptBoss, invoked later, see
            // this node as the last selected.
            selectedNodes.Add(mn);
            sceneTransition.MoveOut(transform.root);

            if (MNSO_Picross_List.Contains(mn.mapNodeSO))
            {
                sceneTransition.MoveIn(sceneTransition.picrossRoot);
                Main main = FindFirstObjectByType<Main>();
                SoundManager.Instance.PlayMusic2D("Puzzle", true);
                // The node's place in MNSO_Picross_List is its difficulty and selects the puzzle
                // image.
                int index = MNSO_Picross_List.IndexOf(mn.mapNodeSO);
                main.SelectPicrossPNG(index);
                main.StartPuzzle();

                // On the tutorial's first floor, picking a node in row 0 or row 1 advances the
                // tutorial.
                if (main.GetTutorialBool() && floorDock.GetFloor() == 0)
                {
                    if (mn.mapPos.y == 0 || mn.mapPos.y == 1)
                    {
                        tutorialManager.LoadTutorialStep();
                    }
                }

            }
            else if (mn.mapNodeSO == MNSO_Campfire)
            {
                sceneTransition.MoveIn(sceneTransition.campfireRoot);
                campfireManager.SetCampfire();
                campfireManager.GiveHP(sceneTransition.GetMoveDuration());
            }
            else if (mn.mapNodeSO == MNSO_Shop)
            {
                sceneTransition.MoveIn(sceneTransition.shopRoot);
                shopManager.StartShop();
            }
            else if (mn.mapNodeSO == bossDock.GetCurrentBossNode())
            {
                // Unlike the other branches, the boss branch calls no MoveIn here.
                bossDock.StartBossDock();
            }
            else if (mn.mapNodeSO == MNSO_Altar)
            {
                sceneTransition.MoveIn(sceneTransition.altarRoot);
                autelManager.SetUpAltar();
            }
            else if (mn.mapNodeSO == MNSO_ChamberOfTime)
            {
                sceneTransition.MoveIn(sceneTransition.chamberOfTimeRoot);
                chamberOfTimeManager.StartShop();
            }
            else if (mn.mapNodeSO == MNSO_Workshop)
            {
                sceneTransition.MoveIn(sceneTransition.workshopRoot);
                workshopManager.StartShop();
            }

            // Puzzles already started their own music above, and the boss branch sets none here.
            if (!MNSO_Picross_List.Contains(mn.mapNodeSO) && mn.mapNodeSO != bossDock.GetCurrentBossNode())
            {
                SoundManager.Instance.PlayMusic2D("ExtraPlace", true);
            }


            // Both methods run by name once the transition finishes. Renaming either one breaks
            // these calls without a compile error.
            Invoke("HighlightNodes", sceneTransition.GetMoveDuration());
            Invoke("DestroyAllExceptBoss", sceneTransition.GetMoveDuration());
        }
    }

    /// <summary>
    /// Invoked by <see cref="SelectNode(MapNode)"/>
    /// </summary>
    private void DestroyAllExceptBoss()
    {
        // Acts only after a top-row node was picked. Every child except the boss, path line
        // objects included, is scaled to zero, and node buttons drop their image.
        if (selectedNodes[selectedNodes.Count - 1].mapPos.y == map.Count - 1)
        {
            foreach (Transform child in transform)
            {
                if (child != bossNode.physicNode.transform)
                {
                    child.localScale = Vector3.zero;
                    if (child.TryGetComponent(out MapNodeButton button))
                    {
                        button.DestroyImage();
                    }
                }
            }
        }
    }

    #endregion

    #region Generation

    /// <summary>
    /// Destroy is deferred to the end of the frame, so the children stay in place during this loop
    /// and the count is read once. GenerateNodeMap then clears pathRendererList, whose entries were
    /// among these children.
    /// </summary>
    private void ClearTransform()
    {
        int childCount = transform.childCount;
        for (int i = 0; i < childCount; i++)
        {
            Destroy(transform.GetChild(childCount - 1 - i).gameObject);
        }
    }

    /// <summary>
    /// Fields of specificMapSize that are zero fall back to mapSize, so (2, 0) means 2 columns with
    /// the default row count. The grid and selection are reset and a new map is carved; drawing
    /// runs as a coroutine and finishes several seconds later.
    /// </summary>
    public void GenerateNodeMap(Vector2Int specificMapSize = default)
    {
        int x = mapSize.x;
        int y = mapSize.y;

        if(specificMapSize != default)
        {
            x = specificMapSize.x == 0 ? mapSize.x : specificMapSize.x;
            y = specificMapSize.y == 0 ? mapSize.y : specificMapSize.y;
        }

        // Hides the boss spawn effect left over from the previous floor before the new map is
        // built.
        selectableBossAnimator.SetTrigger("Despawn");

        // clear
        ClearTransform();

        // Blocks SelectNode until CreateBossNode sets it back.
        isGenerationEnd = false;

        map.Clear();
        selectedNodes.Clear();
        pathRendererList.Clear();

        // cree une row par getteur en hauteur
        for (int i = 0; i < y; i++)
        {
            map.Add(new NodeMapRow(x, i));
        }


        // random path
        for (int i = 0; i < mapPathCount; i++)
        {

            // on set un random dans le firstRow. Donc le premier col.keep = true
            int firstColIdKeepTrue = UnityEngine.Random.Range(0, x);

            // Each walk starts at a random column of row 0; two walks may pick the same start and
            // then share nodes.
            MapNode lastColKeep = map[0].row[firstColIdKeepTrue];
            if (!lastColKeep.keep)
                lastColKeep.keep = true;

            // on random parmis les col de la row suivante.
            // bien mettre keep a true du nouveau col
            // puis faire suivre ce keep avec des col les plus adjacant possible
            for (int j = 1; j < y; j++)
            {
                // random dans les col adjcente
                int currentColIdKeepTrue = UnityEngine.Random.Range(Mathf.Max(0, firstColIdKeepTrue - 1), Mathf.Min(firstColIdKeepTrue + 1, map[0].row.Count - 1) + 1);

                // The next column is chosen among the previous column and its neighbours, clamped
                // to the grid, with Random.Range's exclusive upper bound. With 5 columns, starting
                // from column 0 gives 0 or 1, column 4 gives 3 or 4, and any other column gives
                // one of three.
                MapNode currentColKeep = map[j].row[currentColIdKeepTrue];

                // opti, fais en sorte que si le meme node peut etre enfant par 2 node, on le garde
                if (map[j].row[firstColIdKeepTrue].keep && map[j - 1].row[currentColIdKeepTrue].keep)
                {
                    // When the node straight ahead is already kept and the previous row's node in
                    // the chosen column is also kept, the walk goes straight and joins the
                    // existing node instead of stepping diagonally.
                    currentColKeep = map[j].row[firstColIdKeepTrue];
                }

                // A step already taken by an earlier walk is appended again; PathRendererExists
                // later keeps that duplicate from being drawn twice.
                lastColKeep.nextNodes.Add(currentColKeep);
                currentColKeep.keep = true;

                lastColKeep = currentColKeep;
                // Carries the column forward so the choice in the next row stays adjacent.
                firstColIdKeepTrue = currentColKeep.mapPos.x;
            }
        }

        // Rows are filled from the bottom up, so a node's parents in the row below already have a
        // type when SetMapNodeMNSO compares against them.
        for (int i = 0; i < map.Count; i++)
        {
            for (int j = 0; j < map[i].row.Count; j++)
            {
                if (map[i].row[j].keep)
                {
                    SetMapNodeMNSO(map[i].row[j]);
                }
            }
        }

        // Both run after all types are set, because they only replace nodes that ended up with an
        // extra place.
        SetChamberOfTime();
        SetWorkshop();

        StartCoroutine(DrawNodeMap());
    }

    /// <summary>
    /// Allow to select with navigation a map node
    /// </summary>
    private void SetSelectableLink()
    {
        // Link red Redirect
        bool hasSetup = true;

        // link Map
        for (int i = 0; i < map.Count; i++)
        {
            // For each row, kept nodes get explicit navigation. Up goes to the first next node,
            // and down from each next node points back to a parent in the row below. Left and
            // right follow the row's kept nodes in column order, and the rightmost node goes right
            // to the inventory. The first kept node found in row 0 becomes the redirect target.
            // CreateBossNode has already added the boss to the top-row next nodes, so the top-row
            // nodes lead up to the boss.
            List<Selectable> sl = new();

            // Link row
            for (int j = 0; j < map[0].row.Count; j++)
            {
                if (map[i].row[j].keep)
                {
                    Selectable selectable = map[i].row[j].physicNode.GetComponent<Selectable>();
                    sl.Add(selectable);

                    if (hasSetup)
                    {
                        hasSetup = false;
                        redirectNavigation.SetRedirectSelectable(selectable);
                    }

                    for (int k = 0; k < map[i].row[j].nextNodes.Count; k++)
                    {
                        var nav = selectable.navigation;
                        nav.mode = Navigation.Mode.Explicit;

                        var curSelect = map[i].row[j].nextNodes[k].physicNode.GetComponent<Selectable>();

                        if (k == 0)
                        {
                            nav.selectOnUp = curSelect;

                            selectable.navigation = nav;
                        }

                        // Each later parent overwrites this, so with merged walks the down link
                        // ends on the parent with the highest column.
                        nav = curSelect.navigation;
                        nav.mode = Navigation.Mode.Explicit;
                        nav.selectOnDown = selectable;

                        curSelect.navigation = nav;
                    }
                }
            }

            // set columns
            for (int j = 0; j < sl.Count; j++)
            {
                Selectable selectable = sl[j];
                var nav = selectable.navigation;
                nav.mode = Navigation.Mode.Explicit;
                if (j > 0)
                    nav.selectOnLeft = sl[j - 1];
                if (j < sl.Count - 1)
                    nav.selectOnRight = sl[j + 1];
                else
                    nav.selectOnRight = inventoryCasesSelectable;


                selectable.navigation = nav;
            }
        }

        // Link boss
        Selectable bossSelectable = bossNode.physicNode.GetComponent<Selectable>();

        var bossnav = bossSelectable.navigation;
        bossnav.mode = Navigation.Mode.Explicit;
        // The boss copies the up target of the redirect object's own Selectable.
        bossnav.selectOnUp = redirectNavigation.GetComponent<Selectable>().navigation.selectOnUp;
        bossSelectable.navigation = bossnav;
    }

    /// <summary>
    /// First places every kept node hidden (scale zero, animator off) and tracks the leftmost and
    /// rightmost x. It then shifts all nodes by the midpoint of those two values so the map is
    /// centred, revealing one grid cell every 0.05 seconds. Finally it starts line drawing from
    /// each kept first-row node, 0.4 seconds apart; only the first gets root true, so only one boss
    /// node is created.
    /// </summary>
    private IEnumerator DrawNodeMap()
    {
        yield return new WaitForSeconds(1f);

        // Wait until the Awake() of MapNodeButton is completed

        // on determine la distance entre les node basé sur le radus max et len bre de rangé
        float distance = (mapRadius * 2) / map.Count;
        // x : la valeur la plus a gauche, y : la valeur la plus a droite
        Vector2 farthestLeftRight = Vector2.zero;

        // With mapRadius 200 and 8 rows the spacing is 50. In 5 columns, x runs -125, -75, -25,
        // 25, 75, and the rows run from y -200 to 150, before noise and mapOffset.
        for (int i = 0; i < map.Count; i++)
        {
            for (int j = 0; j < map[0].row.Count; j++)
            {
                if (map[i].row[j].keep)
                {
                    GameObject physicNode = Instantiate(nodePrefab, this.transform.position, Quaternion.identity, this.transform);

                    RectTransform rt = physicNode.GetComponent<RectTransform>();

                    // give a little noise to the position for more chaos
                    // also center le posiiton row a la position de gauche 
                    rt.anchoredPosition = new Vector2(
                        distance * j - distance * map[0].row.Count / 2,
                        (distance * i) - mapRadius) +

                        // offset random noise
                        new Vector2(
                            UnityEngine.Random.Range(-nodeOffsetNoiseMax, nodeOffsetNoiseMax),
                            UnityEngine.Random.Range(-nodeOffsetNoiseMax, nodeOffsetNoiseMax)) +

                        mapOffset;

                    physicNode.GetComponent<Animator>().enabled = false;

                    rt.localScale = Vector3.zero;

                    map[i].row[j].physicNode = physicNode;
                    map[i].row[j].SetIcon();

                    map[i].row[j].physicNode.name = $"{map[i].row[j].mapNodeSO.name}_{j}_{i}";

                    physicNode.GetComponent<MapNodeButton>().SetUp(map[i].row[j], this);

                    // Met a jour la valeure la plus a gauche et la plus a droite
                    if (farthestLeftRight.x > rt.anchoredPosition.x)
                        farthestLeftRight = new Vector2(rt.anchoredPosition.x, farthestLeftRight.y);
                    if (farthestLeftRight.y < rt.anchoredPosition.x)
                        farthestLeftRight = new Vector2(farthestLeftRight.x, rt.anchoredPosition.x);
                }
            }
        }


        // Get le center pour avoir les des valeurs de x negatives et positives
        float centerOffset = (farthestLeftRight.x + farthestLeftRight.y) / 2f;

        // parcour map()
        for (int i = 0; i < map.Count; i++)
        {
            for (int j = 0; j < map[0].row.Count; j++)
            {

                // Linne row
                if (map[i].row[j].keep)
                {
                    SoundManager.Instance.PlaySound2D("NodeMap_Spawn");

                    // Subtracting the midpoint centres the used columns: if the kept nodes span x
                    // -125 to 25, the offset is -50 and every node moves 50 to the right.
                    RectTransform rt = map[i].row[j].physicNode.GetComponent<RectTransform>();
                    rt.anchoredPosition = new Vector2(rt.anchoredPosition.x - centerOffset, rt.anchoredPosition.y);
                    rt.localScale = Vector3.one;

                    Tween.ShakeLocalPosition(
                        rt.transform,
                        Vector3.one * 3,
                        1
                        );

                    Tween.Scale(rt.transform, Vector3.zero, Vector3.one, 1f);

                    Animator animator = map[i].row[j].physicNode.GetComponent<Animator>();

                    Tween.Custom(
                        0f,
                        1f,
                        1f,
                        (newVal) =>
                        {
                            // The animator stays off until this one-second tween reaches its end,
                            // matching the length of the scale tween above.
                            animator.enabled = newVal == 1;
                        });
                }



                // The wait sits outside the keep check, so the reveal pace is one step per grid
                // cell, kept or not.
                yield return new WaitForSeconds(0.05f);
            }
        }

        bool firstStart = false;

        // parcout les col de la premiere row
        for (int j = 0; j < map[0].row.Count; j++)
        {
            if (map[0].row[j].keep)
            {
                yield return new WaitForSeconds(0.4f);

                StartCoroutine(CreateLineRenderer(map[0].row[j], !firstStart));

                firstStart = true;
            }
        }
    }

    /// <summary>
    /// Returns null before any pick on this floor.
    /// </summary>
    public MapNode GetLastSelectedNode()
    {
        if (selectedNodes.Count > 0)
        {
            return selectedNodes[selectedNodes.Count - 1];
        }
        else return null;
    }

    // !!!! appele recursif a l'interieur !!!! 
    private IEnumerator CreateLineRenderer(MapNode node, bool root)
    {
        // Draws a fading line from node to each next node whose start-to-end link is not drawn
        // yet. It then recurses into that next node as a separate coroutine, so branches draw in
        // parallel. A node reached again through another parent gets its new incoming line, but
        // its outgoing lines already exist, so the recursion stops there. Only the root call waits
        // two more seconds and then starts CreateBossNode.
        if (node.physicNode == null)
        {
            Debug.LogError("Le node n'a pas de physic node. Il ne peut donc pas y etre créé un line renderer");
            yield break;
        }

        yield return new WaitForSeconds(0.3f);

        // suis la premier voie
        for (int i = 0; i < node.nextNodes.Count; i++)
        {
            if (!PathRendererExists(node.physicNode.transform.position, node.nextNodes[i].physicNode.transform.position))
            {
                SoundManager.Instance.PlaySound2D("NodeMapLine_Spawn");

                // Lines are children of this object, so ClearTransform removes them along with the
                // nodes.
                LineRenderer pathRenderer = Instantiate(pathPrefab, Vector3.zero, Quaternion.identity, this.transform).GetComponent<LineRenderer>();

                Tween.Custom(
                    new Color(1, 1, 1, 0),
                    new Color(1, 1, 1, 1),
                    2f,
                    (newVal) => pathRenderer.startColor = newVal,
                    ease: Ease.InOutCubic);

                Tween.Custom(
                    new Color(1, 1, 1, 0),
                    new Color(1, 1, 1, 1),

                    2f,
                    (newVal) => pathRenderer.endColor = newVal,
                    ease: Ease.InOutCubic);



                // The endpoints are the world positions of the two node objects at this moment.
                pathRenderer.positionCount = 2;

                pathRenderer.SetPosition(0, node.physicNode.transform.position);
                pathRenderer.SetPosition(1, node.nextNodes[i].physicNode.transform.position);

                pathRendererList.Add(pathRenderer);

                StartCoroutine(CreateLineRenderer(node.nextNodes[i], false));
            }
        }

        if(root)
        {
            yield return new WaitForSeconds(2f);
            StartCoroutine(CreateBossNode());
        }

    }

    /// <summary>
    /// Builds the boss node one row above the top row, at bossPos and twice the prefab size, and
    /// reveals it over two seconds. It then highlights the first selectable row, links each kept
    /// top-row node to the boss and draws those lines. The boss button stays off until
    /// MoveEndEnumerator enables it. Setting isGenerationEnd opens SelectNode, and
    /// SetSelectableLink runs last because it reads bossNode and the new boss links.
    /// </summary>
    private IEnumerator CreateBossNode()
    {
        bossNode = new MapNode(new Vector2Int(0, map.Count));
        bossNode.mapNodeSO = bossDock.ChooseNewBossNode();
        bossNode.keep = true;

        GameObject physicNode = Instantiate(nodePrefab, this.transform.position, Quaternion.identity, this.transform);
        RectTransform rt = physicNode.GetComponent<RectTransform>();

        rt.anchoredPosition = bossPos;

        bossNode.physicNode = physicNode;
        rt.sizeDelta = nodePrefab.GetComponent<RectTransform>().sizeDelta * 2;

        bossNode.SetIcon();

        bossNode.physicNode.name = $"{bossNode.mapNodeSO.name}";

        physicNode.GetComponent<MapNodeButton>().SetUp(bossNode, this);

        SoundManager.Instance.PlaySound2D("NodeMap_Spawn");

        Tween.ShakeLocalPosition(
        rt.transform,
        Vector3.one * 5,
        2
        );

        Tween.Scale(rt.transform, Vector3.zero, Vector3.one, 2f);


        Animator animator = bossNode.physicNode.GetComponent<Animator>();

        Tween.Custom(
            0f,
            1f,
            2f,
            (newVal) =>
            {
                animator.enabled = newVal == 1;
            });

        yield return new WaitForSeconds(2f);

        // HighlightNodes runs before the boss is linked, so its fade reset does not reach the boss
        // this time.
        HighlightNodes();

        for (int i = 0; i < map[map.Count - 1].row.Count; i++)
        {
            if (map[map.Count - 1].row[i].keep)
            {
                map[map.Count - 1].row[i].nextNodes.Add(bossNode);
                StartCoroutine(CreateLineRenderer(map[map.Count - 1].row[i], false));
            }
        }

        bossNode.physicNode.GetComponent<Button>().interactable = false;

        isGenerationEnd = true;

        // The tutorial starts only on floor 0.
        if (main.GetTutorialBool() && floorDock.GetFloor() == 0)
        {
            tutorialManager.StartTutorial();
        }


        SetSelectableLink();
    }
    #endregion

    #region Generation outils

    /// <summary>
    /// Retourne un index de  <see cref="MNSO_Picross_List"/> selon la difficulté
    /// </summary>
    /// <returns>un index de  <see cref="MNSO_Picross_List"/></returns>
    public int GetMNSOIndexPicrossDifficulty()
    {
        // Returns a weighted random difficulty from 0 to 5. Each difficulty's weight is 70 *
        // exp(-loseExponDifficulty * its distance to the target), quartered beyond a distance of
        // 1.25, floored, then raised to minWeight. SetMapNodeMNSO uses the result directly as an
        // index, so MNSO_Picross_List needs at least six entries. The tutorial's first floor
        // always gets 0.
        if (main.GetTutorialBool() && floorDock.GetFloor() == 0)
        {
            return 0;
        }

        // determine la difficulte en fonction du floor
        float targetDifficulty = difficultyFloor0 + (floorDock.GetFloor() - 1) * difficultyPerFloor;

        // With the defaults, floor 11 gives a target of 2 and a minWeight of 2. The weights are
        // then 2, 21, 70, 21, 2, 2 out of 118, so difficulty 2 is picked about 59% of the time.
        int peakWeight = 70;
        int minWeight = Mathf.RoundToInt(Mathf.Lerp(1, 3, Mathf.Clamp01(targetDifficulty / 4f))); // evolue de 1 à 3 de 0 à 4


        List<int> percentageList = new();

        for (int i = 0; i < 6; i++)
        {
            float distToTarget = Mathf.Abs(i - targetDifficulty);
            float percentage = peakWeight * Mathf.Exp(-loseExponDifficulty * distToTarget);
            if (distToTarget > 1.25f)
            {
                // si la difficulte est 1 en déça de la vrai difficulte
                // la chance de faire ca baisse considerablement
                percentage *= 0.25f;

                // si la different est plus grande. On peu pas aller trop loin en dessous de la difficlt normal
            }

            // The result is clamped up to minWeight. At target 0 the weights become 70, 21, 1,
            // 1, 1, 1.
            int validPercent = Mathf.RoundToInt(Mathf.Max(minWeight, Mathf.FloorToInt(percentage)));

            percentageList.Add(validPercent);
        }

        List<int> difficultIndex = new();
        difficultIndex.Add(0);
        difficultIndex.Add(1);
        difficultIndex.Add(2);
        difficultIndex.Add(3);
        difficultIndex.Add(4);
        difficultIndex.Add(5);

        return RandomPicker(difficultIndex, percentageList);
    }

    /// <summary>
    /// Non-puzzle types also return 0, the same value as the easiest puzzle.
    /// </summary>
    public int GetMNSOPuzzleDifficulty(MapNodeSO mapNodeSO)
    {
        if (MNSO_Picross_List.Contains(mapNodeSO))
        {
            return MNSO_Picross_List.IndexOf(mapNodeSO);
        }

        return 0;
    }


    /// <summary>
    /// Attribut le mapNodeSO au mapNode. Si le mapNode est un picross. Utilise le random en fonction de la difficult. Pour chaque mapNODE.
    /// Pour les extra random en fait la liste la aussi et verifie que le parent numero 1 ne soit pas le meme mapNODeSO. 
    /// </summary>
    /// <param name="mn"></param>
    private void SetMapNodeMNSO(MapNode mn)
    {
        // met un % de chance que ce soit un picross SI il ne se trouve pas dans le rang du mileu ou boss SI c'est dans le premier
        if (UnityEngine.Random.Range(0f, 1f) <= puzzleProbability && mn.mapPos.y != (map.Count / 2) || mn.mapPos.y == 0)
        {
            // la premiere fois. Toujours prendre le numero 0. C'est le tuto
            if (main.GetTutorialBool() && floorDock.GetFloor() == 0)
            {
                // Reached when the roll passes outside the middle row, or always in row 0, because
                // && binds tighter than ||. With 8 rows the middle row is 4, and it never holds a
                // puzzle. On the tutorial's first floor every puzzle is difficulty 0.
                mn.mapNodeSO = MNSO_Picross_List[0];
            }
            else
                mn.mapNodeSO = MNSO_Picross_List[GetMNSOIndexPicrossDifficulty()];
        }
        // si une premiere fois et que c'est pas un picross, le remet dans la boucle pour faire un picross
        else if (main.GetTutorialBool() && floorDock.GetFloor() == 0 && mn.mapPos.y != (map.Count / 2))
        {
            // On the tutorial's first floor a failed roll outside the middle row is rolled again,
            // so those rows end up all puzzles; the middle row still gets an extra place.
            SetMapNodeMNSO(mn);
        }
        // Sinon faire parmis les extra
        else
        {
            // An extra place is drawn uniformly. If any parent in the row below has the same type,
            // the node is drawn again, and the recursive draw repeats the parent check.
            mn.mapNodeSO = MNSO_ExtraRandomPlacesList[UnityEngine.Random.Range(0, MNSO_ExtraRandomPlacesList.Count)];

            // use row[mapPos.y - 1].row[i] to check what mnso the parent has
            if (mn.mapPos.y > 0)
            {
                for (int i = 0; i < map[mn.mapPos.y - 1].row.Count; i++)
                {
                    if (map[mn.mapPos.y - 1].row[i].keep)
                    {
                        if (map[mn.mapPos.y - 1].row[i].nextNodes.Contains(mn))
                        {
                            if (map[mn.mapPos.y - 1].row[i].mapNodeSO == mn.mapNodeSO)
                            {
                                SetMapNodeMNSO(mn);
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Met le chamber en fonction des etages parcourut (<see cref="FloorDock.GetFloor()"/>) en random parmis les extras uniquement la ou mnso = les extras
    /// </summary>
    private void SetChamberOfTime()
    {
        // With the defaults, from floor 2 on one kept node holding an extra place, chosen
        // uniformly, becomes the chamber of time. Nothing changes if no such node exists.
        if (floorDock.GetFloor() >= chamberOfTimeMinFloor)
        {
            List<MapNode> mapNodes = new();

            // trouve toutes les place generale disponible
            for (int j = 0; j < map.Count; j++)
            {
                for (int l = 0; l < map[j].row.Count; l++)
                {
                    MapNode currentKeep = map[j].row[l];
                    if (currentKeep.keep && MNSO_ExtraRandomPlacesList.Contains(currentKeep.mapNodeSO))
                    {
                        mapNodes.Add(currentKeep);
                    }
                }
            }

            if (mapNodes.Count > 0)
            {
                int mapNodeIndex = UnityEngine.Random.Range(0, mapNodes.Count);
                mapNodes[mapNodeIndex].mapNodeSO = MNSO_ChamberOfTime;
            }
        }
    }

    private void SetWorkshop()
    {
        // From floor 1 on, and only while the inventory has fewer than 9 cases, one extra-place
        // node becomes the workshop. It is picked the same way as the chamber of time, and after
        // it.
        if (floorDock.GetFloor() >= 1 && inventoryDock.GetCaseAmount() < 9)
        {
            List<MapNode> mapNodes = new();

            // trouve toutes les place generale disponible
            for (int j = 0; j < map.Count; j++)
            {
                for (int l = 0; l < map[j].row.Count; l++)
                {
                    MapNode currentKeep = map[j].row[l];
                    if (currentKeep.keep && MNSO_ExtraRandomPlacesList.Contains(currentKeep.mapNodeSO))
                    {
                        mapNodes.Add(currentKeep);
                    }
                }
            }

            if (mapNodes.Count > 0)
            {
                int mapNodeIndex = UnityEngine.Random.Range(0, mapNodes.Count);
                mapNodes[mapNodeIndex].mapNodeSO = MNSO_Workshop;
            }
        }
    }

    /// <summary>
    /// Compares start and end separately, so a link counts as existing only in the same direction.
    /// Unity's Vector3 equality tolerates tiny float differences.
    /// </summary>
    private bool PathRendererExists(Vector3 pos1, Vector3 pos2)
    {
        foreach (LineRenderer renderer in pathRendererList)
        {
            if (renderer.GetPosition(0) == pos1 && renderer.GetPosition(1) == pos2)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Retourne l'entier de la liste parent basé sur les chance dans les listes en poid.
    /// Si le nombre dans les parents peut etre multiple, alors il sera pris en compte plusieurs fois
    /// Plus le poids d'un nombre est haut, plus il a de change d'etre returned.
    /// </summary>
    /// <param name="numbers"> la liste parente</param>
    /// <param name="numberWeights">la liste des poids</param>
    /// <returns>un random choisi dans la liste parent en fonction des poids</returns>
    public int RandomPicker(List<int> numbers, List<int> numberWeights)
    {
        // Expands each number into as many copies as its weight and picks one copy uniformly:
        // numbers {0, 1} with weights {3, 1} become [0, 0, 0, 1], so 0 comes up three times in
        // four. Zero or negative weights add no copies; if every weight is like that, the last
        // number is returned. Lists of different lengths log an error and return 0.
        if (numbers.Count != numberWeights.Count)
        {
            Debug.LogError("Random Picker Error : Different Length");
            return 0;
        }

        List<int> rndList = new List<int>();

        for (int i = 0; i < numbers.Count; i++)
        {
            for (int x = 0; x < numberWeights[i]; x++)
            {
                rndList.Add(numbers[i]);
            }
        }

        if (rndList.Count > 0)
        {
            return rndList[UnityEngine.Random.Range(0, rndList.Count)];
        }
        else
        {
            return numbers[numbers.Count - 1];
        }
    }


    #endregion
}
