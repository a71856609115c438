/*
 * Runs the end-of-floor screen after a boss falls. StartFloorIncrease fills the title and
 * description. While the floor is below the level's bossesToDefeat, it leaves on its own after
 * delay plus the transition time. At or past that floor, the player chooses Continue, which
 * advances, or Quit, which ends the run through HPDock. MoveOut applies the between-floor effects,
 * hands the finished floor to DefeatStats, advances FloorDock, builds the next node map and brings
 * it in.
 */
using UnityEngine;

using Localization = UnityEngine.Localization.LocalizedString;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;
using System.Collections;
public class FloorIncrease : MonoBehaviour
{
    /// <summary>
    /// Seconds the screen stays before leaving by itself. The transition's move duration is added
    /// on top.
    /// </summary>
    [SerializeField]
    private float delay = 4f;

    [SerializeField]
    private GlobalStatsSO globalStats;

    [SerializeField]
    private TextMeshProUGUI titleText;

    [SerializeField]
    private TextMeshProUGUI descriptionText;

    [SerializeField]
    private Transform endlessPartTransform;

    [SerializeField]
    private Localization ID_YouDefeated;

    [SerializeField]
    private Localization ID_ReachFloorEnd;

    [SerializeField]
    private Localization ID_FlameContinues;

    [SerializeField]
    private Localization ID_CongratulationsFloor;

    [SerializeField]
    private Localization ID_TutorialEnd;

    [SerializeField]
    private Localization ID_EndlessFloorIncrease;

    [SerializeField]
    private RedirectNavigation redirectNavigation;

    [SerializeField]
    private Button continueButton;

    private SceneTransition sceneTransition;

    private FloorDock floorDock;

    private BossDock bossDock;

    private NodeMap nodeMap;

    private TimeDock timeDock;

    private ArtifactManager artifactManager;
    
    [Header("Artifact SO")]
    [SerializeField]
    private ArtifactSO ASO_Furnace;

    private HPDock hpDock;

    private DifficultyManager difficultyManager;

    private Main main;

    private DefeatStats defeatStats;

    /// <summary>
    /// Set by StartFloorIncrease and cleared by the first ContinueButton press, so extra presses on
    /// the same screen do nothing.
    /// </summary>
    private bool canContinue;

    private void Awake()
    {
        floorDock = FindFirstObjectByType<FloorDock>();

        sceneTransition = FindFirstObjectByType<SceneTransition>();

        bossDock = FindFirstObjectByType<BossDock>();

        nodeMap = FindFirstObjectByType<NodeMap>();

        timeDock = FindFirstObjectByType<TimeDock>();

        artifactManager = FindFirstObjectByType<ArtifactManager>();

        hpDock = FindFirstObjectByType<HPDock>();

        difficultyManager = FindFirstObjectByType<DifficultyManager>();

        main = FindFirstObjectByType<Main>();

        defeatStats = FindFirstObjectByType<DefeatStats>();
    }

    public void StartFloorIncrease()
    {
        canContinue = true;
        UpdateTextLocalization();
        
        // Example with bossesToDefeat 3: floors 1 and 2 leave automatically, and on floor 3 or
        // later the player must press a button.
        if(difficultyManager.GetDifficultyLevel().bossesToDefeat > floorDock.GetFloor())
        {
            StartCoroutine(MoveOutCoroutine());
        }
    }

    public void UpdateTextLocalization()
    {
        // Without a current boss node, nothing is written or counted.
        if(bossDock != null && bossDock.GetCurrentBossNode() != null)
        {
            titleText.text = ID_YouDefeated.GetLocalizedString()
                + " "
                + bossDock.GetCurrentBossNode().nodeName.GetLocalizedString();

            // Reaching exactly the target floor completes the difficulty. The best difficulty goes
            // to Steam, the class records it, and the run is marked a success for DefeatStats.
            if (difficultyManager.GetDifficultyLevel().bossesToDefeat == floorDock.GetFloor())
            {
                SteamStatsManager.Instance.SetStat("BEST_DIFFICULTY_COMPLETED", difficultyManager.GetDifficultyIndex(), true);

                redirectNavigation.SetRedirectSelectable(continueButton);

                main.GetClassSO().SetMaxDifficultyCompleted(difficultyManager.GetDifficultyIndex());

                difficultyManager.SetSuccess();

                // The congratulation string reads its difficulty and class values from these named
                // variables, so they are set before GetLocalizedString.
                UnityEngine.Localization.SmartFormat.PersistentVariables.IntVariable difficultyVariable = new UnityEngine.Localization.SmartFormat.PersistentVariables.IntVariable();
                difficultyVariable.Value = difficultyManager.GetDifficultyIndex();

                UnityEngine.Localization.SmartFormat.PersistentVariables.StringVariable classVariable = new UnityEngine.Localization.SmartFormat.PersistentVariables.StringVariable();
                classVariable.Value = main.GetClassSO().GetName();

                ID_CongratulationsFloor["difficulty"] = difficultyVariable;
                ID_CongratulationsFloor["class"] = classVariable;

                descriptionText.text = string.Format("{0} {1}. \r\n\r\n{2}", ID_ReachFloorEnd.GetLocalizedString(), floorDock.GetFloor(), ID_CongratulationsFloor.GetLocalizedString());
            }
            else if(difficultyManager.GetDifficultyLevel().bossesToDefeat < floorDock.GetFloor())
            {
                // Past the target floor the run is in endless mode and gets the endless text.
                redirectNavigation.SetRedirectSelectable(continueButton);

                descriptionText.text = string.Format("{0} {1}. \r\n\r\n{2}", ID_ReachFloorEnd.GetLocalizedString(), floorDock.GetFloor(), ID_EndlessFloorIncrease.GetLocalizedString());
            }
            else
            {
                // Below the target the screen leaves by itself, so no button is made the redirect
                // target.
                redirectNavigation.SetRedirectSelectable(null);

                // Floor 0 in tutorial mode ends the tutorial and unlocks its achievement.
                if(main.GetTutorialBool() && floorDock.GetFloor() == 0)
                {
                    SteamStatsManager.Instance.UnlockAchievement("ACH_CompleteTutorial");

                    descriptionText.text = ID_TutorialEnd.GetLocalizedString() ?? "";
                }
                else
                {
                    descriptionText.text = string.Format("{0} {1}. \r\n\r\n{2}", ID_ReachFloorEnd.GetLocalizedString(), floorDock.GetFloor(), ID_FlameContinues.GetLocalizedString());
                }
            }

            // The endless options show from the target floor onward.
            endlessPartTransform.gameObject.SetActive(
                difficultyManager.GetDifficultyLevel().bossesToDefeat <= floorDock.GetFloor());

            // Each call counts one more completed floor, so calling it again for the same floor
            // counts that floor twice.
            globalStats.stats.completedFloorCount += 1;

            globalStats.CheckAllUnlockConditions(true);
        }
    }

    IEnumerator MoveOutCoroutine()
    {
        yield return new WaitForSeconds(delay + sceneTransition.GetMoveDuration());

        MoveOut();
    }

    private void MoveOut()
    {
        // If the Furnace artifact is owned, it heals a percentage of HP, taken from its float
        // value, before the next floor.
        Artifact furnace = artifactManager.GetArtifactWithSO(ASO_Furnace);

        if (furnace != null)
        {
            furnace.UseVFXEffect();
            float furnaceAmount = furnace.GetFloatValue();
            hpDock.AddHPInPorcent(furnaceAmount);
        }

        timeDock.AddTimeMultiplicator(floorDock.GetTimeMultiplicatorAdd());

        // Leaving the tutorial floor resets Main's tutorial state.
        if (main.GetTutorialBool() && floorDock.GetFloor() == 0)
        {
            main.ResetAfterTutorial();
        }
        

        sceneTransition.MoveOut(transform.root);

        // If floor 2 is finished, DefeatStats records 2, then ChangeFloor moves the dock to 3, and
        // the new map is built after that.
        defeatStats.SetCompletedFloor(floorDock.GetFloor());

        floorDock.ChangeFloor();
        nodeMap.GenerateNodeMap();
        sceneTransition.MoveIn(sceneTransition.nodeMapRoot);
    }

    public void ContinueButton()
    {
        if (canContinue)
        {
            canContinue = false;
            MoveOut();
        }
    }

    /// <summary>
    /// Quitting records the floor just finished, then counts it as passed before ending the run,
    /// in the same order as MoveOut.
    /// </summary>
    public void QuitButton()
    {
        defeatStats.SetCompletedFloor(floorDock.GetFloor());
        floorDock.ChangeFloor();
        hpDock.Defeat();
    }
}
