/*
 * Tracks the current floor number and shows it as floor/bossesToDefeat, with floor 0 standing for
 * the tutorial. ChangeFloor moves forward one floor: it resets the reward reroll price, reports
 * the finished floor to Steam stats, advances the number and refreshes the text.
 */
using Localization = UnityEngine.Localization.LocalizedString;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.SmartFormat.PersistentVariables;

public class FloorDock : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI floorText;

    [SerializeField]
    private Localization floorID;
    [SerializeField]
    private Localization ID_Tutorial;

    private int currentFloor = 1;

    private DifficultyManager difficultyManager;

    private Main main;

    private RewardsManager rewardsManager;

    private void Awake()
    {
        difficultyManager = FindFirstObjectByType<DifficultyManager>();

        main = FindFirstObjectByType<Main>();

        rewardsManager = FindFirstObjectByType<RewardsManager>();
    }

    private void Start()
    {
        // In the tutorial, neither the floor nor the text is set here, which leaves it to
        // SetTutorialFloor.
        if (!main.GetTutorialBool())
        {
            currentFloor = 1;
            SetText();
        }
    }

    public int GetFloor()
    {
        return currentFloor;
    }

    public void ChangeFloor()
    {
        rewardsManager.ResetRerollPrice();

        // The stat gets the floor just finished, before the increment.
        SteamStatsManager.Instance.SetStat("BEST_FLOOR_COMPLETED", currentFloor, true);
        currentFloor += 1;
        SetText();
    }

    private void SetText()
    {
        string floorLabel = floorID.GetLocalizedString();

        // Floor 0 shows the tutorial label instead of a count.
        if (currentFloor == 0)
        {
            floorText.text = ID_Tutorial.GetLocalizedString();
            return;
        }        

        floorText.text = string.Format("{0} {1}/{2}", floorLabel, currentFloor, difficultyManager.GetDifficultyLevel().bossesToDefeat);
    }

    /// <summary>
    /// Amount the time multiplicator grows per floor, taken from the current difficulty level.
    /// </summary>
    public float GetTimeMultiplicatorAdd()
    {
        return difficultyManager.GetDifficultyLevel().timePerFloor;
    }

    public void SetTutorialFloor()
    {
        currentFloor = 0;
        SetText();
    }
}
