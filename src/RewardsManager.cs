/*
 * Runs the rewards screen shown after a puzzle. It turns picture size and difficulty into time and
 * gold amounts and an item-wheel percentage. It also fills artifact roulettes with randomly drawn
 * artifacts that the player pulls, picks from and can reroll for gold. SetRewards is the entry
 * point: it clears the previous set, builds the texts and artifactsToGive, then waits the scene
 * transition's move duration before filling the bars and opening the roulettes.
 * StartFirstArtifactPull spins the roulettes, and UseArtifactVerification and UseItemVerification
 * rerun CheckIfAllRewardsTake whenever something is taken. That check locks further picks and
 * switches the skip button to continue. artifactsToGive is shared by most methods: entry i belongs
 * to rouletteLootArray[i], and a null entry marks a slot with nothing to take.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

public class RewardsManager : MonoBehaviour
{
    /// <summary>
    /// Chance that a draw allowed to be empty yields an artifact: GetNewRandomArtifact returns null
    /// when Random.value exceeds it, so 0.9 leaves roughly one slot in ten empty.
    /// </summary>
    [SerializeField][Range(0.0f, 1.0f)] private float artifactDropRateByDraw = 0.9f;
    /// <summary>
    /// Starting reroll cost, restored by ResetRerollPrice; each paid reroll multiplies it by
    /// rerollFactorByUse and rounds, so 30 becomes 60, then 120.
    /// </summary>
    [SerializeField] private int rerollBasePrice = 30;
    [SerializeField] private float rerollFactorByUse = 2f;

    /// <summary>
    /// Default spread for the Gaussian price weighting in ChooseItemByValue, used when
    /// GetNewRandomItem gets a target value but no sigma.
    /// </summary>
    [SerializeField] private float itemSigmaFactor = 250f;
    [SerializeField][Range(0.0f, 0.8f)] private float extraItemProbability = 0.2f;

    /// <summary>
    /// Indexed by difficulty 0 to 5; the picture's cell count is divided by this factor to get the
    /// time reward, so a 10x10 at difficulty 2 gives floor(100 / 1.25) = 80.
    /// </summary>
    [SerializeField] private float[] timeRewardDifficultyFactor = { 0.83f, 1, 1.25f, 1.75f, 2.5f, 3.5f };
    /// <summary>
    /// Gold per difficulty index; MoneyBaseRewardWithSize maps a picture area to the index.
    /// </summary>
    [SerializeField] private int[] goldRewardArray = { 25, 35, 55, 75, 130, 180 };

    [SerializeField] private TextMeshProUGUI rewardTimeText, rewardTimeExtraText, rewardMoneyText, rewardMoneyExtraText, artifactChooseText;
    [SerializeField] private Button skipButton;

    [SerializeField] private GameObject itemPrefab, backItemPrefab, roulettePrefab;
    [SerializeField] private TextMeshProUGUI noItemText;
    [SerializeField] private TextMeshProUGUI noArtifactText;
    [SerializeField] private float containerPadding;

    [SerializeField] private Transform backItemContainer ,artifactContainer;

    [SerializeField] private LocalizedString ID_Time, ID_Gold, ID_Selected;
    [SerializeField] private Color chooseTextExtraColor;
    [SerializeField] private Canvas itemCanvas;

    /// <summary>
    /// Three fixed item slots filled through AddItemToGive and set to null once taken;
    /// IsThereItemToGive scans exactly these three.
    /// </summary>
    private InventoryItem[] itemsToGive = new InventoryItem[3];
    /// <summary>
    /// Offered artifacts, kept index-aligned with rouletteLootArray; a taken artifact's entry is
    /// set to null rather than removed so later entries keep their roulette index.
    /// </summary>
    private List<Artifact> artifactsToGive = new List<Artifact>();
    /// <summary>
    /// Destroyed and emptied on every ClearRewards.
    /// </summary>
    private List<GameObject> backItems = new List<GameObject>();

    [SerializeField] TextMeshProUGUI sizeText, timeTakenText;

    [SerializeField] private Button rerollButton;
    private RerollArtifactButton rerollArtifactButton;
    private int rerollPrice;

    [SerializeField] NavigationCursor navigationCursor;
    AutoRefocusNavigation autoRefocusNavigation;

    [SerializeField] private SelectableDock artifactSelectableDock;

    [SerializeField] GlobalStatsSO globalStats;

    [SerializeField] private RouletteLoot[] rouletteLootArray;

    [SerializeField] private SelectedSlotVerticalLine selectedSlotVerticalLine;
    [SerializeField] private SelectedSlotVerticalLine maxSelectedSlotVerticalLine;

    [SerializeField] private TimeReward timeReward;
    [SerializeField] private GoldReward goldReward;
    [SerializeField] private StatsReward statsReward;
    [SerializeField] private ItemRoulette itemRoulette;

    /// <summary>
    /// How many artifacts may be taken from this set and how many have been; CheckIfAllRewardsTake
    /// compares them.
    /// </summary>
    int maxSelectableArtifactCount, artifactTookCount;
    /// <summary>
    /// Makes the lock-out of the remaining artifacts happen only once per reward set.
    /// </summary>
    bool areArtifactDisable = false;

    /// <summary>
    /// Set by SetRewards and read by Skip to choose between the floor-increase screen and the node
    /// map.
    /// </summary>
    private bool wasBoss = false;

    TimeDock timeDock;
    HPDock hpDock;
    InventoryDock inventoryDock;
    FloorDock floorDock;
    ArtifactManager artifactManager;
    SceneTransition sceneTransition;
    Main main;
    NodeMap nodeMap;
    FloorIncrease floorIncrease;
    DifficultyManager difficultyManager;

    TutorialManager tutorialManager;

    [Header("Artifacts SO")]
    [SerializeField] private ArtifactSO ASO_SpiralSnail;

    /// <summary>
    /// hasPulled and isItemSpinFinished must both be true before SetSkipButtonInteractable(true)
    /// has any effect; isSetUp becomes true once the delayed reward fill has run.
    /// </summary>
    private bool hasPulled, isItemSpinFinished, isSetUp = false;

    // Start is called before the first frame update
    void Start()
    {
        // Each of these scene objects must exist, since the other methods use them without null
        // checks.
        hpDock = FindFirstObjectByType<HPDock>();
        timeDock = FindFirstObjectByType<TimeDock>();
        inventoryDock = FindFirstObjectByType<InventoryDock>();
        floorDock = FindFirstObjectByType<FloorDock>();
        artifactManager = FindFirstObjectByType<ArtifactManager>();
        sceneTransition = FindFirstObjectByType<SceneTransition>();
        main = FindFirstObjectByType<Main>();
        nodeMap = FindFirstObjectByType<NodeMap>();
        floorIncrease = FindFirstObjectByType<FloorIncrease>();
        difficultyManager = FindFirstObjectByType<DifficultyManager>();
        tutorialManager = FindFirstObjectByType<TutorialManager>();
        rerollArtifactButton = rerollButton.GetComponent<RerollArtifactButton>();
        autoRefocusNavigation = FindFirstObjectByType<AutoRefocusNavigation>();
        // Must come after rerollArtifactButton is fetched, because it pushes the price to that
        // button.
        ResetRerollPrice();
    }

    /// <summary>
    /// mn may be null only for a boss, because the non-boss path reads mn.mapNodeSO; picrossSprite
    /// is needed when not a boss for the size text and the rewards.
    /// </summary>
    public void SetRewards(MapNode mn = null, Texture2D picrossSprite = null, bool boss = false, int timeTook = 0 , int mistakesCount = 0)
    {
        wasBoss = boss;
        // Clearing first destroys the previous artifacts and resets the counters before the new
        // set is drawn.
        ClearRewards();

        // Skip sets this layer back to Default.
        itemCanvas.sortingLayerName = "Item";

        Vector2Int timeAndMoneyReward = SetRewardText(mn ,picrossSprite, boss);
        // A boss uses the floor number as difficulty; other nodes use their puzzle difficulty.
        int difficulty = boss ? floorDock.GetFloor() : nodeMap.GetMNSOPuzzleDifficulty(mn.mapNodeSO);
        int itemPorcent = GetItemPorcentWithDifficulty( difficulty );
        // Must run before GiveReward, since the delayed OpenRoulettesToSpin opens one roulette per
        // entry this call adds to artifactsToGive.
        SetArtifactReward(mn, boss);

        UpdateNoText();
        // A boss shows the node's localized name; any other node shows the picture size, such as
        // "10x15".
        UpdateTopText(boss ? nodeMap.GetLastSelectedNode().mapNodeSO.nodeName.GetLocalizedString() : picrossSprite.width + "x" + picrossSprite.height, timeTook);

        // Give the rewards with delay for the animation
        StartCoroutine( SetBasePosItems( sceneTransition.GetMoveDuration() ));
        // Uses the same delay as the coroutine above, so the bars fill once the transition has
        // finished.
        GiveReward( timeAndMoneyReward.x, timeAndMoneyReward.y, itemPorcent, sceneTransition.GetMoveDuration());

        // hasPulled is still false here, so this only resets the skip button to its skip state.
        CheckIfAllRewardsTake();
        statsReward.SetUp(boss ? nodeMap.GetLastSelectedNode().mapNodeSO : mn.mapNodeSO, timeTook, mistakesCount, sceneTransition.GetMoveDuration());
    }

    private int GetItemPorcentWithDifficulty( int difficulty )
    {
        // Base chance is (difficulty + 1) * 9, so 9 at difficulty 0 and 54 at difficulty 5. An
        // owned Spiral Snail adds its rounded value: difficulty 3 gives 36, plus 12.4 rounded to
        // 12, for 48. The result is clamped to 0–100.
        int itemPorcent = (difficulty + 1) * 9;
        Artifact snail = artifactManager.GetArtifactWithSO( ASO_SpiralSnail );
        if ( snail != null )
        {
            int snailPorcent = Mathf.RoundToInt(snail.GetFloatValue());
            itemPorcent += snailPorcent;
        }
        return Mathf.Clamp(itemPorcent, 0, 100);
    }

    public void ResetRerollPrice()
    {
        rerollPrice = rerollBasePrice;
        UpdateRerollButtonPrice();
    }

    private void UpdateRerollButtonPrice()
    {
        rerollArtifactButton.SetPrice( rerollPrice );
    }

    private void UpdateTopText(string size, int timeTaken)
    {
        // Minutes and seconds are not zero-padded, so 125 shows "2:5s"; zero means no time was
        // recorded and shows "-".
        timeTakenText.text = timeTaken == 0 ? "-" : (timeTaken / 60) + ":" + (timeTaken % 60) + "s";
        sizeText.text = size;
    }

    public bool IsSetUp()
    {
        return isSetUp;
    }

    public void Skip()
    {
        // Undoes the "Item" sorting layer set in SetRewards.
        itemCanvas.sortingLayerName = "Default";

        // After a boss the floor-increase screen runs. Otherwise the node map returns, and on the
        // first floor with the tutorial on the next tutorial step loads for rows 1 and 3.
        if ( wasBoss )
        {
            sceneTransition.MoveIn(sceneTransition.floorIncreaseRoot);
            floorIncrease.StartFloorIncrease();
        }
        else
        {
            sceneTransition.MoveIn(sceneTransition.nodeMapRoot);
            if ( main.GetTutorialBool() && floorDock.GetFloor() == 0 ) // first floor and tuto on
            {
                if ( nodeMap.GetLastSelectedNode().mapPos.y == 1 || nodeMap.GetLastSelectedNode().mapPos.y == 3) // level 0 or 2
                {
                    tutorialManager.LoadTutorialStep();
                }
            }
        }
        wasBoss = false;
    }

    /// <summary>
    /// Waits the given delay, then calls SetBasePos on each filled item slot and skips empty ones.
    /// </summary>
    IEnumerator SetBasePosItems(float delay)
    {
        yield return new WaitForSeconds(delay);
        foreach (InventoryItem item in itemsToGive)
        {
            if ( item != null ) item.SetBasePos();
        }
    }

    /// <summary>
    /// Called when a new artifact is added
    /// </summary>
    public void AddArtifactUpdate()
    {
        // Refreshes the labels on offered artifacts and locks any offer whose owned copy has
        // reached its maximum.
        UpdateAllArtifactNewText();
        UpdateMaxArtifacts();
    }

    /// <summary>
    /// Returns false with a cancel sound and camera shake when no open roulette holds loot or the
    /// player cannot pay. Otherwise it charges the current price, raises it, redraws one artifact
    /// per rerollable roulette and spins only those roulettes.
    /// </summary>
    public bool Reroll()
    {
        RouletteLoot[] rerollableRouletteArray = GetRerollableRouletteArray();
        if ( rerollableRouletteArray.Length == 0 || ! inventoryDock.CanBuy(rerollPrice))
        {
            // The sound is skipped if it is already playing, so repeated presses do not stack it.
            if ( !SoundManager.Instance.IsOneShotSoundPlayingByName("Cancel") ) SoundManager.Instance.PlaySound2D("Cancel");
            PrimeTween.Tween.ShakeCamera(Camera.main, 1f);
            return false;
        }

        if ( !SoundManager.Instance.IsOneShotSoundPlayingByName("Button") ) SoundManager.Instance.PlaySound2D("Button");
        inventoryDock.AddMoney(-rerollPrice,true,false);

        // The raised price applies to the next reroll; this one was already charged at the old
        // price.
        rerollPrice = Mathf.RoundToInt(rerollPrice * rerollFactorByUse);
        UpdateRerollButtonPrice();
        // StartRouletteSpinCoroutine turns it back on after the last spin finishes.
        rerollButton.interactable = false;

        // Destroys every pending artifact object and empties the list, so the list is rebuilt with
        // exactly one entry per rerollable roulette, in the same order StartRouletteSpinCoroutine
        // indexes them.
        ResetAllArtifactToGive();

        for ( int i = 0; i < rerollableRouletteArray.Length; i++ )
        {
            // Each new draw is checked against the entries already added in this loop, so a capped
            // artifact cannot be offered past its cap within one reroll.
            GameObject newArtifact = GetNewRandomArtifact(true);
            Artifact newArtifactObject = null;
            if ( newArtifact != null )
            {
                newArtifactObject = newArtifact.GetComponent<Artifact>();
                // Moved far off-screen at unit scale; the spin later receives this object.
                newArtifact.transform.position = Vector2.one * 2000;
                newArtifact.transform.localScale = Vector3.one;
            }
            
            artifactsToGive.Add(newArtifactObject);
        }

        StartCoroutine(StartRouletteSpinCoroutine(rerollableRouletteArray, true));

        return true;
    }

    private void ResetAllArtifactToGive()
    {
        for ( int i = 0; i < artifactsToGive.Count; i++ )
        {
            if ( artifactsToGive[i] != null ) Destroy(artifactsToGive[i].gameObject);
        }
        artifactsToGive.Clear();
    }

    public void HighlightReroll(bool active)
    {
        // Turning the highlight on only marks rerollable roulettes, but turning it off clears all
        // of them so none stays lit.
        if ( active )
        {
            foreach ( RouletteLoot rouletteLoot in GetRerollableRouletteArray() ) rouletteLoot.Highlight(active);
        }
        else
        {
            for ( int i = 0; i < rouletteLootArray.Length; i++ )
            {
                rouletteLootArray[i].Highlight(active);
            }
        }
    }

    /// <summary>
    /// A roulette counts as rerollable only when it is open and still holds a loot object, which
    /// excludes slots already taken or drawn empty.
    /// </summary>
    private RouletteLoot[] GetRerollableRouletteArray()
    {
        List<RouletteLoot> rerollableRouletteList = new List<RouletteLoot>();
        for ( int i = 0; i < rouletteLootArray.Length; i++ )
        {
            RouletteLoot rouletteLootObject = rouletteLootArray[i];
            if ( rouletteLootObject.GetLootObject() != null && rouletteLootObject.IsOpen() ) rerollableRouletteList.Add( rouletteLootObject );
        }
        return rerollableRouletteList.ToArray();
    }

    private void UpdateAllArtifactNewText()
    {
        foreach ( Artifact artifact in artifactsToGive ) if ( artifact != null ) artifact.UpdateNewText();
    }

    /// <summary>
    /// An offered artifact is locked when the player already owns a different instance of the same
    /// SO that is at its maximum.
    /// </summary>
    private void UpdateMaxArtifacts()
    {
        foreach ( Artifact artifact in artifactsToGive )
        {
            if ( artifact != null )
            {
                Artifact obtainedArtifact = artifactManager.GetArtifactWithSO(artifact.GetArtifactSO());
                if ( obtainedArtifact != null && obtainedArtifact.IsMax() && obtainedArtifact != artifact )
                {
                    artifact.DisableArtifactFromPicking();
                }
            }
        }
    }

    /// <summary>
    /// Returns time in x and gold in y. A boss first selects its picture from the node map's
    /// picross difficulty index and scales both amounts by 1.7: a 15x15 at index 4 gives gold
    /// round(130 * 1.7) = 221 and time round(floor(225 / 2.5) * 1.7) = 153.
    /// </summary>
    private Vector2Int SetRewardText(MapNode mn = null, Texture2D picrossSprite = null, bool boss = false)
    {
        SoundManager.Instance.PlayMusic2D("Rewards", true);

        int goldReward = 0;
        int timeReward = 0;

        if (boss)
        {
            int picrossIndex = nodeMap.GetMNSOIndexPicrossDifficulty();
            main.SelectPicrossPNG(picrossIndex);
            goldReward = Mathf.RoundToInt(MoneyRewardOperation( main.GetPicrossPNG() ) * 1.7f); // Bonus boss reward
            timeReward = Mathf.RoundToInt(TimeRewardOperation( picrossIndex, main.GetPicrossPNG() ) * 1.7f);
        }
        else
        {
            timeReward = TimeRewardOperation( nodeMap.GetMNSOPuzzleDifficulty(mn.mapNodeSO), picrossSprite );
            goldReward = MoneyRewardOperation( picrossSprite );
        }
        
        // Amounts are written as |TIME|n| or |GOLD|n| tokens for
        // main.ConvertAmountStringWithArtifact, with mode 0 for the main line and 1 for the extra
        // line.
        rewardTimeText.text = string.Format("> {0} : |TIME|{1}|", ID_Time.GetLocalizedString(),timeReward);
        rewardTimeText.text =  main.ConvertAmountStringWithArtifact(rewardTimeText.text, 0);

        rewardTimeExtraText.text = "";
        // The extra line starts with one space for each character of the localized label.
        for ( int i = 0; i < ID_Time.GetLocalizedString().Length; i++ ) rewardTimeExtraText.text += " ";
        rewardTimeExtraText.text += string.Format("|TIME|{0}|", timeReward);
        rewardTimeExtraText.text =  main.ConvertAmountStringWithArtifact(rewardTimeExtraText.text, 1);

        rewardMoneyText.text = string.Format("> {0} : |GOLD|{1}|", ID_Gold.GetLocalizedString(), goldReward);
        rewardMoneyText.text =  main.ConvertAmountStringWithArtifact(rewardMoneyText.text, 0);

        rewardMoneyExtraText.text = "";
        for ( int i = 0; i < ID_Gold.GetLocalizedString().Length; i++ ) rewardMoneyExtraText.text += " ";
        rewardMoneyExtraText.text += string.Format("|GOLD|{0}|", goldReward);
        rewardMoneyExtraText.text =  main.ConvertAmountStringWithArtifact(rewardMoneyExtraText.text, 1);

        return new Vector2Int(timeReward,goldReward);
    }

    private void UpdateChooseText()
    {
        // Shows taken over maximum with the maximum in the accent color, such as
        // "1/<color=#...>3</color>" followed by the localized word.
        artifactChooseText.text = string.Format("{0}/<color=#{1}>{2}</color> {3}",
            artifactTookCount,
            Unity.VisualScripting.XColor.ToHexString(chooseTextExtraColor),
            maxSelectableArtifactCount,
            ID_Selected.GetLocalizedString());
    }

    // Set the artifact rewards
    private void SetArtifactReward(MapNode mn, bool isBoss = false)
    {
        // A null node is the boss path and uses the picture difficulty index instead.
        int difficulty = mn == null ? nodeMap.GetMNSOIndexPicrossDifficulty() : nodeMap.GetMNSOPuzzleDifficulty( mn.mapNodeSO );
        maxSelectableArtifactCount = GetArtifactSelectableCount(difficulty, isBoss);
        UpdateChooseText();

        // Opens min(max * 1.5, 8) slots, rounded up by the < test: a maximum of 1 gives 2 slots, 3
        // gives 5, and 6 or more gives 8. rouletteLootArray needs at least that many entries.
        for ( int i = 0; i < Mathf.Min(maxSelectableArtifactCount * 1.5f, 8f); i++ )
        {            
            RouletteLoot currentRouletteLoot = rouletteLootArray[i];
            SelectableDock selectableDock = currentRouletteLoot.GetSelectableDock();
            // Each used roulette's selectable joins the artifact dock, which ClearRewards resets
            // for the next set.
            artifactSelectableDock.AddSelectable(selectableDock.GetComponent<Selectable>());

            GameObject newArtifact = GetNewRandomArtifact(true);
            Artifact newArtifactObject = null;
            if ( main.GetTutorialBool() && floorDock.GetFloor() == 0 && nodeMap.GetLastSelectedNode().mapPos.y == 0) // first floor and tuto on
            {
                // In the first tutorial reward the draw is redone without the empty chance, so
                // each slot gets an artifact unless the retry limit in GetNewRandomArtifact is
                // reached.
                if ( newArtifact != null ) Destroy( newArtifact );
                newArtifact = GetNewRandomArtifact(false);
            }

            if ( newArtifact != null )
            {
                newArtifactObject = newArtifact.GetComponent<Artifact>();
                newArtifact.transform.position = Vector2.one * 2000;
                newArtifact.transform.localScale = Vector3.one;

                // Ties the artifact's navigation to the roulette it sits in.
                newArtifactObject.SetAfterSelectable(currentRouletteLoot.GetComponent<Selectable>());
            }
            artifactsToGive.Add(newArtifactObject);
        }

        CheckIfAllRewardsTake();
    }

    public int GetArtifactSelectableCount(int difficulty, bool isBoss)
    {
        // A boss allows floor * 1.5 rounded down, clamped to 2–8, so floor 3 allows 4 and floor 1
        // still allows 2. Other nodes allow difficulty + 1, clamped to 1–8. The field is
        // overwritten as well as returned.
        maxSelectableArtifactCount = isBoss ? Mathf.FloorToInt( floorDock.GetFloor() * 1.5f ) : difficulty + 1;
        maxSelectableArtifactCount = Mathf.Clamp(maxSelectableArtifactCount,isBoss ? 2 : 1 , 8);
        return maxSelectableArtifactCount;
    }

    /// <summary>
    /// Return an artifact with a distribution
    /// </summary>
    /// <returns></returns>
    private GameObject GetNewRandomArtifact(bool canNull = true)
    {
        if ( canNull && UnityEngine.Random.value > artifactDropRateByDraw ) return null; // Chance for return null

        GameObject newArtifact = null;
        ArtifactSO artifactSO;

        int loopCount = 0;
        bool goodArtifact = false;
        // Each pass destroys the previous rejected instance, then draws a random artifact. A draw
        // is rejected when its SO has a cap (z > 0) and the owned obtain count plus the copies
        // already pending would reach it. The tenth pass returns null, so at most nine instances
        // are tried.
        while ( !goodArtifact )
        {
            goodArtifact = true;

            if (newArtifact != null ) Destroy( newArtifact );

            loopCount++;
            if (loopCount >= 10)
            {
                // Can't find a corrrect Artifact
                Debug.Log("Can't find a correct Artifact to instantiate");
                return null;
            }

            newArtifact = artifactManager.InstantiateArtifact(null);
            artifactSO = newArtifact.GetComponent<Artifact>().GetArtifactSO();

            // Check for extra
            if ( artifactSO.GetOptionalBaseExtraMaxValue().z > 0)
            {
                int specificArtifactToGive = GetSpecificArtifactToGiveCount( artifactSO );
                Artifact obtainedSpecificArtifact = artifactManager.GetArtifactWithSO( artifactSO );
                if ( obtainedSpecificArtifact != null ) {
                    // With a cap of 3, an owned copy obtained twice and one copy already pending
                    // gives 2 + 1 >= 3, so the draw is rejected.
                    if ( obtainedSpecificArtifact.GetObtainCount() + specificArtifactToGive >= artifactSO.GetOptionalBaseExtraMaxValue().z ) goodArtifact = false;
                }else if ( specificArtifactToGive >= artifactSO.GetOptionalBaseExtraMaxValue().z ) goodArtifact = false;
            }
        }
        return newArtifact;
    }

    /// <summary>
    /// return the artifact count of a specific SO in the artifactsToGive List
    /// </summary>
    /// <param name="artifactSO"></param>
    /// <returns></returns>
    private int GetSpecificArtifactToGiveCount(ArtifactSO artifactSO)
    {
        int count = 0;
        for ( int i = 0; i < artifactsToGive.Count; i++ )
        {
            // Null slots, taken or empty, are not counted.
            if ( artifactsToGive[i] != null && artifactsToGive[i].GetArtifactSO() == artifactSO ) count++;
        }
        return count;
    }

    /// <summary>
    /// Spin the given roulettes with the artifacts to give
    /// </summary>
    /// <param name="rouletteToSpinArray"></param>
    private IEnumerator StartRouletteSpinCoroutine( RouletteLoot[] rouletteToSpinArray, bool reroll)
    {
        // The first pass destroys any loot object in the given roulettes that is still a pending
        // offer and remembers the last open roulette. The second pass spins each open roulette 0.3
        // s apart with artifactsToGive[i]. artifactsToGive therefore needs an entry at the index
        // of every open roulette in the array.
        if ( rouletteToSpinArray.Length == 0 ) yield break;

        rerollButton.interactable = false;

        List<ArtifactSO> allArtifactPossible = artifactManager.GetAllDropableArtifacts();
        RouletteLoot lastRoulette = null;

        for ( int i = 0; i < rouletteToSpinArray.Length; i++ )
        {
            // Clear all past artifacts
            RouletteLoot rouletteLoot = rouletteToSpinArray[i];
            GameObject lootObject = rouletteLoot.GetLootObject();
            if ( lootObject != null )
            {
                Artifact artifact = lootObject.GetComponent<Artifact>();
                if ( artifact != null && artifactsToGive.Contains( artifact ) )
                {
                    Debug.Log(lootObject.name);
                    Destroy( lootObject );
                }
            }

            if ( rouletteLoot.IsOpen() )
            {
                lastRoulette = rouletteLoot;
            }
        }

        for ( int i = 0; i < rouletteToSpinArray.Length; i++ )
        {
            RouletteLoot rouletteLoot = rouletteToSpinArray[i];
            if (rouletteLoot.IsOpen())
            {
                // Only a reroll rebuilds the strip of artifacts shown during the spin.
                if ( reroll ) rouletteLoot.GenerateVerticalLine(allArtifactPossible, true);
                rouletteLoot.SpinRoulette(allArtifactPossible, artifactsToGive[i] == null ? null : artifactsToGive[i].gameObject);

                // When the last open roulette starts, the coroutine waits its spin time,
                // re-enables reroll and exits, so the check after the loop only runs when no
                // roulette was open.
                if ( lastRoulette != null && rouletteLoot == lastRoulette )
                {
                    yield return new WaitForSeconds( rouletteLoot.GetSpinDuree() );
                    rerollButton.interactable = true;
                    yield break;
                }

                yield return new WaitForSeconds(0.3f);
            }    
        }

        CheckIfAllRewardsTake();
    }

    /// <summary>
    /// Is called when an artifact is selected
    /// </summary>
    public void CheckIfAllRewardsTake()
    {
        // Once the maximum is taken, every remaining offer is locked, each 0.1 s after the
        // previous one, and only once per set.
        if ( artifactTookCount >= maxSelectableArtifactCount && !areArtifactDisable )
        {
            areArtifactDisable = true;
            int counter = 0;
            for ( int i = 0; i < artifactsToGive.Count; i++ )
            {
                if ( artifactsToGive[i] != null )
                {
                    artifactsToGive[i].DisableArtifactFromPicking(counter * 0.1f);
                    counter++;
                }                
            }
        }

        bool verifyArtifact = true;
        // True when every entry is null, meaning nothing remains to take.
        foreach( Artifact artifact in artifactsToGive ) if ( artifact != null ) verifyArtifact = false;

        // After the first pull, running out of artifacts or reaching the maximum retires the lever
        // and closes the grids. The skip button becomes continue only if no item slot is filled,
        // and the return keeps it from being swapped back to skip.
        if ( verifyArtifact || artifactTookCount >= maxSelectableArtifactCount )
        {
            if ( hasPulled )
            {
                rerollButton.interactable = false;
                rerollArtifactButton.SetActivePriceText(false);
                rerollArtifactButton.DisableLever();

                CloseAllRouletteLoot();

                if ( !IsThereItemToGive() ) skipButton.GetComponent<SkipWindowButton>().SwapToContinue();
                return;
            }
        }

        skipButton.GetComponent<SkipWindowButton>().SwapToSkip(true);
    }

    private bool IsThereItemToGive()
    {
        for ( int i = 0; i < 3; i++ )
        {
            if ( itemsToGive[i] != null ) return true;
        }
        return false;
    }

    public void UseArtifactVerification(Artifact artifact)
    {
        // Ignores artifacts not offered by this screen. The taken artifact leaves its roulette,
        // its list entry and every selectable dock, and the checks then run on the updated state.
        if ( artifactsToGive.Contains(artifact) )
        {
            artifactTookCount++;
            selectedSlotVerticalLine.MoveToNextIndex();
            UpdateChooseText();

            // Remove the artifact prefab in a RouletteLoot
            for ( int r = 0; r < rouletteLootArray.Length; r++ )
            {
                RouletteLoot rouletteLootObject = rouletteLootArray[r];
                GameObject lootObject = rouletteLootObject.GetLootObject(); 
                if ( lootObject != null && lootObject.GetComponent<Artifact>() == artifact )
                {
                    rouletteLootObject.RemoveLootObject(false);
                    break;
                }
            }

            // Nulled rather than removed to keep indices aligned with rouletteLootArray.
            artifactsToGive[artifactsToGive.IndexOf(artifact)] = null;

            // Erase Selectable
            Selectable artifactSelectable = artifact.GetComponent<Selectable>();
            for ( int r = 0; r < rouletteLootArray.Length; r++ )
            {
                rouletteLootArray[r].GetSelectableDock().RemoveSelectable( artifactSelectable );
            }

            // With a controller the focused object has just gone, so focus moves to the nearest
            // selectable at the cursor.
            if ( ManageOnlyController.IsControllerActive() )
            {
                autoRefocusNavigation.RefocusNearestPos(navigationCursor.GetCursorPosition());
            }
            
            CheckIfAllRewardsTake();
            UpdateAllArtifactNewText();
            UpdateMaxArtifacts();
        }
    }

    public void UseItemVerification(InventoryItem item)
    {
        // Ignores items not in the three reward slots and clears the first matching slot along
        // with its wheel highlight.
        if ( itemsToGive.Contains(item) )
        {
            for ( int i = 0; i < 3; i++ )
            {
                if ( itemsToGive[i] == item )
                {
                    // Rewards are rechecked after this slot is nulled, so taking the last item shows Continue.
                    itemsToGive[i] = null;
                    CheckIfAllRewardsTake();
                    itemRoulette.StopHighlightParticle(i);
                    break;
                }
            }
        }
    }

    private ItemSO[] GetDropableItemArray(int difficulty = -1)
    {
        // Keeps only the inventory's droppable item types that CanUnlock accepts with the global
        // stats.
        List<ItemSO> dropableItemSOList = new List<ItemSO>();
        ItemSO[] itemArray = inventoryDock.GetAllDropableItemSO();
        foreach( ItemSO item in itemArray )
        {
            if (IsItemSODropable(item)) dropableItemSOList.Add( item );
        }

        return dropableItemSOList.ToArray();
    }

    private bool IsItemSODropable(ItemSO itemSO)
    {
        return itemSO.CanUnlock( globalStats );
    }

    /// <summary>
    /// Return a new Item using the inventory
    /// </summary>
    /// <returns></returns>
    public GameObject GetNewRandomItem( float targetValue = -1, ItemSO[] specificItemArray = null , float sigma = -1)
    {
        // A given list is filtered the same way and falls back to every droppable item when
        // nothing in it passes. A target value of -1 picks uniformly; any other value uses the
        // Gaussian price weighting with the given sigma or itemSigmaFactor.
        List<ItemSO> specificDropableItemSOList = new List<ItemSO>();

        // Add only dropable ItemSOs in the specificItemArray
        if (specificItemArray != null)
        {
            for (int i = 0; i < specificItemArray.Length; i++)
            {
                ItemSO itemSO = specificItemArray[i];
                if (IsItemSODropable(itemSO)) specificDropableItemSOList.Add(itemSO);
            }
        }

        ItemSO[] playerInventoryDropableItemSOArray = specificDropableItemSOList.ToArray();
        if ( playerInventoryDropableItemSOArray.Length == 0 ) playerInventoryDropableItemSOArray = GetDropableItemArray();

        ItemSO randomItemSO = null;
        if ( targetValue != -1 )
        {
            randomItemSO = ChooseItemByValue(playerInventoryDropableItemSOArray, targetValue , sigma != -1 ? sigma : itemSigmaFactor);
        }
        else
        {
            randomItemSO = playerInventoryDropableItemSOArray[Random.Range(0, playerInventoryDropableItemSOArray.Length)];
        }

        if ( randomItemSO != null )
        {
            // Created at the origin with unit scale; the caller places it and may register it with
            // AddItemToGive.
            GameObject newItem = Instantiate(itemPrefab, Vector3.zero, Quaternion.identity);
            newItem.transform.localScale = Vector3.one;
            newItem.GetComponent<InventoryItem>().SetItemSO(randomItemSO);
            return newItem;
        }
        else
        {
            return null;
        }
    }

    public void AddItemToGive(InventoryItem item , int index)
    {
        itemsToGive[index] = item;
    }

    /// <summary>
    /// Each item gets the weight exp(-(price - target)^2 / (2 sigma^2)), so with sigma 250 and
    /// target 100, a price of 100 weighs 1 and a price of 350 weighs about 0.61. A uniform point in
    /// the weight total then picks the item whose running sum first reaches it.
    /// </summary>
    private ItemSO ChooseItemByValue(ItemSO[] itemList, float targetValue , float sigma = 100f)
    {
        int n = itemList.Length;
        float[] weights = new float[n];
        float totalWeight = 0f;

        // Calculate weight for each element
        for ( int i = 0; i < n; i++)
        {
            float price = itemList[i].GetPrice();
            float delta = price - targetValue;
            float weight = Mathf.Exp(-(delta * delta) / (2f * sigma * sigma));
            
            weights[i] = weight;
            totalWeight += weight;
        }

        // Roulette selection based on weights
        float randomPoint = Random.value * totalWeight;
        float accumulated = 0f;

        for ( int i = 0; i < n; i++)
        {
            accumulated += weights[i];
            if (randomPoint <= accumulated)
                return itemList[i];
        }

        // In case of rounding error, return last element
        return itemList[n - 1];
    }


    /// <summary>
    /// Resets every piece of per-set state so SetRewards starts from an empty screen, with all item
    /// slots emptied and the reroll lever back to its first pull.
    /// </summary>
    private void ClearRewards()
    {
        // Removes all artifact objects parented to the container, whether or not they are still
        // listed.
        foreach ( Transform t in artifactContainer ) Destroy( t.gameObject );
        foreach ( GameObject g in backItems ) Destroy( g );

        isSetUp = false;
        isItemSpinFinished = false;
        hasPulled = false;
        skipButton.interactable = false;

        goldReward.ResetFill();

        artifactsToGive.Clear();
        backItems.Clear();

        ResetAllRouletteLoot();
        artifactTookCount = 0;
        maxSelectableArtifactCount = 0;
        areArtifactDisable = false;

        artifactSelectableDock.ResetSelectable();
        rerollArtifactButton.SetFirstPull(true);

        for ( int i = 0; i < 3; i++ )
        {
            itemsToGive[i] = null;
        }
    }

    private void ResetAllRouletteLoot()
    {
        maxSelectedSlotVerticalLine.ResetIndex();
        selectedSlotVerticalLine.ResetIndex();
        foreach ( RouletteLoot rouletteLoot in rouletteLootArray) rouletteLoot.Reset();
    }

    private void CloseAllRouletteLoot()
    {
        for ( int i = 0; i < rouletteLootArray.Length; i++ )
        {
            // Closes each grid by name 0.1 s after the previous one.
            rouletteLootArray[i].Invoke("CloseGrid", i*0.1f);
        }
    }

    /// <summary>
    /// Fills happen after the delay, but the skip button and the reset of the bars and wheel take
    /// effect right away.
    /// </summary>
    private void GiveReward(int timeReward, int goldReward, int itemPorcent, float delay = 0)
    {
        StartCoroutine(GiveRewardDelay(timeReward, goldReward, itemPorcent, delay));
        skipButton.interactable = true;
        rerollArtifactButton.SetFirstPull(true);
        this.timeReward.ResetFill();
        this.goldReward.ResetFill();
        itemRoulette.ResetWheel();
    }

    public void SetSkipButtonInteractable(bool active)
    {
        // Enabling is ignored until the artifacts have been pulled and the item spin has ended;
        // disabling always applies.
        if ( active ) if ( !hasPulled || !isItemSpinFinished ) return;
        skipButton.interactable = active;
    }

    public void SetIsItemSpinFinished()
    {
        isItemSpinFinished = true;
    }

    private void OpenRoulettesToSpin()
    {
        // One roulette per entry, counting null entries, opened 0.1 s apart and told its position
        // out of the total.
        int rouletteToSpinCount = artifactsToGive.Count;

        maxSelectedSlotVerticalLine.GetDurationByIndex(); // Reset Index
        // Moves the maximum marker to the allowed pick count.
        maxSelectedSlotVerticalLine.MoveToIndex(maxSelectableArtifactCount);

        List<ArtifactSO> allArtifactPossible = artifactManager.GetAllDropableArtifacts();
        for ( int i = 0; i < rouletteToSpinCount; i++ )
        {
            RouletteLoot rouletteLoot = rouletteLootArray[i];
            rouletteLoot.OpenGridWithDelay(allArtifactPossible, i * 0.1f);
            rouletteLoot.SetArrow(i, rouletteToSpinCount);
        }
    }

    /// <summary>
    /// Runs after the transition: fills the bars, sets the item wheel from the percentage, marks
    /// the screen as set up and opens the roulettes.
    /// </summary>
    IEnumerator GiveRewardDelay(int timeReward, int goldReward, int itemPorcent, float delay)
    {
        yield return new WaitForSeconds(delay);
        this.timeReward.FillIn( timeReward );
        this.goldReward.FillIn( goldReward );
        itemRoulette.SetWheel( itemPorcent , true);
        isSetUp = true;
        OpenRoulettesToSpin();
        StartCoroutine( LoadTutorialStep() );

        yield return new WaitForSeconds(3f);
    }

    IEnumerator LoadTutorialStep()
    {
        // With five offers this waits 0.6 s, just past the 0.1 s opening stagger in
        // OpenRoulettesToSpin.
        yield return new WaitForSeconds((artifactsToGive.Count + 1) * 0.1f); // Active tuto after all artifact is spawned

        if ( main.GetTutorialBool() && floorDock.GetFloor() == 0 ) // first floor and tuto on
        {
            if ( nodeMap.GetLastSelectedNode().mapPos.y == 0 || nodeMap.GetLastSelectedNode().mapPos.y == 4 ) // level 0 or 4
            {
                tutorialManager.LoadTutorialStep();
            }
        }
    }

    public void StartFirstArtifactPull()
    {
        // Set before enabling skip so the hasPulled gate passes; the first spin goes over the
        // whole roulette array without rebuilding the strips.
        hasPulled = true;
        SetSkipButtonInteractable(true);
        StartCoroutine(StartRouletteSpinCoroutine(rouletteLootArray, false));
    }

    [ContextMenu("Debug Print Time Rewards Per Puzzle")]
    public void DebugPrintTimeReward()
    {
        string debug = "";
        Vector2Int[] puzzleSizes = new Vector2Int[] {
            Vector2Int.one * 5,
            new Vector2Int(5,10),
            Vector2Int.one * 10,
            new Vector2Int(15,10),
            Vector2Int.one * 15,
            Vector2Int.one * 20
            };

        for ( int i = 0; i < 6; i++ )
        {
            float extraValue = 1f;
            Vector2Int size = puzzleSizes[i];
            int time = Mathf.FloorToInt(puzzleSizes[i].x * puzzleSizes[i].y / (extraValue * timeRewardDifficultyFactor[i]) );

            debug += string.Format("Puzzle {0} : {1} minutes {2} seconds\n", i, time / 60, time % 60);
        }

        Debug.Log(debug);
    }

    private int TimeRewardOperation(int difficulty, Texture2D picrossSprite)
    {
        float extraValue = 1f;
        // Cell count divided by the difficulty factor, rounded down; difficulty must be 0–5 to
        // index timeRewardDifficultyFactor.
        return Mathf.FloorToInt(picrossSprite.height * picrossSprite.width / (extraValue * timeRewardDifficultyFactor[difficulty]) );
    }

    public int TimeBaseRewardWithSize(int difficulty, Vector2Int size )
    {
        float extraValue = 1f;
        return Mathf.FloorToInt(size.x * size.y / (extraValue * timeRewardDifficultyFactor[difficulty]) );
    }

    /// <summary>
    /// Converts the same chance used by SetRewards into the item wheel's luck value.
    /// </summary>
    public int GetItemLuckWithDifficulty(int difficulty)
    {
        return itemRoulette.GetItemLuck(GetItemPorcentWithDifficulty(difficulty));
    }

    private int MoneyRewardOperation(Texture2D picrossPNG)
    {
        Vector2Int size = new Vector2Int( picrossPNG.width, picrossPNG.height );
        return MoneyBaseRewardWithSize(size);
    }

    /// <summary>
    /// Only the six standard areas map to a difficulty; any other area falls back to index 0 and
    /// pays 25. Orientation is ignored, so 10x15 pays the same as 15x10.
    /// </summary>
    public int MoneyBaseRewardWithSize(Vector2Int size)
        {
            // Difficulty based on the picross size
            int difficulty = 0;
            switch ( size.x * size.y )
            {
                case 25: // 5x5
                    difficulty = 0; break;

                case 50: // 5x10
                    difficulty = 1; break;

                case 100: // 10x10
                    difficulty = 2; break;

                case 150: // 15x10
                    difficulty = 3; break;

                case 225: // 15x15
                    difficulty = 4; break;

                case 400: // 20x20
                    difficulty = 5; break;

            }
            return MoneyBaseRewardWithDifficulty(difficulty);
        }

        public int MoneyBaseRewardWithDifficulty(int difficulty)
        {
            // difficulty must be 0–5 to index goldRewardArray.
            return goldRewardArray[difficulty];
        }

        private void UpdateNoText()
        {
            // Shows the no-item label when all three item slots are empty at the time of the call.
            noItemText.gameObject.SetActive(!IsThereItemToGive());
        }
}
