/*
 * Builds the end-of-run summary screen. Start captures the class level, the max-XP state and the
 * start time. AddDefeatPuzzleWithTime and AddDefeatBossWithTime log each cleared node with its
 * Time.time, and SetDefeatTime and SetCompletedFloor record how the run ended. SetStats fills the
 * text lines, adds to the shared global counters, and resets the bar, skull and home button so
 * StartFill can animate them. StartFill fills the bar over fillDuration and pops each logged node
 * onto it at the point and moment matching its share of the run. MenuButton plays the exit
 * transition, then saves the global stats and loads the Menu scene.
 */
using System.Collections.Generic;
using PrimeTween;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

using Localization = UnityEngine.Localization.LocalizedString;

public class DefeatStats : MonoBehaviour
{
    /// <summary>
    /// Bar fill time in seconds. It also delays the skull pop and caps the delay any node marker
    /// can get.
    /// </summary>
    [Header("Parameters")]

    [SerializeField]
    private float fillDuration = 2f;

    /// <summary>
    /// Pixel sizes of the generated puzzle and boss markers. Each boss also gets a thin trait
    /// marker of traitSizeDelta.
    /// </summary>
    [SerializeField]
    private Vector2Int puzzleNodeSizeDelta = new Vector2Int(12, 12);
    [SerializeField]
    private Vector2Int bossNodeSizeDelta = new Vector2Int(16, 16);

    [SerializeField]
    private Vector2Int traitSizeDelta = new Vector2Int(2, 6);

    /// <summary>
    /// Vertical anchored positions of the markers. Their horizontal position comes from the timing
    /// in StartFill.
    /// </summary>
    [SerializeField]
    private float puzzleNodeY;

    [SerializeField]
    private float bossNodeY;

    [SerializeField]
    private float traitY = -33f;

    [Header("Components")]

    [SerializeField]
    private GlobalStatsSO globalStats;

    [SerializeField]
    private TextMeshProUGUI classText;

    [SerializeField]
    private TextMeshProUGUI classXPText;

    [SerializeField]
    private TextMeshProUGUI difficultyText;

    [SerializeField]
    private TextMeshProUGUI floorText;

    [SerializeField]
    private TextMeshProUGUI durationText;

    [SerializeField]
    private Image progressFill;

    [SerializeField]
    private RectTransform skull;

    [SerializeField]
    private Button homeButton;


    /// <summary>
    /// Holds one counter part per puzzle difficulty, created on demand by SetCompletedPuzzle.
    /// </summary>
    [SerializeField]
    private Transform puzzleCompletedContainer;

    [SerializeField]
    private GameObject completedPuzzlePrefab;

    [SerializeField]
    private Transform puzzleNodeParent;

    [SerializeField]
    private Transform traitParent;

    [Header("Localized Strings")]

    [SerializeField]
    private Localization ID_Class;

    [SerializeField]
    private Localization ID_Lvl;

    [SerializeField]
    private Localization ID_XP;


    [SerializeField]
    private Localization ID_Difficulty;

    [SerializeField]
    private Localization ID_Success;

    [SerializeField]
    private Localization ID_Failure;

    [SerializeField]
    private Localization ID_CompletedFloor;

    [SerializeField]
    private Localization ID_GameDuration;

    [SerializeField]
    private Localization ID_Max;

    private Main main;

    private DifficultyManager difficultyManager;

    private NodeMap nodeMap;

    private SceneTransition sceneTransition;

    private UnlockPopupManager unlockPopupManager;

    private ClassSO classSO;

    /// <summary>
    /// Class level read in Start, which SetClassXPText compares with the level at SetStats time to
    /// show a level change.
    /// </summary>
    private int startLvl;

    /// <summary>
    /// Run start and end in Time.time seconds. Their difference is the run length used for the
    /// duration text and for marker placement.
    /// </summary>
    private float startTime;
    private float defeatTime;

    /// <summary>
    /// True when the class already had max XP in Start. The XP line then shows only the level and
    /// the max label.
    /// </summary>
    private bool isMaxXPInStart;

    private int completedFloor;

    /// <summary>
    /// Each entry pairs a cleared node with the Time.time it was logged, and the order of addition
    /// sets the marker numbering.
    /// </summary>
    private List<DefeatPuzzleWithTime> puzzleDefeatList = new List<DefeatPuzzleWithTime>();
    private List<DefeatPuzzleWithTime> bossDefeatList = new List<DefeatPuzzleWithTime>();
    /// <summary>
    /// Indexed by puzzle difficulty, so entry d counts the puzzles of difficulty d.
    /// </summary>
    private List<PuzzleCompletedPartDefeatStats> puzzleCompletedParts = new List<PuzzleCompletedPartDefeatStats>();

    /// <summary>
    /// Caches the first scene instance of each collaborator, which Start and the later calls rely
    /// on.
    /// </summary>
    private void Awake()
    {
        main = FindFirstObjectByType<Main>();

        difficultyManager = FindFirstObjectByType<DifficultyManager>();

        nodeMap = FindFirstObjectByType<NodeMap>();

        sceneTransition = FindFirstObjectByType<SceneTransition>();

        unlockPopupManager = FindFirstObjectByType<UnlockPopupManager>();
    }

    private void Start()
    {
        // Captures the level and max-XP state when the scene starts, so SetStats can compare
        // against them at the end of the run.
        classSO = main.GetClassSO();
        startLvl = classSO.GetLevel();
        SetStartTime();

        isMaxXPInStart = classSO.IsXPMax();
    }

    /// <summary>
    /// Each call adds to the global success or failure count, the play time and the puzzle part
    /// counts again, so repeated calls count the run more than once.
    /// </summary>
    public void SetStats()
    {
        int finalLvl = classSO.GetLevel();
        int xpToGive = main.GetXPToGive();

        // Starts the skull hidden and the bar empty, and blocks the home button, until StartFill
        // animates them and re-enables it.
        skull.localScale = Vector2.zero;
        progressFill.fillAmount = 0;

        homeButton.interactable = false;

        classText.text = ID_Class.GetLocalizedString()
            + " : <color=#ffa057>"
            + classSO.GetName() + "</color>";

        SelectIfController.StaticSelect(homeButton);

        

        SetClassXPText(finalLvl, xpToGive);

        SetDifficultyText();
        SetFloorText();
        SetDurationText();

        SetCompletedPuzzle();

    }


    public void StartFill()
    {
        unlockPopupManager.SetCanShow(true);

        homeButton.interactable = true;

        SoundManager.Instance.PlaySound2D("DefeatStats_Fill");
        SoundManager.Instance.PlaySound2D(difficultyManager.IsSuccess() ? "DefeatStats_Success" : "DefeatStats_Failure");
        // The death sound and the skull pop are both delayed by fillDuration, so they land as the
        // bar finishes.
        StartCoroutine(SoundManager.Instance.PlaySound2DWithDelayCoroutine("DefeatStats_Death", fillDuration));

        Tween.Custom(0f, 1f, duration: fillDuration, newVal =>
        {
            progressFill.fillAmount = newVal;
        }, ease: Ease.Linear);

        Tween.Scale(skull, Vector2.one, 1f, Ease.OutElastic, startDelay: fillDuration);
        // Run length used to map each logged time to 0..1 along the bar. For example, start 10,
        // end 110 and a puzzle at 60 give 0.5.
        float timeLength = defeatTime - startTime;

        RectTransform progressFillRT = progressFill.GetComponent<RectTransform>();

        // Left and right edge x of the bar, stored as x and y of a Vector2. Anchored x 0 and width
        // 400 give (-200, 200).
        Vector2 fillRect = new Vector2(progressFillRT.anchoredPosition.x - (progressFillRT.sizeDelta.x / 2), progressFillRT.anchoredPosition.x + (progressFillRT.sizeDelta.x / 2));

        for (int i = 0; i < puzzleDefeatList.Count; i++)
        {
            float percentTime = (puzzleDefeatList[i].time - startTime) / timeLength;

            GameObject node = new GameObject();
            node.name = string.Format("Node_{0}", i);
            RectTransform rt = node.AddComponent<RectTransform>();
            rt.sizeDelta = puzzleNodeSizeDelta;
            rt.localScale = Vector2.zero;
            rt.parent = puzzleNodeParent;
            // The 0..1 fraction picks the x along the bar, so 0.5 in the example above puts the
            // marker at x 0.
            rt.anchoredPosition = new Vector2(Mathf.Lerp(fillRect.x, fillRect.y, percentTime), puzzleNodeY);
            node.AddComponent<Image>().sprite = puzzleDefeatList[i].mnso.icon;

            // The same fraction sets the delay. With fillDuration 2, a fraction of 0.5 appears
            // after 1 second, just as the fill reaches it.
            float nodeDelay = Mathf.Lerp(0f, fillDuration, percentTime);

            Tween.Scale(rt, Vector2.one, 1f, Ease.OutElastic, startDelay: nodeDelay);

            // Each marker gives the bar a vertical punch and the camera a shake when it appears.
            // Boss markers use stronger, longer ones.
            Tween.PunchScale(
                target: progressFillRT,                
                strength: Vector3.up * 0.5f,     
                duration: 1f,
                startDelay: nodeDelay);

            Tween.ShakeCamera(Camera.main, 0.3f, duration: 1f, startDelay: nodeDelay);

            // The sound name ends with the puzzle's difficulty from NodeMap, so each difficulty
            // needs a matching sound entry.
            StartCoroutine(SoundManager.Instance.PlaySound2DWithDelayCoroutine($"DefeatStats_Puzzle{nodeMap.GetMNSOPuzzleDifficulty(puzzleDefeatList[i].mnso)}", nodeDelay));
        }

        for (int i = 0; i < bossDefeatList.Count; i++)
        {
            float percentTime = (bossDefeatList[i].time - startTime) / timeLength;

            GameObject node = new GameObject();
            node.name = string.Format("BossNode_{0}", i);
            RectTransform rt = node.AddComponent<RectTransform>();
            rt.sizeDelta = bossNodeSizeDelta;
            rt.localScale = Vector2.zero;
            rt.parent = puzzleNodeParent;
            rt.anchoredPosition = new Vector2(Mathf.Lerp(fillRect.x, fillRect.y, percentTime), bossNodeY);
            node.AddComponent<Image>().sprite = bossDefeatList[i].mnso.icon;

            // Boss markers also get a second, thin marker under traitParent at the same x, scaled
            // in with the same delay.
            GameObject traitObj = new GameObject();
            traitObj.name = string.Format("Trait_{0}", i);
            RectTransform traitRT = traitObj.AddComponent<RectTransform>();
            traitRT.sizeDelta = traitSizeDelta;
            traitRT.localScale = Vector2.zero;
            traitRT.parent = traitParent;
            traitRT.anchoredPosition = new Vector2(Mathf.Lerp(fillRect.x, fillRect.y, percentTime), traitY);

            float nodeDelay = Mathf.Lerp(0f, fillDuration, percentTime);

            Tween.Scale(rt, Vector2.one, 1f, Ease.OutElastic, startDelay: nodeDelay);
            Tween.Scale(traitRT, Vector2.one, 1f, Ease.OutElastic, startDelay: nodeDelay);

            Tween.PunchScale(
                target: progressFillRT,
                strength: Vector3.up * 1f,
                duration: 1.2f,
                startDelay: nodeDelay);

            Tween.ShakeCamera(Camera.main, 0.7f, duration: 1.2f, startDelay: nodeDelay);

            StartCoroutine(SoundManager.Instance.PlaySound2DWithDelayCoroutine("DefeatStats_Boss", nodeDelay));

        }
    }

    public void SetDefeatTime(float time)
    {
        defeatTime = time;
    }

    public void SetStartTime()
    {
        startTime = Time.time;
    }

    public void SetCompletedFloor(int floor)
    {
        completedFloor = floor;
    }

    public void AddDefeatPuzzleWithTime(MapNodeSO mnso)
    {
        DefeatPuzzleWithTime defeatPuzzle = new DefeatPuzzleWithTime
        {
            mnso = mnso,
            time = Time.time
        };

        puzzleDefeatList.Add(defeatPuzzle);
    }

    public void AddDefeatBossWithTime(MapNodeSO mnso)
    {
        DefeatPuzzleWithTime defeatPuzzle = new DefeatPuzzleWithTime
        {
            mnso = mnso,
            time = Time.time
        };

        bossDefeatList.Add(defeatPuzzle);
    }


    public void MenuButton()
    {
        // The home button is disabled while the transition runs, and LoadMenu is invoked after the
        // transition's move duration.
        sceneTransition.MoveOut(sceneTransition.defeatStatsRoot);

        homeButton.interactable = false;
        Invoke("LoadMenu", sceneTransition.GetMoveDuration());
    }

    private void SetClassXPText(int finalLvl, int xpToGive)
    {
        // Example: start level 3, final level 4 and 150 XP give "Lvl 3 -> Lvl 4 (+150 XP)". With
        // no level change, the arrow part is left out.
        classXPText.text = ID_Lvl.GetLocalizedString()
            + "<color=#c68c76>"
            + startLvl + "</color>";

        if (isMaxXPInStart)
        {
            classXPText.text += " (" + ID_Max.GetLocalizedString() + ")";
            return;
        }

        if (finalLvl != startLvl)
        {
            classXPText.text += " -> "
            + ID_Lvl.GetLocalizedString()
            + "<color=#c68c76>"
            + finalLvl + "</color>";
        }

        classXPText.text += string.Format(" (+<color=#c68c76>{0}</color> {1})", xpToGive, ID_XP.GetLocalizedString());
    }

    private void SetDifficultyText()
    {
        // Besides the text, this records the outcome in the global stats and re-checks unlock
        // conditions.
        string successText = difficultyManager.IsSuccess() ? "<color=#4b7c52>" + ID_Success.GetLocalizedString() + "</color>" : "<color=#e93f59>" + ID_Failure.GetLocalizedString() + "</color>";
        difficultyText.text = string.Format("{0} <color=#c68c76>{1}</color> : {2}", ID_Difficulty.GetLocalizedString(), difficultyManager.GetDifficultyIndex(), successText);

        if (difficultyManager.IsSuccess())
        {
            globalStats.stats.successGameCount += 1;
        }
        else
        {
            globalStats.stats.failedGameCount += 1;
        }

        globalStats.CheckAllUnlockConditions(true);
    }

    private void SetFloorText()
    {
        // Shows floors completed against the level's bossesToDefeat, such as 2/3.
        floorText.text = string.Format("{0} : <color=#c68c76>{1}</color>/{2}", ID_CompletedFloor.GetLocalizedString(), completedFloor, difficultyManager.GetDifficultyLevel().bossesToDefeat);
    }

    private void SetDurationText()
    {
        float timeLength = defeatTime - startTime;
        // Example: 125.7 s gives 2 minutes and 5 seconds, shown as 2'5". Fractions are dropped,
        // also from the play time total.
        int minutes = Mathf.FloorToInt(timeLength / 60f);
        int seconds = Mathf.FloorToInt(timeLength % 60f);
        durationText.text = string.Format("{0} : <color=#c68c76>{1}'{2}\"</color>", ID_GameDuration.GetLocalizedString(), minutes, seconds);

        globalStats.stats.playTimeSeconds += Mathf.FloorToInt(timeLength);

        globalStats.CheckAllUnlockConditions(true);
    }

    private void SetCompletedPuzzle()
    {
        for (int i = 0; i < puzzleDefeatList.Count; i++)
        {
            MapNodeSO selectedNode = puzzleDefeatList[i].mnso;

            int mnsoDifficulty = nodeMap.GetMNSOPuzzleDifficulty(selectedNode);
            int partCount = puzzleCompletedParts.Count;

            // Grows the part list so index mnsoDifficulty exists. With 1 part and difficulty 3, j
            // runs 0..2 and adds parts for difficulties 1, 2 and 3.
            if (mnsoDifficulty >= partCount)
            {
                for (int j = 0; j < mnsoDifficulty + 1 - partCount; j++)
                {
                    GameObject puzzlePart = Instantiate(completedPuzzlePrefab, Vector2.zero, Quaternion.identity, puzzleCompletedContainer);

                    PuzzleCompletedPartDefeatStats partDefeatStats = puzzlePart.GetComponent<PuzzleCompletedPartDefeatStats>();
                    partDefeatStats.SetMNSO(nodeMap.GetPuzzleMNSOWithDifficulty(partCount + j));
                    puzzleCompletedParts.Add(partDefeatStats);
                }
            }

            // Every logged puzzle adds one to the part for its difficulty.
            puzzleCompletedParts[mnsoDifficulty].AddCount(1);
        }
    }

    private void LoadMenu()
    {
        // Saves before the scene load so the counters added during SetStats are kept.
        globalStats.SaveJSON();
        SceneManager.LoadScene("Menu");
    }

}
