/*
 * Drives the class-selection menu: it loads global stats and every class's save data, builds one
 * node per class, and shows the selected class's name, base HP and time, unlock requirements,
 * level rewards and difficulty choice. SelectNode is the central refresh; it enlarges the chosen
 * node, clears the artifact and item displays and, for an unlocked class, animates stats and hands
 * the class to ClassLevel. AddArtifact, AddItem, AddHP and AddTime add to those displays after the
 * reset. StartGame saves global stats and keeps this object alive across scene loads before
 * launching.
 */
using PrimeTween;
using System.Collections.Generic;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ClassSelector : MonoBehaviour
{
    [SerializeField] private GlobalStatsSO globalStats;
    [SerializeField] private Selectable homeButton;
    [SerializeField] private GameObject nodePrefab;
    [SerializeField] private Color newColor;
    [SerializeField] private Sprite lockSprite;
    [SerializeField] private GameObject artifactPrefab;
    [SerializeField] private GameObject itemPrefab;
    [SerializeField] private List<ClassSO> classesList;
    /// <summary>
    /// Loaded at Start and handed to each class; unlock checks and the last-used index go through
    /// globalStats instead.
    /// </summary>
    [SerializeField] private GlobalStatsSO statsSO;
    [SerializeField] private GameObject leftButton;
    [SerializeField] private GameObject rightButton;
    [SerializeField] private GameObject noArtifactText;
    [SerializeField] private GameObject noItemText;

    /// <summary>
    /// Index into both classesList and selectorNodes, which are built in the same order.
    /// </summary>
    private int currentIndex;

    private List<GameObject> selectorNodes = new List<GameObject>();
    private List<Artifact> artifactList = new List<Artifact>();
    private List<InventoryItem> itemList = new List<InventoryItem>();

    [SerializeField] private MenuManager menuManager;

    [SerializeField] private Transform artifactContainer;
    [SerializeField] private Transform itemContainer;

    [SerializeField] private ClassLevel classLevel;

    /// <summary>
    /// Target totals currently displayed, which AddHP and AddTime tween onward from.
    /// </summary>
    private int hpInt;
    private int timeInt;

    [Header("Select Screen")]
    [SerializeField] private TextMeshProUGUI nameText;
    [SerializeField] private TextMeshProUGUI baseHPText;
    [SerializeField] private TextMeshProUGUI baseTimeText;
    [SerializeField] private LocalizedString ID_BaseHP;
    [SerializeField] private LocalizedString ID_BaseTime;

    [SerializeField] private GameObject noUnlockedParent;
    [SerializeField] private GameObject unlockedParent;
    [SerializeField] private TextMeshProUGUI requirementText;
    [SerializeField] private Toggle tutorialToggle;

    [SerializeField] private SelectableDock artifactSelectableDock;
    [SerializeField] private SelectableDock itemSelectableDock;
    [SerializeField] private Button startButton;

    [SerializeField] private GameObject newClass;

    [Header("Difficulty Selector")]
    [SerializeField] private DifficultySO difficultySO;
    [SerializeField] private Color easyDifficultyColor;
    [SerializeField] private Color hardDifficultyColor;
    [SerializeField] private GameObject difficultyLeftButton;
    [SerializeField] private GameObject difficultyRightButton;
    [SerializeField] private TextMeshProUGUI difficultyNumberText;
    [SerializeField] private TextMeshProUGUI difficultyDescription;
    [SerializeField] private GameObject newDifficulty;

    [SerializeField] private LocalizedString ID_BossesToDefeat;
    [SerializeField] private LocalizedString ID_TimePerFloor;
    [SerializeField] private LocalizedString ID_DamageByError;
    [SerializeField] private LocalizedString ID_PuzzleDifficulty;
    [SerializeField] private LocalizedString ID_GoldReward;
    [SerializeField] private LocalizedString ID_XPGain;
    [SerializeField] private LocalizedString ID_HP;
    [SerializeField] private LocalizedString ID_BaseTimeMultiplicator;
    [SerializeField] private LocalizedString ID_FinishLastDifficultyToUnlock;

    /// <summary>
    /// Index into difficultySO.difficultyLevels; it can sit one past the class's unlocked maximum
    /// to preview the locked level.
    /// </summary>
    private int currentDifficulty;

    private bool tutorialBool = false;

    [Header("Unlock Classes")]
    [SerializeField] private ClassSO soldierClass;
    [SerializeField] private ClassSO archerClass;
    [SerializeField] private ClassSO vampireClass;
    [SerializeField] private ClassSO fishermanClass;
    [SerializeField] private ClassSO miserClass;

    private void Start()
    {
        // Order matters: global stats load first because LoadAllClassJSON reads their play count,
        // classes must load before nodes test unlocks, and nodes must exist before ResetSelect
        // indexes them.
        statsSO.LoadJSON();
        LoadAllClassJSON();
        GenerateNodes();
        ResetSelect();
        CheckClassUnlockAchievements();
    }

    private void GenerateNodes()
    {
        for (int i = 0; i < classesList.Count; i++)
        {
            // One node per class in list order, so node index equals class index.
            GameObject node = Instantiate(nodePrefab, Vector2.zero, Quaternion.identity, transform);
            RectTransform nodeRect = node.GetComponent<RectTransform>();
            Image nodeImage = node.GetComponent<Image>();

            // Locked classes show the lock sprite at a fixed 4x4 size.
            if (!classesList[i].CanUnlock(globalStats))
            {
                nodeImage.sprite = lockSprite;
                nodeRect.sizeDelta = Vector2.one * 4;
            }
            else if (classesList[i].GetGamePlayedCount() == 0 && classesList[i].GetUnlockConditions().Length > 0 || classesList[i].IsLastDifficultyNew())
            {
                // Reached for an unlocked class that either has conditions and was never played,
                // or has a newly unlocked difficulty, since && binds before ||; classes with no
                // conditions are not marked new just for being unplayed.
                nodeImage.color = newColor;
                StartCoroutine(WiggleNode(nodeRect));
            }

            selectorNodes.Add(node);
        }

        // Nodes are appended as children after the right button, so moving it to the end keeps it
        // after every node.
        rightButton.transform.SetAsLastSibling();
    }

    private void CheckClassUnlockAchievements()
    {
        // Runs on every Start, so achievements for unlocked classes are requested again each time;
        // classes other than the five referenced fields trigger none.
        for (int i = 0; i < classesList.Count; i++)
        {
            if (classesList[i].CanUnlock(globalStats))
            {
                if(classesList[i] == soldierClass)
                {
                    SteamStatsManager.Instance.UnlockAchievement("ACH_UnlockSoldierClass");
                }
                else if (classesList[i] == archerClass)
                {
                    SteamStatsManager.Instance.UnlockAchievement("ACH_UnlockArcherClass");
                }
                else if (classesList[i] == vampireClass)
                {
                    SteamStatsManager.Instance.UnlockAchievement("ACH_UnlockVampireClass");
                }
                else if (classesList[i] == fishermanClass)
                {
                    SteamStatsManager.Instance.UnlockAchievement("ACH_UnlockFishermanClass");
                }
                else if (classesList[i] == miserClass)
                {
                    SteamStatsManager.Instance.UnlockAchievement("ACH_UnlockMiserClass");
                }
            }
        }
    }

    private IEnumerator WiggleNode(RectTransform node)
    {
        // Each cycle rotates fully over 2 s while the size grows by 1.3 over 1 s and shrinks back
        // after a 1 s delay.
        Vector2 baseSize = node.sizeDelta;

        Tween.Custom(0, 360, 2, newVal => 
        {
            node.eulerAngles = new Vector3(0, 0, newVal);
        }, Ease.InOutBack);

        Tween.Custom(baseSize, baseSize * 1.3f, 1, newVal => 
        {
            node.sizeDelta = newVal;
        }, Ease.InOutBack);

        Tween.Custom(baseSize * 1.3f, baseSize, 1, newVal =>
        {
            node.sizeDelta = newVal;
        }, Ease.InOutBack, startDelay: 1);

        // After 4 s it starts itself again, so the wiggle repeats until this component's
        // coroutines stop.
        yield return new WaitForSeconds(4);
        StartCoroutine(WiggleNode(node));
    }

    public void LoadAllClassJSON()
    {
        foreach (ClassSO classSO in classesList)
        {
            classSO.LoadJSON();
            classSO.SetGlobalStats(statsSO);
        }

        // The tutorial toggle starts on only when global stats record no games played.
        SetTutorialToggle(statsSO.stats.gamePlayedCount == 0);
    }

    /// <summary>
    /// Editor context-menu action that overwrites every class's save file with defaults.
    /// </summary>
    [ContextMenu("Reset All ClassSO JSONs")]
    public void ResetAllClassJSON()
    {
        foreach (ClassSO classSO in classesList)
        {
            classSO.ResetJSON();
        }
    }

    public void SaveAllClassJSON()
    {
        foreach (ClassSO classSO in classesList)
        {
            classSO.SaveJSON();
        }
    }

    public void GoLeft()
    {
        // The bound keeps the index in range, and the old index is passed so its node shrinks
        // back.
        if(currentIndex > 0)
        {
            SelectNode(currentIndex - 1, currentIndex);
        }
    }

    public bool GetTutorialBool()
    {
        return tutorialBool;
    }

    public void GoRight()
    {
        if (currentIndex < selectorNodes.Count - 1)
        {
            SelectNode(currentIndex + 1, currentIndex);
        }
    }

    public void SetTutorialToggle(bool active)
    {
        // Sets both the UI toggle and the cached flag returned by GetTutorialBool.
        tutorialToggle.isOn = active;
        tutorialBool = active;
    }

    public void DifficultyGoLeft()
    {
        if(currentDifficulty > 0)
        {
            SelectDifficulty(currentDifficulty - 1);
        }
    }

    public void DifficultyGoRight()
    {
        // Bounded only by the level count; SelectDifficulty disables the right button at one past
        // the unlocked maximum, so players can preview that locked level but go no further.
        if (currentDifficulty < difficultySO.difficultyLevels.Count - 1)
        {
            SelectDifficulty(currentDifficulty + 1);
        }
    }

    public void ResetSelect()
    {
        // Restores the class remembered in global stats; passing currentIndex shrinks the node
        // that was selected.
        SelectNode(globalStats.stats.lastUsedClassIndex, currentIndex);

        classLevel.ResetProgressFill();
    }

    private void SelectDifficulty(int index)
    {
        currentDifficulty = index;
        difficultyNumberText.text = currentDifficulty.ToString();
        // The colour blends by index over the level count: with 10 levels, difficulty 5 uses 0.5
        // and the last level 0.9, so the full hard colour is never reached.
        difficultyNumberText.color = Color.Lerp(easyDifficultyColor, hardDifficultyColor, (float)currentDifficulty / difficultySO.difficultyLevels.Count);

        // Reads the class at currentIndex, so SelectNode must set the index first.
        ClassSO currentClass = classesList[currentIndex];

        difficultyLeftButton.GetComponent<Button>().interactable = currentDifficulty != 0;
        // The level just past the unlocked maximum is locked, so neither moving right nor starting
        // is allowed there; with max unlocked 2, difficulty 3 disables both, while 0 to 2 allow
        // starting.
        difficultyRightButton.GetComponent<Button>().interactable = currentDifficulty != difficultySO.difficultyLevels.Count - 1 && currentClass.GetMaxDifficultyUnlocked() + 1 != currentDifficulty;
        startButton.interactable = currentClass.GetMaxDifficultyUnlocked() + 1 != currentDifficulty;

        if (currentClass.GetMaxDifficultyUnlocked() + 1 == currentDifficulty)
        {
            // The placeholder receives the level that must be finished, one below the locked one.
            string text = "\n" + ID_FinishLastDifficultyToUnlock.GetLocalizedString();
            text = text.Replace("{arg1}", string.Format("{0}", currentDifficulty - 1));
            difficultyDescription.text = text;
        }
        else
        {
            DifficultySO.DifficultyLevel difficultyLevel = difficultySO.difficultyLevels[currentDifficulty];

            // Builds a five-line summary, each line a localized label with a value from the
            // selected level.
            difficultyDescription.text = string.Format("x {0} : {1}", ID_BossesToDefeat.GetLocalizedString(), difficultyLevel.bossesToDefeat) + 
                string.Format("\nx {0} : {1}x", ID_BaseTimeMultiplicator.GetLocalizedString(), difficultyLevel.startTimeMultiplicator) +
                string.Format("\nx {0} : +{1}x", ID_TimePerFloor.GetLocalizedString(), difficultyLevel.timePerFloor) +
                string.Format("\nx {0} : {1} {2}", ID_DamageByError.GetLocalizedString(), difficultyLevel.errorDamage, ID_HP.GetLocalizedString()) +
                string.Format("\nx {0} : {1}%", ID_XPGain.GetLocalizedString(), difficultyLevel.xpGainPorcent);
        }

        newDifficulty.SetActive(false);
        // The new badge appears only on the highest unlocked level while the class still flags it,
        // and StartGame clears that flag.
        if(currentClass.GetMaxDifficultyUnlocked() == currentDifficulty && currentClass.IsLastDifficultyNew())
        {
            newDifficulty.SetActive(true);
        }
    }

    private void SelectNode(int index, int previousIndex = -1)
    {
        // -1 means there is no previous node to shrink; every call here passes a real index.
        if (previousIndex != -1)
        {
            // The chosen node scales from 1 to 2.5 and the previous one back over 0.5 s; the
            // closures capture indices, not nodes.
            Tween.Custom(2.5f, 1, 0.5f, newVal => selectorNodes[previousIndex].GetComponent<RectTransform>().localScale = Vector3.one * newVal, Ease.InOutCubic);
        }

        currentIndex = index;

        Tween.Custom(1f, 2.5f, 0.5f, newVal => selectorNodes[index].GetComponent<RectTransform>().localScale = Vector3.one * newVal, Ease.InOutCubic);

        ClassSO currentClass = classesList[currentIndex];
        nameText.text = currentClass.GetName();

        // The new-class badge shows for an unlocked class with conditions that has never been
        // played.
        newClass.SetActive(currentClass.GetGamePlayedCount() == 0 && currentClass.CanUnlock(globalStats) && currentClass.GetUnlockConditions().Length > 0);

        // Opens on the highest unlocked difficulty, clamped to the last defined level because the
        // unlocked value can exceed it; with 6 levels and 7 unlocked, index 5 is chosen.
        SelectDifficulty(Mathf.Min(currentClass.GetMaxDifficultyUnlocked(), difficultySO.difficultyLevels.Count - 1));

        // Destroy takes effect after the current frame update, so the children stay enumerable
        // during this loop.
        foreach (Transform child in artifactContainer)
        {
            Destroy(child.gameObject);
        }

        foreach (Transform child in itemContainer)
        {
            Destroy(child.gameObject);
        }

        // Clearing these lists restarts AddArtifact's duplicate check and the empty-text flags.
        artifactList.Clear();
        itemList.Clear();
        artifactSelectableDock.ResetSelectable();
        itemSelectableDock.ResetSelectable();

        leftButton.GetComponent<Button>().interactable = currentIndex != 0;
        rightButton.GetComponent<Button>().interactable = currentIndex != selectorNodes.Count - 1;

        unlockedParent.SetActive(currentClass.CanUnlock(globalStats));
        noUnlockedParent.SetActive(!currentClass.CanUnlock(globalStats));

        if (currentClass.CanUnlock(globalStats))
        {
            // Only unlocked classes are remembered as the last used class.
            globalStats.stats.lastUsedClassIndex = currentIndex;

            // HP counts up from 0 with current and max shown equal, using only the x component;
            // hpInt then holds the target for later bonuses.
            Tween.Custom(0, currentClass.GetBaseHP().x, 0.5f, newVal => baseHPText.text = string.Format("{0} {1}/{1}", ID_BaseHP.GetLocalizedString(), Mathf.FloorToInt(newVal)), Ease.InOutCubic);
            hpInt = currentClass.GetBaseHP().x;

            // The |TIME|n| marker goes to Main.ConvertAmountString with the menu's HP, minute and
            // second labels to format the value.
            Tween.Custom(0, currentClass.GetBaseTime(), 0.5f, newVal => baseTimeText.text = Main.ConvertAmountString(string.Format("{0} |TIME|{1}|", ID_BaseTime.GetLocalizedString(), Mathf.FloorToInt(newVal)), menuManager.ID_HP, menuManager.ID_Minutes, menuManager.ID_Seconds), Ease.InOutCubic);
            timeInt = currentClass.GetBaseTime();

            classLevel.SetProgressFill(currentClass);
            // ClassLevel receives the class after the base values are set and the reward displays
            // cleared.
            classLevel.SetLevelRewards(GetClassSO());

            SetNoArtifactItem();
        }
        else
        {
            // Locked classes show their joined condition descriptions instead.
            requirementText.text = currentClass.GetConditionDescription();
        }

        StartCoroutine(SelectHomeCoroutine());
    }

    private IEnumerator SelectHomeCoroutine()
    {
        // Waiting until frame end lets the panels toggled above take effect before the selection
        // is checked.
        yield return new WaitForEndOfFrame();

        if (ManageOnlyController.IsControllerActive())
        {
            // With a controller, focus moves to the home button only if nothing is selected or the
            // selection is no longer active in the hierarchy.
            if (EventSystem.current.currentSelectedGameObject == null || !EventSystem.current.currentSelectedGameObject.activeInHierarchy)
            {
                homeButton.Select();
                EventSystem.current.SetSelectedGameObject(homeButton.gameObject);
            }
        }
    }

    public void SetNoArtifactItem()
    {
        noArtifactText.SetActive(artifactList.Count == 0);
        noItemText.SetActive(itemList.Count == 0);
    }

    public void AddArtifact(ArtifactSO artifactSO, float delay = 0)
    {
        // A repeated artifact adds a copy to the existing entry and returns, skipping the new
        // object and its scale-in.
        foreach (Artifact existingArtifact in artifactList)
        {
            if (existingArtifact.GetArtifactSO() == artifactSO)
            {
                existingArtifact.AddExtraCopy();
                return;
            }
        }

        GameObject artifactGO = Instantiate(artifactPrefab, Vector2.zero, Quaternion.identity, artifactContainer);
        Artifact artifact = artifactGO.GetComponent<Artifact>();
        artifact.DisableNewFunctionality();
        artifact.SetArtifactSO(artifactSO);
        artifactList.Add(artifact);

        artifactSelectableDock.AddSelectable(artifact.GetComponent<Selectable>());

        // Starts at zero scale and pops in after the delay, letting callers stagger several
        // rewards.
        artifactGO.transform.localScale = Vector2.zero;
        Tween.Scale(artifactGO.transform, Vector2.zero, Vector2.one, 0.5f, Ease.InOutCirc, startDelay: delay);

        SetNoArtifactItem();
    }

    public void AddItem(ItemSO itemSO, float delay = 0)
    {
        // Unlike artifacts, items are never merged; each call adds a separate entry.
        GameObject itemGO = Instantiate(itemPrefab, Vector2.zero, Quaternion.identity, itemContainer);
        InventoryItem item = itemGO.GetComponent<InventoryItem>();
        item.SetItemSO(itemSO);
        itemList.Add(item);

        itemSelectableDock.AddSelectable(item.GetComponent<Selectable>());

        itemGO.transform.localScale = Vector2.zero;
        Tween.Scale(itemGO.transform, Vector2.zero, Vector2.one, 0.5f, Ease.InOutCirc, startDelay: delay);

        SetNoArtifactItem();
    }

    public void AddHP(int amount, ClassSO classSO, float delay = 0)
    {
        // Tweens from the running total so bonuses accumulate; hpInt updates at once, so the next
        // call starts from the new total even before this animation plays.
        Tween.Custom(hpInt, hpInt + amount, 0.5f, newVal => baseHPText.text = string.Format("{0} {1}/{1}", ID_BaseHP.GetLocalizedString(), Mathf.FloorToInt(newVal)), Ease.InOutCubic, startDelay: delay);
        hpInt += amount;
    }

    public void AddTime(int amount, ClassSO classSO, float delay = 0)
    {
        // Same accumulation as AddHP, applied to the base time display.
        Tween.Custom(timeInt, timeInt + amount, 0.5f, newVal => baseTimeText.text = Main.ConvertAmountString(string.Format("{0} |TIME|{1}|", ID_BaseTime.GetLocalizedString(), Mathf.FloorToInt(newVal)), menuManager.ID_HP, menuManager.ID_Minutes, menuManager.ID_Seconds), Ease.InOutCubic, startDelay: delay);
        timeInt += amount;
    }

    public ClassSO GetClassSO()
    {
        return classesList[currentIndex];
    }

    public int GetDifficultyIndex()
    {
        return currentDifficulty;
    }

    public void StartGame()
    {
        // Saves global stats, including the last-used class index set in SelectNode.
        globalStats.SaveJSON();
        ClassSO currentClass = classesList[currentIndex];

        // Starting the newly unlocked difficulty clears its new flag in memory.
        if(currentClass.GetMaxDifficultyUnlocked() == currentDifficulty && currentClass.IsLastDifficultyNew())
        {
            currentClass.SetIsLastDifficultyNew(false);
        }

        // DontDestroyOnLoad applies only to root objects, so the selector is detached first to
        // keep it and its getters alive into the loaded scene.
        transform.parent = null;
        DontDestroyOnLoad(gameObject);
        menuManager.LaunchGame();
    }
}
