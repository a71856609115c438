/*
 * Runs one nonogram puzzle and the run state around it. Awake finds the scene's managers, loads
 * saved stats and settings, and reads the chosen class and difficulty from a ClassSelector left by
 * the previous scene. Class level rewards then set base HP, base time, starting artifacts and
 * items. StartPuzzle turns an image into a solution tableau and builds the grid UI; tiles report
 * placements through SetCase, which checks for completion after every write, and mistakes through
 * ErreurPose. Artifact progress is stored per ArtifactSO name, and a counter that reaches its
 * maximum fires the artifact manager's count event. Mouse and gamepad buttons are polled every
 * frame to cancel drags and to hold off grid input until all buttons are released.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.InputSystem;

public class Main : MonoBehaviour
{
    /// <summary>
    /// Chosen class, set in LoadClass from the ClassSelector or from defaultClassSO when no
    /// selector exists. Its level is how many of its levelRewards entries are applied.
    /// </summary>
    [Header("Class SO")]
    private ClassSO classSO;
    /// <summary>
    /// Fallback class used when the scene starts without a ClassSelector.
    /// </summary>
    [SerializeField] private ClassSO defaultClassSO;

    /// <summary>
    /// XP earned this run, added to by AddXPToGive after difficulty and Banner scaling and read
    /// back through GetXPToGive.
    /// </summary>
    private int xpToGive;

    [SerializeField] private float autoCrossLength = 1;
    /// <summary>
    /// Saved global stats. They are loaded in Awake, and CheckIfEnd adds to their puzzle counters
    /// and rechecks unlocks.
    /// </summary>
    public GlobalStatsSO globalStatsSO;

    /// <summary>
    /// Built from the puzzle image in StartPuzzle. Its content string is cached in
    /// solutionTableauString so completion can be checked with one string compare.
    /// </summary>
    private TableauClass solutionTableau = new TableauClass();
    /// <summary>
    /// The player's placed cells, resized to the solution's dimensions at each StartPuzzle.
    /// CheckIfEnd compares its content string with the cached solution string.
    /// </summary>
    private TableauClass currentTableau = new TableauClass();
    [Header("Components")]
    private TableauUIManager tableauUi;
    private SceneTransition sceneTransition;

    private TimeDock timeDock;
    private RewardsManager rewardsManager;
    private NodeMap nodeMap;
    private HPDock hpDock;

    private PlayerInput playerInput;
    private BossDock bossDock;
    private InventoryDock inventoryDock;

    private DifficultyManager difficultyManager;
    private TutorialManager tutorialManager;
    private FloorDock floorDock;
    private UnlockPopupManager unlockPopupManager;
    private DefeatStats defeatStats;
    private PuzzleFileManager puzzleFileManager;
    private FishingRodManager fishingRodManager;

    [Header("Ressources")]
    [SerializeField] private Texture2D debugOverridePicrossImage;
    [SerializeField] private Texture2D picrossImage;
    /// <summary>
    /// Solution content string cached at StartPuzzle. Characters equal to '1' are the cells that
    /// must be filled, which TotalCasesNumber counts.
    /// </summary>
    private string solutionTableauString;

    // Shake parameters
    [Header("Shake")]
    [SerializeField] private float errorShakeForce = 5;
    [SerializeField] private float errorShakeLength = 1;
    [SerializeField] private float itemErrorShakeForce = 5;
    [SerializeField] private float itemErrorShakeLength = 1;
    /// <summary>
    /// Camera pose captured when a shake starts. isShaking stays true for errorShakeLength seconds
    /// after ErrorShakeCamera is called.
    /// </summary>
    private Vector2 preShakeCameraPos;
    private Quaternion preShakeCameraRot;
    private bool isShaking;

    /// <summary>
    /// Labels appended to amounts when ConvertAmountStringWithArtifact formats HP and TIME markers.
    /// </summary>
    [Header("Localization")]
    [SerializeField] private LocalizedString ID_HP;
    [SerializeField] private LocalizedString ID_Minutes;
    [SerializeField] private LocalizedString ID_Seconds;

    /// <summary>
    /// Which input began the current drag and whether it adds or removes. Null means no drag is
    /// active. CancelSelectionUpdate treats a press of any other button as a cancel.
    /// </summary>
    public enum SelectType { Left_Add, Right_Add, Left_Remove, Right_Remove, Mark_Add, Mark_Remove, Null };
    [HideInInspector] public SelectType selectType = SelectType.Null;
    /// <summary>
    /// A non-null firstSelected marks a drag in progress; ResetSelection clears both ends of the
    /// drag.
    /// </summary>
    [HideInInspector] public TilePicross firstSelected;
    [HideInInspector] public TilePicross lastSelected;


    private bool isGameEnd = false;
    /// <summary>
    /// Stays true from a cancel until every button is released, so the press that cancelled a drag
    /// can be told apart through GetCancelClicked.
    /// </summary>
    private bool cancelClicked;

    /// <summary>
    /// Reset at StartPuzzle. If it is still false when the puzzle completes, the no-intervention
    /// achievement is unlocked.
    /// </summary>
    private bool hasPlayerInteractWithGridThisPuzzle;

    private int sifBowCellCount = 0;

    /// <summary>
    /// Progress toward each artifact's count threshold, keyed by ArtifactSO name. A name that is
    /// not present reads as 0 through GetArtifactCountByName.
    /// </summary>
    private Dictionary<string, int> artifactCountDictionary = new Dictionary<string, int>();
    /// <summary>
    /// Overwritten in LoadTutorial: true only when a ClassSelector exists and reports tutorial
    /// mode.
    /// </summary>
    private bool tutorialBool = true;

    /// <summary>
    /// Reset to true at each StartPuzzle and changed through SetIsWithoutCrossAndMark. The EyePatch
    /// time bonus applies only if it is still true at completion.
    /// </summary>
    private bool isWithoutCrossAndMark = true;

    private ArtifactManager artifactManager;

    [SerializeField] private GameObject artifactPrefab;
    [SerializeField] private GameObject itemPrefab;

    [SerializeField] private SettingsSO settingsSO;

    /// <summary>
    /// Each of these is passed to artifactManager.GetArtifactWithSO to look up the owned artifact.
    /// A null result means the player does not have it.
    /// </summary>
    [Header("Artifact SO")]
    //Artifact SO
    [SerializeField] private ArtifactSO ASO_SifBow;
    [SerializeField] private ArtifactSO ASO_SifArrows;
    [SerializeField] private ArtifactSO ASO_CrystalOrb;
    [SerializeField] private ArtifactSO ASO_FireWand;
    [SerializeField] private ArtifactSO ASO_CrystalSpear;
    [SerializeField] private ArtifactSO ASO_VoidWorm;
    [SerializeField] private ArtifactSO ASO_HuGauntlet;
    [SerializeField] private ArtifactSO ASO_Stick;
    [SerializeField] private ArtifactSO ASO_Banner;
    [SerializeField] private ArtifactSO ASO_CorrodedDagger;
    [SerializeField] private ArtifactSO ASO_AntiqueBox;
    [SerializeField] private ArtifactSO ASO_GoldenFishingRod;
    [SerializeField] private ArtifactSO ASO_JackpotGoldNecklace;
    [SerializeField] private ArtifactSO ASO_FriendshipNecklace;
    [SerializeField] private ArtifactSO ASO_BloodAxe;
    [SerializeField] private ArtifactSO ASO_BloodMirror;
    [SerializeField] private ArtifactSO ASO_BloodyFishingRod;
    [SerializeField] private ArtifactSO ASO_RingOfBlood;
    [SerializeField] private ArtifactSO ASO_VampireHeart;
    [SerializeField] private ArtifactSO ASO_CrownOfBlood;
    [SerializeField] private ArtifactSO ASO_EsterNecklace;
    [SerializeField] private ArtifactSO ASO_EyePatch;
    [SerializeField] private ArtifactSO ASO_HumanTarget;
    [SerializeField] private ArtifactSO ASO_RustySword;
    [SerializeField] private ArtifactSO ASO_TimeCrescent;
    [SerializeField] private ArtifactSO ASO_GoldenBow;
    [SerializeField] private ArtifactSO ASO_GoldenArrows;
    //Artifact SO - End

    [SerializeField] private GameObject artifactCountVFXPrefab;

    /// <summary>
    /// Shows which cancel button is active, through SetActiveCancel, and is told to leave or return
    /// around each puzzle.
    /// </summary>
    [SerializeField] private PuzzleControlsHelp puzzleControlsHelp;

    /// <summary>
    /// Set false in StartPuzzle and set true again by UpdateCanInteractWithPuzzle on the first
    /// frame with no grid button held.
    /// </summary>
    private bool canInteractWithPuzzle = false;
    /// <summary>
    /// Set by the HuGauntlet action. The next ErreurPose skips its HP, gold and boss penalties,
    /// then clears the flag.
    /// </summary>
    private bool dodgeNextError = false;

    /// <summary>
    /// Start time and mistake count are reset only when a puzzle starts outside the boss dock. They
    /// feed the reward screen and the perfect-puzzle counter.
    /// </summary>
    private float startPuzzleTime;
    private int mistakeCount;

    /// <summary>
    /// Number of times the VoidWorm has paid for an error this puzzle. ErreurPose lets it pay only
    /// while this is below 2, and StartPuzzle resets it.
    /// </summary>
    private int voidWormUse = 0;

    /// <summary>
    /// True from StartPuzzle until completion, or until changed through SetIsInPuzzle. While false,
    /// interaction gating is not re-armed.
    /// </summary>
    private bool isInPuzzle = false;

    /// <summary>
    /// Tile passed to the latest IncrementArtifactCount call. FireWand fills around it. Calls made
    /// without a tile, such as gold, HP or overflow increments, set it to null.
    /// </summary>
    private TilePicross lastIncrementTile;

    /// <summary>
    /// References are found first because LoadTutorial and LoadClass use floorDock, timeDock,
    /// hpDock and difficultyManager. LoadTutorial must run before LoadClass, because LoadClass
    /// destroys the ClassSelector object that both of them read.
    /// </summary>
    private void Awake()
    {
        sceneTransition = FindAnyObjectByType<SceneTransition>();
        timeDock = FindAnyObjectByType<TimeDock>();
        tableauUi = FindAnyObjectByType<TableauUIManager>();
        rewardsManager = FindFirstObjectByType<RewardsManager>();
        nodeMap = FindFirstObjectByType<NodeMap>();
        hpDock = FindFirstObjectByType<HPDock>();
        playerInput = FindFirstObjectByType<PlayerInput>();
        bossDock = FindFirstObjectByType<BossDock>();
        inventoryDock = FindFirstObjectByType<InventoryDock>();
        artifactManager = FindFirstObjectByType<ArtifactManager>();
        difficultyManager = FindFirstObjectByType<DifficultyManager>();
        tutorialManager = FindFirstObjectByType<TutorialManager>();
        floorDock = FindFirstObjectByType<FloorDock>();
        unlockPopupManager = FindFirstObjectByType<UnlockPopupManager>();
        defeatStats = FindFirstObjectByType<DefeatStats>();
        puzzleFileManager = FindFirstObjectByType<PuzzleFileManager>();
        fishingRodManager = FindFirstObjectByType<FishingRodManager>();

        // Stats are loaded before unlock conditions are checked, so the check sees saved progress.
        globalStatsSO.LoadJSON();
        globalStatsSO.CheckAllUnlockConditions(false);
        LoadSettings();
        LoadTutorial();
        LoadClass();
        ManageOnlyController.SetPlayerInput(playerInput);
    }

    private void LoadSettings()
    {
        settingsSO.LoadJSON();
    }

    /// <summary>
    /// A short lock started by SetPausingDelay. UpdatePausingDelay clears it only once left click
    /// or Submit is released and pausingDelayDuration has passed since it was set. Example with a
    /// duration of 1: set at t=10 and released at 10.3, it clears at 11; held until 12, it clears
    /// on the first frame after release.
    /// </summary>
    private bool isPausingDelay = false;
    private float pausingDelayTime;
    [SerializeField] private float pausingDelayDuration = 1;

    public void SetPausingDelay()
    {
        isPausingDelay = true;
        pausingDelayTime = Time.time;
    }

    public bool IsPausingDelay()
    {
        return isPausingDelay;
    }

    [ContextMenu("Reset Global Stats")]
    public void ResetGlobalStats()
    {
        globalStatsSO.ResetJSON();
    }

    /// <summary>
    /// With no ClassSelector, for example when this scene is opened directly, tutorial mode is off.
    /// In tutorial mode the floor is set to the tutorial floor and the time multiplier is set to 0;
    /// ResetAfterTutorial sets it back to 1.
    /// </summary>
    private void LoadTutorial()
    {
        ClassSelector classSelector = FindFirstObjectByType<ClassSelector>();
        if (classSelector != null)
        {
            tutorialBool = classSelector.GetTutorialBool();
        }
        else
        {
            tutorialBool = false;
        }

        if (GetTutorialBool())
        {
            floorDock.SetTutorialFloor();
            timeDock.SetTimeMultiplicator(0);
        }
    }

    /// <summary>
    /// Base HP and base time are the class base values plus the HP or Time amounts in the first
    /// GetLevel() level rewards. Example: base HP 10 at level 3 with rewards [HP 2, Time 30, HP 3]
    /// gives 15 HP and base time plus 30. levelRewards must have at least GetLevel() entries.
    /// </summary>
    private void LoadClass()
    {
        ClassSelector classSelector = FindFirstObjectByType<ClassSelector>();
        if (classSelector != null)
        {
            classSO = classSelector.GetClassSO();
            difficultyManager.SetDifficultyIndex(classSelector.GetDifficultyIndex());

            Destroy(classSelector.gameObject);
        }
        else
        {
            classSO = defaultClassSO;
        }

        int baseHP = classSO.GetBaseHP().x;
        for (int i = 0; i < classSO.GetLevel(); i++)
        {
            if (classSO.levelRewards[i].levelRewardType == ClassSO.LevelRewardType.HP)
                baseHP += classSO.levelRewards[i].amount;
        }
        // Both components of the Vector2Int get the same value; CheckIfEnd later reads the HP
        // vector as an x/y ratio.
        hpDock.SetBaseHP(new Vector2Int(baseHP, baseHP));

        int baseTime = classSO.GetBaseTime();
        for (int i = 0; i < classSO.GetLevel(); i++)
        {
            if (classSO.levelRewards[i].levelRewardType == ClassSO.LevelRewardType.Time)
                baseTime += classSO.levelRewards[i].amount;
        }
        timeDock.SetBaseTime(baseTime);

        // On floor 0 class artifacts and items are not granted here. ResetAfterTutorial calls
        // LoadClassArtifactsItems without this check.
        if(floorDock.GetFloor() > 0)
        {
            LoadClassArtifactsItems();
        }
    }

    /// <summary>
    /// Each Artifact reward creates one artifact instance and adds amount minus one extra copies,
    /// so an amount of 3 gives the base copy plus 2. The extra-copy text is hidden at once and
    /// shown again after one second. Only the first instance per ArtifactSO is added to the list
    /// that gets its text shown again. Item rewards are placed by the SetBaseItems coroutine.
    /// </summary>
    private void LoadClassArtifactsItems()
    {
        List<ArtifactSO> artifactSOList = new List<ArtifactSO>();
        List<Artifact> artifactScriptList = new List<Artifact>();

        for (int i = 0; i < classSO.GetLevel(); i++)
        {
            if (classSO.levelRewards[i].levelRewardType == ClassSO.LevelRewardType.Artifact)
            {
                Artifact artifact = Instantiate(artifactPrefab, Vector2.zero, Quaternion.identity).GetComponent<Artifact>();
                artifact.SetArtifactSO(classSO.levelRewards[i].artifact);

                for (int j = 1; j < classSO.levelRewards[i].amount; j++)
                {
                    artifact.AddExtraCopy();
                }
                artifact.AddArtifactToDock(true);
                // Set after AddArtifactToDock, which places the artifact in the dock; the scale
                // becomes one hundredth.
                artifact.GetComponent<RectTransform>().localScale = Vector3.one / 100;

                artifact.GetExtraCopyText().gameObject.SetActive(false);
                
                ArtifactSO classArtifactSO = artifact.GetArtifactSO();
                if (!artifactSOList.Contains(classArtifactSO))
                {
                    artifactSOList.Add(classArtifactSO);
                    artifactScriptList.Add(artifact);
                }
            }
        }
        StartCoroutine(SetExtraTextCoroutine(artifactScriptList));
        StartCoroutine(SetBaseItems());
    }

    void CreateVFXLinkArtifactCount(Vector3 startPos, ArtifactCount artifactCount, float delay = 0)
    {
        StartCoroutine(VFXLinkArtifactCountCoroutine(startPos, artifactCount, delay));
    }

    /// <summary>
    /// Waits for the delay, spawns the effect and tweens it to the counter over 0.2 seconds, then
    /// stops emission. It checks once per second until neither particle system has live particles
    /// before destroying the object. The prefab needs a ParticleSystem on its root and on its first
    /// child.
    /// </summary>
    private IEnumerator VFXLinkArtifactCountCoroutine(Vector3 startPos, ArtifactCount artifactCount, float delay = 0)
    {
        float duree = 0.2f;
        yield return new WaitForSeconds(delay);

        GameObject instanceVFX = Instantiate(artifactCountVFXPrefab, startPos, Quaternion.identity);
        PrimeTween.Tween.Position(instanceVFX.transform, startPos, artifactCount.transform.position, duree, PrimeTween.Ease.InOutQuad);

        yield return new WaitForSeconds(duree);

        ParticleSystem firstParticleSystem = instanceVFX.GetComponent<ParticleSystem>();
        ParticleSystem secondParticleSystem = instanceVFX.transform.GetChild(0).GetComponent<ParticleSystem>();

        firstParticleSystem.Stop();
        secondParticleSystem.Stop();

        while (firstParticleSystem.particleCount != 0 || secondParticleSystem.particleCount != 0)
        {
            yield return new WaitForSeconds(1);
        }
        Destroy(instanceVFX);
    }

    public ClassSO GetClassSO()
    {
        return classSO;
    }

    public int GetXPToGive()
    {
        return xpToGive;
    }

    /// <summary>
    /// Maps the active drag to a cancel hint index: 0 for left drags, 1 for right drags, 2 for mark
    /// drags. It gives -1 when deactivating or when selectType is Null.
    /// </summary>
    public void SetCancelControl(bool active)
    {
        int cancelButtonType = -1; //Left_Add, Right_Add, Left_Remove, Right_Remove, Mark_Add, Mark_Remove, Null 
        if (active)
        {
            if (selectType == SelectType.Left_Add || selectType == SelectType.Left_Remove)
            {
                cancelButtonType = 0;
            }
            else if (selectType == SelectType.Right_Add || selectType == SelectType.Right_Remove)
            {
                cancelButtonType = 1;
            }
            else if (selectType == SelectType.Mark_Add || selectType == SelectType.Mark_Remove)
            {
                cancelButtonType = 2;
            }
        }

        puzzleControlsHelp.SetActiveCancel(cancelButtonType);
    }

    private IEnumerator SetExtraTextCoroutine(List<Artifact> classArtifactLoad)
    {
        yield return new WaitForSeconds(1);

        foreach (Artifact artifact in classArtifactLoad)
        {
            artifact.GetExtraCopyText().gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Waits until the end of the frame before reading the inventory case list. Item rewards then
    /// fill cases in order: the nth item goes into case n, so the total item amount must not exceed
    /// the number of cases.
    /// </summary>
    private IEnumerator SetBaseItems()
    {
        yield return new WaitForEndOfFrame();

        List<InventoryCase> inventoryCaseList = inventoryDock.GetCasesList();
        List<InventoryItem> items = new List<InventoryItem>();
        for (int i = 0; i < classSO.GetLevel(); i++)
        {
            if (classSO.levelRewards[i].levelRewardType == ClassSO.LevelRewardType.Item)
            {
                for (int j = 0; j < classSO.levelRewards[i].amount; j++)
                {
                    InventoryItem item = Instantiate(itemPrefab, Vector2.zero, Quaternion.identity).GetComponent<InventoryItem>();
                    item.SetItemSO(classSO.levelRewards[i].item);
                    item.SetInventoryCase(inventoryCaseList[items.Count]);
                    inventoryCaseList[items.Count].SetItem(item);

                    item.transform.parent = inventoryDock.GetItemContainerTransform();
                    item.transform.position = inventoryCaseList[items.Count].transform.position;
                    item.SetBasePos();
                    item.GetComponent<RectTransform>().localScale = Vector3.one;

                    items.Add(item);
                }
            }
        }

        // Base positions are recorded again after the scene transition's move duration, so any
        // movement of the cases during the transition is picked up.
        yield return new WaitForSeconds(sceneTransition.GetMoveDuration());

        for (int i = 0; i < items.Count; i++)
        {
            items[i].SetBasePos();
        }
    }

    public float GetAutoCrossLength()
    {
        return autoCrossLength;
    }

    /// <summary>
    /// CancelSelectionUpdate runs before UpdateCanInteractWithPuzzle and UpdatePausingDelay; all
    /// three poll button state each frame.
    /// </summary>
    void Update()
    {
        CancelSelectionUpdate();
        UpdateCanInteractWithPuzzle();
        UpdatePausingDelay();
    }

    private void UpdatePausingDelay()
    {
        if (!isPausingDelay)
            return;

        bool leftClickPress = (Mouse.current != null && Mouse.current.leftButton.isPressed) || playerInput.actions["Submit"].IsPressed();

        if (!leftClickPress)
        {
            if(Time.time >= pausingDelayTime + pausingDelayDuration)
                isPausingDelay = false;
        }
    }

    /// <summary>
    /// Only acts during a puzzle while interaction is locked. It unlocks on the first frame with
    /// left, right and middle mouse buttons and Submit, X and Y all released, so a press that was
    /// already held when the puzzle started does not reach the grid.
    /// </summary>
    void UpdateCanInteractWithPuzzle()
    {
        if (canInteractWithPuzzle || !isInPuzzle)
            return;

        bool leftClickPress = (Mouse.current != null && Mouse.current.leftButton.isPressed) || playerInput.actions["Submit"].IsPressed();
        bool rightClickPress = (Mouse.current != null && Mouse.current.rightButton.isPressed) || playerInput.actions["X"].IsPressed();
        bool middleClickPress = (Mouse.current != null && Mouse.current.middleButton.isPressed) || playerInput.actions["Y"].IsPressed();

        if (!leftClickPress && !rightClickPress && !middleClickPress)
        {
            canInteractWithPuzzle = true;
        }
    }

    public bool GetCanInteractWithPuzzle()
    {
        return canInteractWithPuzzle;
    }

    public int GetArtifactCountByName(string artifactName)
    {
        if (artifactCountDictionary.ContainsKey(artifactName))
            return artifactCountDictionary[artifactName];

        return 0;
    }

    public bool GetTutorialBool()
    {
        return tutorialBool;
    }

    /// <summary>
    /// Splits on '|' and replaces each GOLD, HP or TIME marker part with an empty string. The part
    /// after the marker is parsed as an integer and formatted, then all parts are joined. Example:
    /// "Gain |GOLD|25| now" becomes "Gain 25 &lt;sprite name="MoneySymbol"&gt; now". TIME 125
    /// becomes "2 " + minutes label + " 5" + seconds label. Text without '|' is returned unchanged.
    /// A marker must match the whole part exactly, must not be the last part, and must be followed
    /// by an integer.
    /// </summary>
    public static string ConvertAmountString(string description, LocalizedString ID_HP, LocalizedString ID_Minutes, LocalizedString ID_Seconds)
    {
        string[] descriptionParts = description.Split('|');

        if (descriptionParts.Length > 1)
        {
            for (int i = 0; i < descriptionParts.Length; i++)
            {
                switch (descriptionParts[i])
                {
                    case "GOLD":
                        descriptionParts[i] = "";
                        InventoryDock inventoryDock = FindFirstObjectByType<InventoryDock>();
                        int amount = int.Parse(descriptionParts[i + 1]);
                        descriptionParts[i + 1] = amount + " <sprite name=\"MoneySymbol\">";
                        break;
                    case "HP":
                        descriptionParts[i] = "";
                        HPDock hpDock = FindFirstObjectByType<HPDock>();
                        int amountHP = int.Parse(descriptionParts[i + 1]);
                        descriptionParts[i + 1] = amountHP + " " + ID_HP.GetLocalizedString();
                        break;
                    case "TIME":
                        descriptionParts[i] = "";
                        TimeDock timeDock = FindFirstObjectByType<TimeDock>();
                        int amountTime = int.Parse(descriptionParts[i + 1]);
                        descriptionParts[i + 1] = amountTime / 60 + " " + ID_Minutes.GetLocalizedString() + " " + amountTime % 60 + ID_Seconds.GetLocalizedString();
                        break;
                }
            }
        }

        string parsedString = "";
        foreach (string s in descriptionParts)
        {
            parsedString += s;
        }

        return parsedString;
    }

    /// <summary>
    /// Works like ConvertAmountString, but also asks the matching dock for the artifact-adjusted
    /// amount. When that differs, the adjusted amount is shown first and the original follows
    /// struck through. Non-breaking spaces keep the struck text on one line. partIndex 0 returns
    /// only the effective amount and partIndex 1 only the struck original, or an empty string when
    /// nothing changed. Example: GOLD 20 adjusted to 30 gives "30 sprite  &lt;s&gt;20
    /// sprite&lt;/s&gt;" by default, "30 sprite" for 0 and "&lt;s&gt;20 sprite&lt;/s&gt;" for 1.
    /// </summary>
    public string ConvertAmountStringWithArtifact(string description, int partIndex = -1)
    {
        string[] descriptionParts = description.Split('|');

        if (descriptionParts.Length > 1)
        {
            for (int i = 0; i < descriptionParts.Length; i++)
            {
                switch (descriptionParts[i])
                {
                    case "GOLD":
                        descriptionParts[i] = "";
                        InventoryDock inventoryDock = FindFirstObjectByType<InventoryDock>();
                        int amount = int.Parse(descriptionParts[i + 1]);
                        int AmountWithArtifact = inventoryDock.AmountWithArtifact(amount, true);
                        descriptionParts[i + 1] = amount + " <sprite name=\"MoneySymbol\">";
                        if (amount != AmountWithArtifact)
                            descriptionParts[i + 1] = AmountWithArtifact + " <sprite name=\"MoneySymbol\">" + "  " + $"<s>{amount + "\u00a0<sprite name=\"MoneySymbol\">"}</s>";

                        if (partIndex == 0)
                        {
                            descriptionParts[i + 1] = (amount != AmountWithArtifact) ? AmountWithArtifact + " <sprite name=\"MoneySymbol\">" : amount + " <sprite name=\"MoneySymbol\">";
                        }

                        if (partIndex == 1)
                        {
                            descriptionParts[i + 1] = (amount != AmountWithArtifact) ? $"<s>{amount + "\u00a0<sprite name=\"MoneySymbol\">"}</s>" : "";
                        }
                        break;
                    case "HP":
                        descriptionParts[i] = "";
                        HPDock hpDock = FindFirstObjectByType<HPDock>();
                        int amountHP = int.Parse(descriptionParts[i + 1]);
                        int AmountHPWithArtifact = hpDock.AmountWithArtifact(amountHP, true);
                        descriptionParts[i + 1] = amountHP + " " + ID_HP.GetLocalizedString();
                        if (amountHP != AmountHPWithArtifact)
                            descriptionParts[i + 1] = AmountHPWithArtifact + " " + ID_HP.GetLocalizedString()
                                + " " + $"<s>{amountHP + "\u00a0" + ID_HP.GetLocalizedString()}</s>";

                        if (partIndex == 0)
                        {
                            descriptionParts[i+1] = (amountHP != AmountHPWithArtifact) ? AmountHPWithArtifact.ToString() : amountHP.ToString();
                            descriptionParts[i + 1] += " " + ID_HP.GetLocalizedString();
                        }

                        if (partIndex == 1)
                            descriptionParts[i + 1] = (amountHP != AmountHPWithArtifact) ? $"<s>{amountHP + "\u00a0" + ID_HP.GetLocalizedString()}</s>" : "";
                        break;
                    case "TIME":
                        descriptionParts[i] = "";
                        TimeDock timeDock = FindFirstObjectByType<TimeDock>();
                        int amountTime = int.Parse(descriptionParts[i + 1]);
                        int AmountTimeWithArtifact = timeDock.AmountWithArtifact(amountTime, true);
                        descriptionParts[i + 1] = amountTime / 60 + " "
                            + ID_Minutes.GetLocalizedString() + " " + amountTime % 60
                            + ID_Seconds.GetLocalizedString();
                        if (amountTime != AmountTimeWithArtifact)
                            descriptionParts[i + 1] = AmountTimeWithArtifact / 60 + " "
                            + ID_Minutes.GetLocalizedString() + " " + AmountTimeWithArtifact % 60
                            + ID_Seconds.GetLocalizedString() + " "
                            + $"<s>{amountTime / 60 + "\u00a0" + ID_Minutes.GetLocalizedString() + "\u00a0" + amountTime % 60 + "\u00a0" + ID_Seconds.GetLocalizedString()}</s>";

                        if (partIndex == 0)
                        {
                            descriptionParts[i + 1] = (amountTime != AmountTimeWithArtifact) ? AmountTimeWithArtifact / 60 + " "
                            + ID_Minutes.GetLocalizedString() + " " + AmountTimeWithArtifact % 60
                            + ID_Seconds.GetLocalizedString() : amountTime / 60 + " "
                            + ID_Minutes.GetLocalizedString() + " " + amountTime % 60
                            + ID_Seconds.GetLocalizedString();
                        }
                        if (partIndex == 1)
                        {
                            descriptionParts[i + 1] = (amountTime != AmountTimeWithArtifact) ? $"<s>{amountTime / 60 + "\u00a0" + ID_Minutes.GetLocalizedString() + "\u00a0" + amountTime % 60 + "\u00a0" + ID_Seconds.GetLocalizedString()}</s>" : "";
                        }
                        break;
                }
            }
        }


        string parsedString = "";
        foreach (string s in descriptionParts)
        {
            parsedString += s;
        }
        return parsedString;
    }

    /// <summary>
    /// While a drag is active, pressing any button other than the one that started it cancels the
    /// drag. Left drags cancel on right, middle or X, Y; right drags on left, middle or Submit, Y;
    /// mark drags on left, right or Submit, X.
    /// </summary>
    void CancelSelectionUpdate()
    {
        if (firstSelected != null)
        {
            bool leftClick = (Mouse.current != null && Mouse.current.leftButton.isPressed) || playerInput.actions["Submit"].IsPressed();
            bool rightClick = (Mouse.current != null && Mouse.current.rightButton.isPressed) || playerInput.actions["X"].IsPressed();
            bool middleClick = (Mouse.current != null && Mouse.current.middleButton.isPressed) || playerInput.actions["Y"].IsPressed();
            
            //Left_Add, Right_Add, Left_Remove, Right_Remove, Mark_Add, Mark_Remove, Null };
            bool cancelBool = false;
            if (middleClick || rightClick)
            {
                if (selectType == SelectType.Left_Add || selectType == SelectType.Left_Remove)
                {
                    cancelBool = true;
                }
            }

            if (leftClick || middleClick)
            {
                if (selectType == SelectType.Right_Add || selectType == SelectType.Right_Remove)
                {
                    cancelBool = true;
                }
            }

            if (leftClick || rightClick)
            {
                if (selectType == SelectType.Mark_Add || selectType == SelectType.Mark_Remove)
                {
                    cancelBool = true;
                }
            }
            if (cancelBool)
            {
                cancelClicked = true;
                ResetSelection();
            }
        }

        // cancelClicked is cleared only once every button is up, so releasing just the cancelling
        // button while the drag button is still held keeps it set.
        if (cancelClicked)
        {
            bool leftClick = (Mouse.current != null && Mouse.current.leftButton.isPressed) || playerInput.actions["Submit"].IsPressed();
            bool rightClick = (Mouse.current != null && Mouse.current.rightButton.isPressed) || playerInput.actions["X"].IsPressed();
            bool middleClick = (Mouse.current != null && Mouse.current.middleButton.isPressed) || playerInput.actions["Y"].IsPressed();

            if (!middleClick && !rightClick && !leftClick)
                cancelClicked = false;
        }
    }
    /// <summary>
    /// Clears the cancel hint, both drag ends and the select type, then sets the "selected"
    /// animator flag to false on every grid tile.
    /// </summary>
    public void ResetSelection()
    {
        SetCancelControl(false);
        firstSelected = null;
        lastSelected = null;
        selectType = SelectType.Null;

        foreach (TilePicross button in tableauUi.casesList)
        {
            button.GetAnimator().SetBool("selected", false);
        }
    }

    public bool GetCancelClicked()
    {
        return cancelClicked;
    }

    public PlayerInput GetPlayerInput()
    {
        return playerInput;
    }

    public void SetGameEnd()
    {
        isGameEnd = true;
    }

    public bool IsGameEnd()
    {
        return isGameEnd;
    }

    /// <summary>
    /// Counts the '1' characters in the solution and in the current tableau and subtracts them.
    /// Positions are not compared. Example: 12 solution cells with 9 filled gives 3.
    /// </summary>
    public int CasesToFillNumber()
    {
        int totalNumber = TotalCasesNumber();

        int filledNumber = 0;
        string currentStateString = currentTableau.ContentString();
        for (int i = 0; i < currentStateString.Length; i++)
        {
            if (currentStateString[i] == '1')
            {
                filledNumber += 1;
            }
        }

        return totalNumber - filledNumber;
    }

    /// <summary>
    /// Reads the string cached by StartPuzzle, so it only has a value after a puzzle has been
    /// started.
    /// </summary>
    public int TotalCasesNumber()
    {
        int totalNumber = 0;
        string solutionString = solutionTableauString;
        for (int i = 0; i < solutionString.Length; i++)
        {
            if (solutionString[i] == '1')
            {
                totalNumber += 1;
            }
        }
        return totalNumber;
    }

    public Texture2D GetPicrossPNG()
    {
        return picrossImage;
    }

    public int GetPicrossPNGDifficulty()
    {
        return puzzleFileManager.DetermineDifficulty(picrossImage);
    }

    /// <summary>
    /// Clears artifacts, items and gold from the tutorial and sets the time multiplier back to 1.
    /// It recomputes class HP and time the same way LoadClass does. HP is then refilled by baseHP
    /// on top of setting the base, and class artifacts and items are granted, which LoadClass
    /// skipped on floor 0.
    /// </summary>
    public void ResetAfterTutorial()
    {
        artifactManager.ResetArtifacts();
        inventoryDock.ResetItems();
        inventoryDock.ResetGold();
        timeDock.SetTimeMultiplicator(1);
        defeatStats.SetStartTime();

        int baseHP = classSO.GetBaseHP().x;
        for (int i = 0; i < classSO.GetLevel(); i++)
        {
            if (classSO.levelRewards[i].levelRewardType == ClassSO.LevelRewardType.HP)
                baseHP += classSO.levelRewards[i].amount;
        }
        hpDock.SetBaseHP(new Vector2Int(baseHP, baseHP));
        hpDock.AddHP(baseHP, false);

        int baseTime = classSO.GetBaseTime();
        for (int i = 0; i < classSO.GetLevel(); i++)
        {
            if (classSO.levelRewards[i].levelRewardType == ClassSO.LevelRewardType.Time)
                baseTime += classSO.levelRewards[i].amount;
        }
        timeDock.SetBaseTime(baseTime);

        LoadClassArtifactsItems();
    }

    /// <summary>
    /// XP added = round(amount × difficulty xpGainPorcent / 100 × Banner factor), where Banner adds
    /// its value as a percent. Example: 80 XP at 100 percent difficulty gain with a 25 percent
    /// Banner gives 80 × 1 × 1.25 = 100. Mathf.RoundToInt rounds .5 to the nearest even number. The
    /// Banner VFX plays on every call.
    /// </summary>
    public void AddXPToGive(int amount)
    {
        float bannerBonusPorcent = 1;
        if(artifactManager.GetArtifactWithSO(ASO_Banner) != null)
        {
            bannerBonusPorcent += artifactManager.GetArtifactWithSO(ASO_Banner).GetFloatValue(false) / 100;
            artifactManager.GetArtifactWithSO(ASO_Banner).UseVFXEffect();
        }

        xpToGive += Mathf.RoundToInt(amount * difficultyManager.GetDifficultyLevel().xpGainPorcent / 100f * bannerBonusPorcent);
    }

    /// <summary>
    /// In tutorial mode, on floor 0 and at map row 0, the tutorial's first puzzle is used.
    /// Otherwise a random puzzle of the given difficulty is used, unless the debug override image
    /// is set, in which case that image is used and an error is logged.
    /// </summary>
    public void SelectPicrossPNG(int difficulty)
    {
        if(GetTutorialBool() && floorDock.GetFloor() == 0 && nodeMap.GetLastSelectedNode().mapPos.y == 0)
        {
            picrossImage = tutorialManager.GetFirstPuzzle();
        }
        else
        {
            if (debugOverridePicrossImage == null)
            {
                picrossImage = puzzleFileManager.GetRandomPuzzle(difficulty);
            }
            else
            {
                Debug.LogError("ATTENTION : Debug Image Override Active");

                picrossImage = debugOverridePicrossImage;
            }
        }
    }

    public void SetHasPlayerInteractWithGridThisPuzzle()
    {
        hasPlayerInteractWithGridThisPuzzle = true;
    }

    /// <summary>
    /// The solution is built first because its dimensions size the current tableau and the UI grid.
    /// Hints are set by a coroutine after the grid exists. The grid is locked until all buttons are
    /// released. Timer, start time and mistake count are reset only outside the boss dock.
    /// </summary>
    public void StartPuzzle()
    {
        voidWormUse = 0;
        hasPlayerInteractWithGridThisPuzzle = false;

        isWithoutCrossAndMark = true;

        solutionTableau.ConvertImageToPicross(picrossImage);
        solutionTableauString = solutionTableau.ContentString();
        Vector2Int dim = solutionTableau.GetDimensions();
        currentTableau.SetTableauSize(dim.x, dim.y);

        tableauUi.CreateTableauUI(currentTableau);
        StartCoroutine(tableauUi.SetIndices(solutionTableau));
        isInPuzzle = true;
        canInteractWithPuzzle = false;

        // CorrodedDagger rolls once for each of the four corner tiles. Random.Range(0, 101) gives
        // 0 to 100, so a value of 25 succeeds on 0 to 24, which is 25 chances in 101. A winning
        // corner i is filled after i × 0.5 seconds, whether or not earlier corners won.
        Artifact artifact = artifactManager.GetArtifactWithSO(ASO_CorrodedDagger);
        if (artifact != null)
        {
            float artifactPorcent = artifact.GetFloatValue(false);
            TilePicross[] cornerTileArray = tableauUi.GetCornerTiles();
            for (int i = 0; i < 4; i++)
            {
                if (Random.Range(0, 101) < artifactPorcent)
                {
                    artifact.UseVFXEffect();
                    cornerTileArray[i].Invoke("Fill", i * 0.5f);
                }
            }
        }

        if (!bossDock.IsBossDockActive())
        {
            unlockPopupManager.SetCanShow(false);

            puzzleControlsHelp.ExitDock(true);

            timeDock.StartTimeDock();
            startPuzzleTime = Time.time;
            mistakeCount = 0;
        }
    }

    public TableauUIManager GetTableauUI()
    {
        return tableauUi;
    }

    public TableauClass GetSolutionTableau()
    {
        return solutionTableau;
    }

    public Vector2Int GetDimensions()
    {
        return solutionTableau.GetDimensions();
    }

    /// <summary>
    /// Called after every SetCase, so completion is found on the placement that makes the current
    /// content string equal the solution string. Completion gives 50 + difficulty × 15 XP;
    /// difficulty 2 gives 80. It updates achievements and stats and applies end-of-puzzle
    /// artifacts. Outside the boss it then opens rewards and stops the timer; in the boss dock it
    /// ends the boss picross.
    /// </summary>
    private void CheckIfEnd()
    {
        if (currentTableau.ContentString() == solutionTableauString)
        {
            isInPuzzle = false;

            int difficulty = GetPicrossPNGDifficulty();
            int xpAmount = 50 + difficulty * 15;
            AddXPToGive(xpAmount);

            if (!hasPlayerInteractWithGridThisPuzzle)
                SteamStatsManager.Instance.UnlockAchievement("ACH_CompletePuzzleWithoutIntervening");

            if (timeDock.GetTimeRemaining() <= 0)
                SteamStatsManager.Instance.AddStat("NO_TIME_LEFT_NONOGRAM_COMPLETED", 1, false);

            SteamStatsManager.Instance.AddStat("NONOGRAM_COMPLETED", 1, true);

            globalStatsSO.stats.completedPuzzleCount++;
            if (mistakeCount == 0)
                globalStatsSO.stats.perfectPuzzleCount++;
            globalStatsSO.CheckAllUnlockConditions(true);

            Artifact bloodMirror = artifactManager.GetArtifactWithSO(ASO_BloodMirror);
            if (bloodMirror != null)
            {
                Vector2Int HP = hpDock.GetHP();

                // BloodMirror triggers at 15 percent HP or less; for example 3 of 20 HP is exactly
                // 0.15 and qualifies.
                if ((float)HP.x / HP.y <= 0.15f)
                {
                    bloodMirror.UseVFXEffect();
                    int amount = Mathf.FloorToInt(bloodMirror.GetFloatValue(false));
                    timeDock.AddTime(amount);
                }
            }

            Artifact ringOfBlood = artifactManager.GetArtifactWithSO(ASO_RingOfBlood);
            if (ringOfBlood != null)
            {
                ringOfBlood.UseVFXEffect();
                int amount = Mathf.FloorToInt(ringOfBlood.GetFloatValue(false));
                hpDock.AddHP(amount, false);
            }

            // EyePatch adds time only when isWithoutCrossAndMark is still true from StartPuzzle.
            Artifact eyePatch = artifactManager.GetArtifactWithSO(ASO_EyePatch);
            if (eyePatch != null && isWithoutCrossAndMark)
            {
                eyePatch.UseVFXEffect();
                int amount = Mathf.FloorToInt(eyePatch.GetFloatValue(false));
                timeDock.AddTime(amount);
            }

            // TimeCrescent lowers the time multiplier by its value after a puzzle with no
            // mistakes.
            Artifact timeCrescent = artifactManager.GetArtifactWithSO(ASO_TimeCrescent);
            if (timeCrescent != null 
                && mistakeCount == 0)
            {
                timeCrescent.UseVFXEffect();
                timeDock.AddTimeMultiplicator(-timeCrescent.GetFloatValue(false));
            }

            if (!bossDock.IsBossDockActive())
            {
                puzzleControlsHelp.ExitDock(false);

                sceneTransition.MoveIn(sceneTransition.rewardsRoot);
                rewardsManager.SetRewards(nodeMap.GetLastSelectedNode(), picrossImage, false, Mathf.FloorToInt(Time.time - startPuzzleTime), mistakeCount);
                timeDock.StopTimeDock();
                unlockPopupManager.SetCanShow(true);

                // The grid is cleared after the transition's move duration, once it has moved off
                // screen.
                tableauUi.Invoke("ClearTableauUI", sceneTransition.GetMoveDuration());
                defeatStats.AddDefeatPuzzleWithTime(nodeMap.GetLastSelectedNode().mapNodeSO);
            }
            else
            {
                // In a boss fight the defeat record uses a puzzle node chosen by difficulty
                // instead of the last selected map node.
                defeatStats.AddDefeatPuzzleWithTime(nodeMap.GetPuzzleMNSOWithDifficulty(difficulty));

                bossDock.PicrossEnd();
            }
            sceneTransition.MoveOut(transform.root);
        }
    }

    public int GetMistakeCount()
    {
        return mistakeCount;
    }

    /// <summary>
    /// Marks up to amount distinct random tiles from the hunt candidate list; if there are fewer
    /// candidates, only those are marked.
    /// </summary>
    public void HuntXRandomCell(int amount)
    {
        List<TilePicross> TilesToPretarget = tableauUi.GetHuntCasesList(false);

        for (int i = 0; i < amount; i++)
        {
            if (TilesToPretarget.Count > 0)
            {
                int randomHuntTileIndex = Random.Range(0, TilesToPretarget.Count);
                TilesToPretarget[randomHuntTileIndex].SetHuntTile(true);
                TilesToPretarget.RemoveAt(randomHuntTileIndex);
            }
        }
    }

    /// <summary>
    /// Every write is followed by a completion check.
    /// </summary>
    public void SetCase(int x, int y, bool value)
    {
        currentTableau.SetCase(x, y, value);
        CheckIfEnd();
    }

    public bool GetCase(int x, int y)
    {
        return currentTableau.GetCase(x, y);
    }

    /// <summary>
    /// Returns a negative HP change: difficulty errorDamage 2 gives -2, doubled to -4 while
    /// BloodAxe is owned.
    /// </summary>
    public int GetErrorHPAmount(int difficulty)
    {
        int hpAmount = 0;

        hpAmount = -difficultyManager.GetDifficultyLevel().errorDamage;

        if (artifactManager.GetArtifactWithSO(ASO_BloodAxe) != null)
            hpAmount *= 2;

        return hpAmount;
    }

    public void SetIsInPuzzle(bool active)
    {
        isInPuzzle = active;
    }

    public bool IsInPuzzle()
    {
        return isInPuzzle;
    }

    /// <summary>
    /// Rolls BloodAxe, updates error counters, counts the mistake and removes gold from the tile.
    /// It applies any boss-specific penalty, flags the tile's error animation, then charges the
    /// regular penalty unless a dodge is pending. BloodAxe uses Random.Range(0, 100), which gives 0
    /// to 99, with &lt;=, so a chance of 10 succeeds on 11 of 100 rolls and fills the eight
    /// neighbours.
    /// </summary>
    public void ErreurPose(TilePicross tile, bool correctBool)
    {
        Artifact voidWormArtifact = artifactManager.GetArtifactWithSO(ASO_VoidWorm);
        int hpAmount = GetErrorHPAmount(-1);

        Artifact bloodAxe = artifactManager.GetArtifactWithSO(ASO_BloodAxe);
        if(bloodAxe != null)
        {
            int chance = Mathf.RoundToInt(bloodAxe.GetFloatValue(false));

            if(Random.Range(0, 100) <= chance)
            {
                bloodAxe.UseVFXEffect();
                FillAroundTile(tile.GetListPos(), "Blood");
            }
        }

        IncrementErrorArtifactCount(1, tile);

        mistakeCount++;

        // A gold tile loses its gold state when it is the tile that was wrong.
        if (tile.IsGold())
        {
            tile.SetGoldTile(false);
        }

        int colIndex = tile.GetListPos().x;
        int lineIndex = tile.GetListPos().y;

        //Boss Error

        if (bossDock.IsBossDockActive() && !dodgeNextError)
        {
            // Crow takes a quarter of current money as an extra cost, rounded by Mathf.RoundToInt;
            // 40 gold costs 10.
            if (bossDock.GetCurrentBossNode() == bossDock.MNSO_Crow)
            {
                inventoryDock.AddMoney(-Mathf.RoundToInt(inventoryDock.GetMoney() * 0.25f), true, false);
            }
            else if (bossDock.GetCurrentBossNode() == bossDock.MNSO_Balance)
            {
                // Balance adds a second penalty on top of the regular one below, with the same
                // VoidWorm-or-HP choice.
                if (voidWormArtifact != null && inventoryDock.GetMoney() >= 0 && voidWormUse < 2)
                {
                    float voidWormArtifactPorcent = voidWormArtifact.GetFloatValue(false);
                    inventoryDock.AddMoney(Mathf.Min(Mathf.RoundToInt(-inventoryDock.GetMoney() * voidWormArtifactPorcent / 100), -1), true, false);
                }
                else
                {
                    hpDock.AddHP(hpAmount, false);
                }
            }
        }

        // casesList is stored row by row: index = row × width + column, so with width 10 tile (3,
        // 2) is index 23.
        tableauUi.casesList[lineIndex * GetDimensions().x + colIndex].GetComponent<Animator>().SetBool("error", true);

        if (!dodgeNextError)
        {
            // VoidWorm pays with gold instead of HP while money is at least 0, for up to two
            // errors per puzzle. The cost is min(round(-money × percent / 100), -1), so it is at
            // least 1. Example: 50 gold at 20 percent costs 10, and 3 gold costs 1. At 0 gold it
            // still costs 1, which leaves money at -1 and stops further VoidWorm use.
            if (voidWormArtifact != null && inventoryDock.GetMoney() >= 0 && voidWormUse < 2)
            {
                voidWormUse++;
                float voidWormArtifactPorcent = voidWormArtifact.GetFloatValue(false);
                voidWormArtifact.UseVFXEffect();

                inventoryDock.AddMoney(Mathf.Min(Mathf.RoundToInt(-inventoryDock.GetMoney() * voidWormArtifactPorcent / 100), -1), true, false);
            }
            else
            {
                hpDock.AddHP(hpAmount, false);
            }
        }
        // A pending dodge is consumed by this error whether or not it was used.
        dodgeNextError = false;

        StartCoroutine(RemoveErrorAnim(tableauUi.casesList[lineIndex * GetDimensions().x + colIndex].GetComponent<Animator>()));
    }

    public float GetItemErrorShakeForce()
    {
        return itemErrorShakeForce;
    }

    public float GetItemErrorShakeLength()
    {
        return itemErrorShakeLength;
    }

    public void ErrorShakeCamera()
    {
        StartCoroutine(ShakeCameraCoroutine());
    }

    /// <summary>
    /// Shakes the main camera with errorShakeForce for errorShakeLength seconds at frequency 10,
    /// keeping isShaking true for that time.
    /// </summary>
    private IEnumerator ShakeCameraCoroutine()
    {
        preShakeCameraPos = Camera.main.transform.position;
        preShakeCameraRot = Camera.main.transform.rotation;

        isShaking = true;

        PrimeTween.Tween.ShakeCamera(Camera.main, errorShakeForce, errorShakeLength, 10);

        yield return new WaitForSeconds(errorShakeLength);

        isShaking = false;
    }

    /// <summary>
    /// Loops over a copy of the obtained list, because count events fired inside
    /// IncrementArtifactCount could change the list, and changing a List during foreach throws.
    /// FillCell and FillCellWithoutError artifacts count both blocks and crosses, while FillBlock
    /// counts only blocks.
    /// </summary>
    public void IncrementFillBlockArtifactCount(int amount, TilePicross tile)
    {
        foreach (Artifact artifact in artifactManager.GetArtifactObtainedList().ToArray())
        {
            ArtifactSO artifactSO = artifact.GetArtifactSO();
            if (artifactSO.GetNeedArtifactCount())
            {
                switch (artifactSO.GetArtifactCountType())
                {
                    case ArtifactSO.ArtifactCountType.FillBlock:
                    case ArtifactSO.ArtifactCountType.FillCell:
                    case ArtifactSO.ArtifactCountType.FillCellWithoutError:
                        IncrementArtifactCount(amount, artifactSO, tile);
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Same pattern for crosses. FillCross counts only crosses; the two FillCell types count here
    /// as well.
    /// </summary>
    public void IncrementFillCrossArtifactCount(int amount, TilePicross tile)
    {
        foreach (Artifact artifact in artifactManager.GetArtifactObtainedList().ToArray())
        {
            ArtifactSO artifactSO = artifact.GetArtifactSO();
            if (artifactSO.GetNeedArtifactCount())
            {
                switch (artifactSO.GetArtifactCountType())
                {
                    case ArtifactSO.ArtifactCountType.FillCross:
                    case ArtifactSO.ArtifactCountType.FillCell:
                    case ArtifactSO.ArtifactCountType.FillCellWithoutError:
                        {
                            IncrementArtifactCount(amount, artifactSO, tile);
                            break;
                        }
                }
            }
        }
    }

    /// <summary>
    /// Each error adds to Error counters and sets FillCellWithoutError counters back to zero, so
    /// those need an unbroken run of correct fills.
    /// </summary>
    public void IncrementErrorArtifactCount(int amount, TilePicross tile)
    {
        foreach (Artifact artifact in artifactManager.GetArtifactObtainedList().ToArray())
        {
            ArtifactSO artifactSO = artifact.GetArtifactSO();
            if (artifactSO.GetNeedArtifactCount())
            {
                switch (artifactSO.GetArtifactCountType())
                {
                    case ArtifactSO.ArtifactCountType.Error:
                        IncrementArtifactCount(amount, artifactSO, tile);
                        break;
                    case ArtifactSO.ArtifactCountType.FillCellWithoutError:
                        ResetArtifactCount(artifactSO);
                        break;
                }
            }
        }
    }

    /// <summary>
    /// The counters below have no source tile, so no link VFX is spawned and lastIncrementTile
    /// becomes null.
    /// </summary>
    public void IncrementBoussoleTimeArtifactCount(int amount)
    {
        foreach (Artifact artifact in artifactManager.GetArtifactObtainedList().ToArray())
        {
            ArtifactSO artifactSO = artifact.GetArtifactSO();
            if (artifactSO.GetNeedArtifactCount())
            {
                switch (artifactSO.GetArtifactCountType())
                {
                    case ArtifactSO.ArtifactCountType.BoussoleTime:
                        IncrementArtifactCount(amount, artifactSO);
                        break;
                }
            }
        }
    }

    public void IncrementGainGoldArtifactCount(int amount)
    {
        foreach (Artifact artifact in artifactManager.GetArtifactObtainedList().ToArray())
        {
            ArtifactSO artifactSO = artifact.GetArtifactSO();
            if (artifactSO.GetNeedArtifactCount())
            {
                switch (artifactSO.GetArtifactCountType())
                {
                    case ArtifactSO.ArtifactCountType.GoldGain:
                        IncrementArtifactCount(amount, artifactSO);
                        break;
                }
            }
        }
    }

    public void IncrementHPLoseArtifactCount(int amount)
    {
        foreach (Artifact artifact in artifactManager.GetArtifactObtainedList().ToArray())
        {
            ArtifactSO artifactSO = artifact.GetArtifactSO();
            if (artifactSO.GetNeedArtifactCount())
            {
                switch (artifactSO.GetArtifactCountType())
                {
                    case ArtifactSO.ArtifactCountType.HPLose:
                        IncrementArtifactCount(amount, artifactSO);
                        break;
                }
            }
        }
    }

    public void IncrementFillGoldCellArtifactCount(int amount, TilePicross tile)
    {
        foreach (Artifact artifact in artifactManager.GetArtifactObtainedList().ToArray())
        {
            ArtifactSO artifactSO = artifact.GetArtifactSO();
            if (artifactSO.GetNeedArtifactCount())
            {
                switch (artifactSO.GetArtifactCountType())
                {
                    case ArtifactSO.ArtifactCountType.CollectingGoldCell:
                        IncrementArtifactCount(amount, artifactSO, tile);
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Does nothing for an artifact that is not owned, for a boss-only counter outside an active
    /// undefeated boss, or for an artifact with no counter object or in cooldown. The threshold is
    /// the fixed maximum or the floor of the artifact's count value, clamped to at least 1.
    /// Example: count 4, add 3, max 5 gives 7, so the event fires, 2 is carried over and cooldown
    /// starts.
    /// </summary>
    void IncrementArtifactCount(int amount, ArtifactSO artifactSO, TilePicross tile = null)
    {
        Artifact artifact = artifactManager.GetArtifactWithSO(artifactSO);

        if (artifact != null)
        {
            if (artifactSO.GetArtifactCountInBossOnly())
            {
                if (!bossDock.IsBossDockActive() || bossDock.IsDefeated())
                    return;
            }

            ArtifactCount artifactCountObject = artifact.GetArtifactCount();
            if (artifactCountObject == null || artifact.IsInCooldown())
                return;

            bool hasFixedCountMax = artifactSO.HasFixedCountMax();

            lastIncrementTile = tile;

            if (artifactCountDictionary.ContainsKey(artifactSO.name))
            {
                artifactCountDictionary[artifactSO.name] += amount;
            }
            else
            {
                artifactCountDictionary.Add(artifactSO.name, amount);
            }

            if (tile != null)
                CreateVFXLinkArtifactCount(tile.transform.position, artifactCountObject);

            artifactCountObject.UpdateCount();

            int countMax = (hasFixedCountMax) ? artifactSO.GetFixedCountMax() : Mathf.FloorToInt(artifact.GetFloatValue(true));
            countMax = (countMax < 1) ? 1 : countMax;
            if (artifactCountDictionary[artifactSO.name] >= countMax)
            {
                artifactManager.CallArtifactCountEvent(artifactSO);
                artifact.UseVFXEffect();
                artifactCountDictionary[artifactSO.name] = (artifactCountDictionary[artifactSO.name] - countMax);
                artifactCountObject.UpdateCount();
                artifact.StartCooldown();
                PrimeTween.Tween.Rotation(artifactCountObject.transform, Quaternion.Euler(Vector3.zero), Quaternion.Euler(new Vector3(0, 0, 360)), 1f, PrimeTween.Ease.InElastic);

                // If the carried-over count still reaches the threshold, a zero-amount call checks
                // again. That call returns early if the artifact is now in cooldown.
                if (artifactCountDictionary[artifactSO.name] >= countMax)
                    IncrementArtifactCount(0, artifactSO);
            }
        }
    }

    /// <summary>
    /// Skipped for artifacts in cooldown, so a reset does not happen while a triggered artifact
    /// cools down.
    /// </summary>
    void ResetArtifactCount(ArtifactSO artifactSO)
    {
        Artifact artifact = artifactManager.GetArtifactWithSO(artifactSO);

        if (artifact != null)
        {
            ArtifactCount artifactCountObject = artifact.GetArtifactCount();
            if (artifactCountObject == null || artifact.IsInCooldown())
                return;

            artifactCountDictionary[artifactSO.name] = 0;
            artifactCountObject.UpdateCount();
        }
    }

    /// <summary>
    /// SifArrows only plays its VFX here; the bow fills one random unresolved cell.
    /// </summary>
    public void OnSifBowCountAction()
    {
        if (artifactManager.GetArtifactWithSO(ASO_SifArrows) != null)
            artifactManager.GetArtifactWithSO(ASO_SifArrows).UseVFXEffect();

        SoundManager.Instance.PlaySound2D("SifBow_Hit");
        artifactManager.GetArtifactWithSO(ASO_SifBow).UseVFXEffect();
        FillXRandomCell(1, "SifBow");
    }

    public void OnCrystalOrbCountAction()
    {
        SoundManager.Instance.PlaySound2D("Crystal_Hit");
        artifactManager.GetArtifactWithSO(ASO_CrystalOrb).UseVFXEffect();
        FillXRandomCross(1, "CrystalOrb");
    }

    public void OnHuGauntletCountAction()
    {
        artifactManager.GetArtifactWithSO(ASO_HuGauntlet).UseVFXEffect();
        SoundManager.Instance.PlaySound2D("Dodge");
        dodgeNextError = true;
    }

    /// <summary>
    /// Fills the neighbours of lastIncrementTile, the tile from the counter increment that led to
    /// this event, unless the wand is in cooldown.
    /// </summary>
    public void OnFireWandCountAction()
    {
        Artifact artifact = artifactManager.GetArtifactWithSO(ASO_FireWand);

        if (artifact != null)
        {
            if (artifact.IsInCooldown())
                return;

            artifact.UseVFXEffect();
            artifact.StartCooldown();

            FillAroundTile(lastIncrementTile.GetListPos(), "FireWand");
        }
    }

    /// <summary>
    /// Deals boss damage equal to the floor of the artifact value, and only while the boss dock is
    /// active and the boss is not defeated.
    /// </summary>
    public void OnStickCountAction()
    {
        Artifact artifact = artifactManager.GetArtifactWithSO(ASO_Stick);

        if (artifact != null)
        {
            if (!bossDock.IsBossDockActive() || bossDock.IsDefeated())
                return;
            artifact.UseVFXEffect();
            artifact.StartCooldown();

            bossDock.AddHP(-Mathf.FloorToInt(artifact.GetFloatValue(false)), false);
        }
    }

    /// <summary>
    /// Reveals round(value) × number of filled inventory cases random cells; a value of 2 with 3
    /// filled cases reveals 6.
    /// </summary>
    public void OnAntiqueBoxCountAction()
    {
        Artifact artifact = artifactManager.GetArtifactWithSO(ASO_AntiqueBox);
        artifact.UseVFXEffect();
        int amount = Mathf.RoundToInt(artifact.GetFloatValue(false)) * inventoryDock.GetCaseFilledAmount();
        FillXRandomCell(amount, "Crystal_Yellow");
    }

    public void OnGoldenFishingRodCountAction()
    {
        artifactManager.GetArtifactWithSO(ASO_GoldenFishingRod).UseVFXEffect();
        fishingRodManager.CatchFish(fishingRodManager.ISO_GoldenFish);
    }

    public void OnJackpotGoldNecklaceCountAction()
    {
        Artifact artifact = artifactManager.GetArtifactWithSO(ASO_JackpotGoldNecklace);
        artifact.UseVFXEffect();
        int amount = Mathf.RoundToInt(artifact.GetFloatValue(false));
        timeDock.AddTime(amount);
    }

    public void OnFriendshipNecklaceCountAction()
    {
        Artifact artifact = artifactManager.GetArtifactWithSO(ASO_FriendshipNecklace);
        artifact.UseVFXEffect();
        int amount = Mathf.RoundToInt(artifact.GetFloatValue(false));
        hpDock.AddHP(amount, false);
    }

    public void OnBloodyFishingRodCountAction()
    {
        artifactManager.GetArtifactWithSO(ASO_BloodyFishingRod).UseVFXEffect();
        fishingRodManager.CatchFish(fishingRodManager.ISO_BloodOctopus);
    }

    public void OnVampireHeartCountAction()
    {
        Artifact artifact = artifactManager.GetArtifactWithSO(ASO_VampireHeart);
        artifact.UseVFXEffect();
        int amount = Mathf.RoundToInt(artifact.GetFloatValue(false));
        FillXRandomCell(amount, "Blood");
    }

    public void OnCrownOfBloodCountAction()
    {
        Artifact artifact = artifactManager.GetArtifactWithSO(ASO_CrownOfBlood);
        artifact.UseVFXEffect();
        int amount = Mathf.RoundToInt(artifact.GetFloatValue(false));
        hpDock.AddHP(amount, false);
    }

    public void OnEsterNecklaceCountAction()
    {
        Artifact artifact = artifactManager.GetArtifactWithSO(ASO_EsterNecklace);
        artifact.UseVFXEffect();
        int amount = Mathf.RoundToInt(artifact.GetFloatValue(false));
        hpDock.AddHP(amount, false);
    }

    /// <summary>
    /// Damages the boss by the rounded artifact value through a negative HP change.
    /// </summary>
    public void OnHumanTargetCountAction()
    {
        Artifact artifact = artifactManager.GetArtifactWithSO(ASO_HumanTarget);
        artifact.UseVFXEffect();
        int amount = -Mathf.RoundToInt(artifact.GetFloatValue(false));
        bossDock.AddHP(amount, false);
    }

    /// <summary>
    /// Boss damage scales with filled inventory cases: a value of 4 with 3 filled cases deals 12.
    /// </summary>
    public void OnRustySwordCountAction()
    {
        Artifact artifact = artifactManager.GetArtifactWithSO(ASO_RustySword);
        artifact.UseVFXEffect();

        int amount = -Mathf.RoundToInt(artifact.GetFloatValue(false));

        int filledCaseCount = inventoryDock.GetCaseFilledAmount();
        amount *= filledCaseCount;
        bossDock.AddHP(amount, false);
    }

    /// <summary>
    /// Cell count is the floor of the bow's value plus the floor of GoldenArrows' value when owned;
    /// 2 and 1 reveal 3 cells.
    /// </summary>
    public void OnGoldenBowCountAction()
    {
        Artifact artifact = artifactManager.GetArtifactWithSO(ASO_GoldenBow);
        artifact.UseVFXEffect();

        int amount = Mathf.FloorToInt(artifact.GetFloatValue(false));

        Artifact goldenArrows = artifactManager.GetArtifactWithSO(ASO_GoldenArrows);
        if(goldenArrows != null)
        {
            goldenArrows.UseVFXEffect();
            amount += Mathf.FloorToInt(goldenArrows.GetFloatValue(false));
        }

        SoundManager.Instance.PlaySound2D("SifBow_Hit");
        FillXRandomCell(amount, "SifBow");
    }

    /// <summary>
    /// Random.Range(0f, 100f) with &lt;=, so the value works as a percent chance. On success the
    /// column through pos is revealed and cooldown starts.
    /// </summary>
    public void CrystalSpearCheck(Vector2Int pos)
    {
        Artifact artifact = artifactManager.GetArtifactWithSO(ASO_CrystalSpear);

        if (artifact != null)
        {
            if (artifact.IsInCooldown())
                return;

            float artifactValue = artifact.GetFloatValue(false);
            if (Random.Range(0f, 100f) <= artifactValue)
            {
                artifact.UseVFXEffect();
                artifact.StartCooldown();
                FillTileColumn(pos, "CrystalSpear");
            }
        }
    }

    public void SetIsWithoutCrossAndMark(bool active)
    {
        isWithoutCrossAndMark = active;
    }

    public bool IsWithoutCrossAndMark()
    {
        return isWithoutCrossAndMark;
    }

    /// <summary>
    /// Candidates are tiles that are neither blocked nor crossed. Each pick is revealed to its
    /// solution state, block if filled in the solution and cross otherwise, and is never picked
    /// twice. The ith pick is delayed i × 0.1 seconds so the reveals play in sequence.
    /// </summary>
    public void FillXRandomCell(int x, string targetName = "None")
    {
        List<TilePicross> TilesToPretarget = new List<TilePicross>();

        for (int i = 0; i < tableauUi.casesList.Count; i++)
        {
            TilePicross tile = tableauUi.casesList[i].GetComponent<TilePicross>();
            if (!tile.IsBlocked() && !tile.IsCrossed())
                TilesToPretarget.Add(tile);
        }

        for (int i = 0; i < x; i++)
        {
            if (TilesToPretarget.Count > 0)
            {
                int randomTileIndex = Random.Range(0, TilesToPretarget.Count);
                TilePicross tile = TilesToPretarget[randomTileIndex];

                if (solutionTableau.GetCase(tile.GetListPos().x, tile.GetListPos().y))
                {
                    tile.SetBlock(true, i * 0.1f);
                }
                else
                {
                    tile.SetCross(true, i * 0.1f);
                }

                switch (targetName)
                {
                    case "SifBow":
                        tile.Invoke(nameof(TilePicross.SetSifTarget), i * 0.1f);
                        break;
                    case "Crystal_Yellow":
                        tile.Invoke(nameof(TilePicross.TriggerCrystalYellow), i * 0.1f);
                        break;
                    case "Blood":
                        tile.Invoke(nameof(TilePicross.SetBloodTarget), i * 0.1f);
                        break;
                }

                TilesToPretarget.Remove(tile);
            }
        }
    }

    /// <summary>
    /// Candidates are uncrossed tiles that are empty in the solution, so every cross placed here is
    /// correct.
    /// </summary>
    public void FillXRandomCross(int x, string targetName = "None")
    {
        List<TilePicross> TilesToPretarget = new List<TilePicross>();

        for (int i = 0; i < tableauUi.casesList.Count; i++)
        {
            Vector2Int listPos = tableauUi.casesList[i].GetComponent<TilePicross>().GetListPos();
            if (!tableauUi.casesList[i].GetComponent<TilePicross>().IsCrossed()
                && !solutionTableau.GetCase(listPos.x, listPos.y))
                TilesToPretarget.Add(tableauUi.casesList[i].GetComponent<TilePicross>());
        }

        for (int i = 0; i < x; i++)
        {
            if (TilesToPretarget.Count > 0)
            {
                int randomTileIndex = Random.Range(0, TilesToPretarget.Count);
                TilePicross tile = TilesToPretarget[randomTileIndex];

                switch (targetName)
                {
                    case "CrystalOrb":
                        tile.Invoke(nameof(TilePicross.SetCrystalTarget), i * 0.1f);
                        break;
                    case "Blood":
                        tile.Invoke(nameof(TilePicross.SetBloodTarget), i * 0.1f);
                        break;
                }

                tile.SetCross(true, i * 0.1f);
                TilesToPretarget.Remove(tile);
            }
        }
    }

    /// <summary>
    /// Sets the tile at pos to its solution state with the given delay. It does nothing when the
    /// tile is already in that state.
    /// </summary>
    public void FillTile(Vector2Int pos, float delay = 0)
    {
        int index = pos.x + pos.y * GetDimensions().x;
        TilePicross tile = tableauUi.casesList[index].GetComponent<TilePicross>();

        if (solutionTableau.GetCase(pos.x, pos.y) && !tile.IsBlocked())
            tile.SetBlock(true, delay);
        else if (!solutionTableau.GetCase(pos.x, pos.y) && !tile.IsCrossed())
            tile.SetCross(true, delay);
    }

    /// <summary>
    /// Reveals every cell in pos's column except pos itself. delayStep also counts the skipped row,
    /// which leaves a 0.1-second gap: with pos.y 2, rows 0, 1, 3 get delays 0, 0.1, 0.3.
    /// </summary>
    public void FillTileColumn(Vector2Int pos, string targetName = "None")
    {
        int delayStep = 0;
        for (int i = 0; i < GetDimensions().y; i++)
        {
            if (i != pos.y)
            {

                int index = pos.x + i * GetDimensions().x;
                TilePicross tile = tableauUi.casesList[index].GetComponent<TilePicross>();
                FillTile(new Vector2Int(pos.x, i), delayStep * 0.1f);
                switch (targetName)
                {
                    case "CrystalSpear":
                        {
                            tile.Invoke(nameof(TilePicross.SetCrystalTarget), delayStep * 0.1f);
                            break;
                        }
                    case "Blood":
                        {
                            tile.Invoke(nameof(TilePicross.SetBloodTarget), delayStep * 0.1f);
                            break;
                        }
                }
            }
            delayStep++;
        }
    }

    /// <summary>
    /// Reveals up to eight neighbours, skipping those outside the grid; a corner tile has three.
    /// delayStep only counts tiles that are filled, so delays stay evenly spaced.
    /// </summary>
    public void FillAroundTile(Vector2Int pos, string targetName = "None")
    {
        int delayStep = 0;

        for (int x = -1; x < 2; x++)
        {
            for (int y = -1; y < 2; y++)
            {
                // Skip the center tile
                if (x == 0 && y == 0)
                    continue;

                // Check boundary
                if (pos.x + x >= GetDimensions().x)
                    continue;
                else if (pos.x + x < 0)
                    continue;

                if (pos.y + y >= GetDimensions().y)
                    continue;
                else if (pos.y + y < 0)
                    continue;

                int index = pos.x + x + (pos.y + y) * GetDimensions().x;
                TilePicross tile = tableauUi.casesList[index].GetComponent<TilePicross>();

                FillTile(new Vector2Int(pos.x + x, pos.y + y), delayStep * 0.1f);

                switch (targetName)
                {
                    case "FireWand":
                        tile.Invoke(nameof(TilePicross.SetFireWandTarget), delayStep * 0.1f);
                        StartCoroutine(SoundManager.Instance.PlaySound2DWithDelayCoroutine("Burn", delayStep * 0.1f));
                        break;
                    case "Blood":
                        tile.Invoke(nameof(TilePicross.SetBloodTarget), delayStep * 0.1f);
                        break;
                }

                delayStep++;
            }
        }
    }

    /// <summary>
    /// Candidates are cells filled in the current tableau. Up to x distinct ones are picked at
    /// random and burned.
    /// </summary>
    public void RemoveXRandomBlock(int x)
    {
        List<TilePicross> TilesToRemove = new List<TilePicross>();

        for (int i = 0; i < tableauUi.casesList.Count; i++)
        {
            Vector2Int listPos = tableauUi.casesList[i].GetComponent<TilePicross>().GetListPos();
            if (currentTableau.GetCase(listPos.x, listPos.y))
            {
                TilesToRemove.Add(tableauUi.casesList[i].GetComponent<TilePicross>());
            }
        }

        for (int i = 0; i < x; i++)
        {
            if (TilesToRemove.Count > 0)
            {
                int randomTileIndex = Random.Range(0, TilesToRemove.Count);
                TilePicross tile = TilesToRemove[randomTileIndex];
                tile.Burn();
                TilesToRemove.Remove(tile);
            }
        }
    }

    /// <summary>
    /// Same selection as RemoveXRandomBlock, but over crossed tiles.
    /// </summary>
    public void RemoveXRandomCross(int x)
    {
        List<TilePicross> TilesToRemove = new List<TilePicross>();

        for (int i = 0; i < tableauUi.casesList.Count; i++)
        {
            if (tableauUi.casesList[i].GetComponent<TilePicross>().IsCrossed())
            {
                TilesToRemove.Add(tableauUi.casesList[i].GetComponent<TilePicross>());
            }
        }

        for (int i = 0; i < x; i++)
        {
            if (TilesToRemove.Count > 0)
            {
                int randomTileIndex = Random.Range(0, TilesToRemove.Count);
                TilePicross tile = TilesToRemove[randomTileIndex];
                tile.Burn();
                TilesToRemove.Remove(tile);
            }
        }
    }

    IEnumerator RemoveErrorAnim(Animator tileAnimator)
    {
        // The error flag is cleared 3 seconds later on the tile that erred.
        yield return new WaitForSeconds(3);
        tileAnimator.SetBool("error", false);
    }

    /// <summary>
    /// True while the inventory reports any item being held.
    /// </summary>
    public bool IsHoldingItem()
    {
        return inventoryDock.IsHoldingAnyItem();
    }
}
