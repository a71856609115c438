/*
 * Owns the run's collection of artifacts and the dock that shows them. Awake loads every
 * ArtifactSO under a Resources folder and keeps only those with a localized name and description;
 * that list feeds the weighted random loot roll in InstantiateArtifact and the droppable and
 * unlock queries. AddArtifact either merges a newcomer into an owned copy or flies it to a
 * placeholder kept as the grid's last child, then parents it there after 0.2 s and registers it
 * with the SelectableDock. artifactsObtainedList and pageIndex are shared by the count, lookup and
 * paging methods, and MoveContainer slides the grid by whole pages while toggling the arrows.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PrimeTween;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.SmartFormat.PersistentVariables;
using UnityEngine.UI;

/// <summary>
/// Pairs one ArtifactSO with the event that CallArtifactCountEvent fires for it; the pairs are
/// filled in the Inspector.
/// </summary>
[System.Serializable]
public class ArtifactSOCountAction
{
    public ArtifactSO countActionASO;
    public UnityEngine.Events.UnityEvent countActionEvent;
}

public class ArtifactManager : MonoBehaviour
{
    [SerializeField] private float moveSpeed = 30f;
    /// <summary>
    /// Artifacts per page; MoveContainer also uses it for the page width, at 20 units per artifact.
    /// </summary>
    [SerializeField] private int maxArtifactByLine = 18;
    [SerializeField] private string artifactSODirectoryPath = "ArtifactSO/Finished";
    [SerializeField] private GameObject artifactPrefab;
    [SerializeField] private HorizontalLayoutGroup gridLayout;
    [SerializeField] private GameObject invisiblePosGridLayoutPrefab;
    [SerializeField] private LocalizedString artifactInDockDescriptionSuffix;
    [SerializeField] Transform artifactCountLayout;
    /// <summary>
    /// Empty child kept last in the grid; newly obtained artifacts fly to its position before being
    /// parented.
    /// </summary>
    private GameObject invisiblePosGridLayout;
    private List<ArtifactSO> allArtifactSOList = new();
    /// <summary>
    /// Weights for Common, Uncommon, Rare and Legendary, indexed by the ArtifactRarity integer
    /// value, so the order must match the enum. Only their ratio matters, not their sum.
    /// </summary>
    [SerializeField] private List<float> rarityDropRate = new List<float>() {65f, 25f, 9f, 1f};
    private List<Artifact> artifactsObtainedList = new();
    private RewardsManager rewardsManager;

    [SerializeField] private ArtifactMoveArrow leftArrow;
    [SerializeField] private ArtifactMoveArrow rightArrow;
    [SerializeField] private GlobalStatsSO globalStats;
    /// <summary>
    /// Current page slide; it is stopped before a new one starts so two tweens never drive the
    /// position at once.
    /// </summary>
    private Tween pageTween;
    [SerializeField] private LocalizedString ID_FirstDiscovery;

    [SerializeField] private SelectableDock selectableDock;
    private int pageIndex = 0;

    private UnlockPopupManager unlockPopupManager;
    private void Awake()
    {
        rewardsManager = FindFirstObjectByType<RewardsManager>();
        unlockPopupManager = FindFirstObjectByType<UnlockPopupManager>();
        // Created before any artifact arrives so the first one has a target position.
        invisiblePosGridLayout = Instantiate(invisiblePosGridLayoutPrefab, gridLayout.transform);
        LoadAllArtifactSO();
        // Runs after loading so every later query sees only localized artifacts.
        CheckIfLocalizeArtifactGood();
    }

    public void Start()
    {
        ResetMoveArrow();
    }

    /// <summary>
    /// Counts artifacts whose unlock conditions globalStats meets; artifacts with no conditions, or
    /// with a single DemoCondition, are left out of the count.
    /// </summary>
    public int GetUnlockedArtifactCount()
    {
        int i = 0;
        foreach (var artifact in allArtifactSOList)
        {
            var conditions = artifact.GetUnlockConditions();
            if (conditions.Length == 0)
                continue;

            if (conditions.Length == 1 && conditions[0] is DemoCondition)
                continue;

            if (artifact.CanUnlock(globalStats))
            {
                i++;
            }
        }

        return i;
    }
    
    [SerializeField] ArtifactSOCountAction[] artifactSOActions;
    /// <summary>
    /// Fires the event of the first entry whose SO matches and whose event is set, and returns
    /// true; a matching entry with a null event is passed over and the search goes on. No match
    /// logs an error and returns false.
    /// </summary>
    public bool CallArtifactCountEvent(ArtifactSO artifactSO)
    {
        if (artifactSO == null)
        {
            Debug.LogError("Artifact SO null reference");
            return false;
        }
        for (int i = 0; i < artifactSOActions.Length; i++)
        {
            ArtifactSOCountAction asoAction = artifactSOActions[i];
            if (asoAction.countActionASO == artifactSO)
            {
                UnityEngine.Events.UnityEvent uEvent = asoAction.countActionEvent;
                if (uEvent != null)
                {
                    uEvent.Invoke();
                    return true;
                }
            }
        }
        Debug.LogError("No " + artifactSO.name + " Count Event set in Artifact Manager");
        return false;
    }
    
    /// <summary>
    /// Subtracts one child for the placeholder. Example: 37 children and 18 per line give
    /// ceil(36/18) = 2 pages. An empty dock is one page.
    /// </summary>
    private int GetPageCount()
    {
        return Mathf.Max(1, Mathf.CeilToInt((float)(gridLayout.transform.childCount - 1) / maxArtifactByLine));
    }

    public void MoveContainer(int amount, bool instant = false, bool firstSetup = false)
    {
        int artifactCount = gridLayout.transform.childCount;
        RectTransform gridRect = gridLayout.GetComponent<RectTransform>();
        // The page index is clamped, so pressing past either end leaves it unchanged: amount -1 on
        // page 0 stays 0.
        pageIndex = Mathf.Clamp(pageIndex + amount, 0, GetPageCount() - 1);
        if (pageTween.isAlive)
        {
            pageTween.Stop();
        }
        // Target x is -page × 20 × per-line; with 18 per line, page 2 sits at -720. instant gives
        // a duration of 0.
        pageTween = Tween.Custom(gridRect.anchoredPosition,
            new Vector2(-pageIndex * 20f * maxArtifactByLine, gridRect.anchoredPosition.y),
            instant ? 0f : 1f,
            newVal => { gridRect.anchoredPosition = newVal; }, Ease.InOutCubic);
        ResetMoveArrow();
        selectableDock.SetPage(pageIndex, firstSetup);
    }

    /// <summary>
    /// Hides the left arrow on the first page and the right arrow on the last; with a single page
    /// both are hidden.
    /// </summary>
    void ResetMoveArrow()
    {
        leftArrow.gameObject.SetActive(pageIndex != 0);
        rightArrow.gameObject.SetActive(pageIndex != GetPageCount() - 1);
    }
    
    public void ResetArtifacts()
    {
        // Works on a copy and clears the list first, so the loop does not walk the list being
        // emptied and lookups already see no artifacts.
        List<Artifact> artifactsObtainedListCopy = new List<Artifact>(artifactsObtainedList);
        artifactsObtainedList.Clear();
        foreach (Artifact artifact in artifactsObtainedListCopy)
        {
            ArtifactCount artifactCount = artifact.GetArtifactCount();
            if (artifactCount != null)
            {
                Destroy(artifactCount.gameObject);
            }
            
            // The same StartAction call that AddArtifactCoroutine makes when an artifact enters
            // the dock is made again on removal.
            artifact.GetArtifactSO().StartAction();
            Debug.Log(artifact.gameObject);
            Destroy(artifact.gameObject);
        }
        selectableDock.ResetSelectable();
    }
    void LoadAllArtifactSO()
    {
        allArtifactSOList.Clear();
        List<Object> artifactSOList = new();
        // Loads every ArtifactSO asset under the Resources path; the Clear above makes repeated
        // loads replace the list rather than append to it.
        artifactSOList.AddRange(Resources.LoadAll(artifactSODirectoryPath, typeof(ArtifactSO)));
        foreach (var artifactSOObject in artifactSOList)
        {
            allArtifactSOList.Add((ArtifactSO)artifactSOObject);
        }
    }

    void CheckIfLocalizeArtifactGood()
    {
        List<ArtifactSO> goodArtifactSOList = new List<ArtifactSO>();
        foreach (ArtifactSO artifactSO in allArtifactSOList)
        {
            // Artifacts lacking a localized description or name are dropped from all later
            // lookups.
            if (artifactSO.GetDescription() != null && artifactSO.GetName() != null)
            {
                goodArtifactSOList.Add(artifactSO);
            }
        }
        allArtifactSOList = goodArtifactSOList;
    }

    /// <summary>
    /// Lists lootable, unlocked artifacts whose prerequisite artifact, if any, is owned. Unlike the
    /// roll in InstantiateArtifact, it keeps artifacts already owned at max.
    /// </summary>
    public List<ArtifactSO> GetAllDropableArtifacts()
    {
        List<ArtifactSO> dropableArtifactSO = new List<ArtifactSO>();
        foreach (ArtifactSO artifactSO in allArtifactSOList)
        {
            if (artifactSO.GetCanBeLoot() && artifactSO.CanUnlock(globalStats))
            {
                bool allPrerequisitesOK = true;
                
                ArtifactSO prerequisiteSO = artifactSO.GetNeedArtifactSOToDrop();
                if (prerequisiteSO != null)
                {
                    if (GetArtifactWithSO(prerequisiteSO) == null)
                    {
                        allPrerequisitesOK = false;
                    }
                }

                if (allPrerequisitesOK)
                {
                    dropableArtifactSO.Add(artifactSO);
                }
            }
        }

        return dropableArtifactSO;
    }
    public Transform GetArtifactCountLayout()
    {
        return artifactCountLayout;
    }
    void RefreshArtifactLocalizationTable()
    {
        foreach (var artifactSO in allArtifactSOList)
        {
            artifactSO.GetName();
        }
    }


    /// <summary>
    /// With an artifactModel the selection is skipped and that exact SO is instantiated, at max or
    /// not. Otherwise a rarity is rolled, candidates are filtered and one of the rolled rarity is
    /// picked at random. The new object is not parented, so callers place it.
    /// </summary>
    public GameObject InstantiateArtifact(ArtifactSO artifactModel = null,
        List<ArtifactRarity> specificRarity = null)
    {
        ArtifactSO artifactSO = artifactModel;
        if (artifactModel == null)
        {
            List<ArtifactSO> artifactSOListFiltred = new List<ArtifactSO>();

            ArtifactRarity rarity = ArtifactRarity.Common;
            float randomValue;
            if (specificRarity == null)
            {
                // Weighted roll over all four rarities. With the default weights 65, 25, 9, 1 the
                // sum is 100: a roll of 70 passes 65 but not 90, giving Uncommon; 99.5 passes 99,
                // giving Legendary.
                float rarityDropRateSum = rarityDropRate[0] + rarityDropRate[1] + rarityDropRate[2] + rarityDropRate[3];
                randomValue = Random.Range(0, rarityDropRateSum);
                float limit = 0;

                limit += rarityDropRate[0];
                if (randomValue < limit)
                {
                    rarity = ArtifactRarity.Common;
                }
                else
                {
                    limit += rarityDropRate[1];
                    if (randomValue < limit)
                    {
                        rarity = ArtifactRarity.Uncommon;
                    }
                    else
                    {
                        limit += rarityDropRate[2];
                        if (randomValue < limit)
                        {
                            rarity = ArtifactRarity.Rare;
                        }
                        else
                        {
                            rarity = ArtifactRarity.Legendary;
                        }
                    }
                }
            }
            else
            {
                // Only the listed rarities take part. Example: Rare and Legendary sum to 10; a
                // roll of 9.5 passes 9 and stops at 10, so Legendary.
                float rarityDropRateSum = 0;
                foreach (ArtifactRarity artifactRarityToCheck in specificRarity)
                {
                    rarityDropRateSum += rarityDropRate[(int)artifactRarityToCheck];
                }

                randomValue = Random.Range(0, rarityDropRateSum);
                float limit = 0;

                foreach (ArtifactRarity artifactRarityToCheck in specificRarity)
                {
                    limit += rarityDropRate[(int)artifactRarityToCheck];
                    if (randomValue <= limit)
                    {
                        rarity = artifactRarityToCheck;
                        break;
                    }
                }
            }

            // Candidates must be lootable, unlocked, within the allowed rarities if a list is
            // given, have their prerequisite owned, and not be owned at max.
            foreach (ArtifactSO artifactSOToCheck in allArtifactSOList)
            {
                if (artifactSOToCheck.GetCanBeLoot() && artifactSOToCheck.CanUnlock(globalStats))
                {
                    if ((specificRarity != null && specificRarity.Contains(artifactSOToCheck.GetArtifactRarity())) || specificRarity == null)
                    {
                        bool allPrerequisitesOK = true;

                        ArtifactSO prerequisiteSO = artifactSOToCheck.GetNeedArtifactSOToDrop();
                        if (prerequisiteSO != null)
                        {
                            if (GetArtifactWithSO(prerequisiteSO) == null)
                            {
                                allPrerequisitesOK = false;
                            }
                        }

                        if (allPrerequisitesOK)
                        {
                            {
                                Artifact artifactInDock = GetArtifactWithSO(artifactSOToCheck);
                                if (artifactInDock != null)
                                {
                                    if (!artifactInDock.IsMax())
                                    {
                                        artifactSOListFiltred.Add(artifactSOToCheck);
                                    }
                                }
                                else
                                {
                                    artifactSOListFiltred.Add(artifactSOToCheck);
                                }
                            }
                        }
                    }
                }
            }

            if (artifactSOListFiltred.Count > 0)
            {
                List<ArtifactSO> artifactSOListByRarity = new List<ArtifactSO>();
                
                foreach (ArtifactSO artifactSOToCheck in artifactSOListFiltred)
                {
                    if (artifactSOToCheck.GetArtifactRarity() == rarity)
                    {
                        artifactSOListByRarity.Add(artifactSOToCheck);
                    }
                }

                // No candidate has the rolled rarity. With a list, that rarity is removed from the
                // caller's own list and the roll repeats over what is left, falling back to any
                // rarity once the list is empty; without a list, the roll simply repeats.
                if (artifactSOListByRarity.Count == 0)
                {
                    if (specificRarity != null)
                    {
                        specificRarity.Remove(rarity);
                        if (specificRarity.Count > 0)
                        {
                            return InstantiateArtifact(null, specificRarity);
                        }

                        return InstantiateArtifact();
                    }

                    return InstantiateArtifact();
                }

                artifactSO = artifactSOListByRarity[Random.Range(0, artifactSOListByRarity.Count)];
            }
            else
            {
                // No candidate at all: a restricted roll retries with no restriction, while an
                // unrestricted one returns null, so callers must handle null.
                if (specificRarity != null)
                {
                    return InstantiateArtifact();
                }

                return null;
            }
        }

        GameObject artifact = Instantiate(artifactPrefab);
        artifact.GetComponent<Artifact>().SetArtifactSO(artifactSO);
        return artifact;
    }

    public string GetArtifactInDockDescriptionSuffix()
    {
        // The click hint follows the active input: a controller swaps the mouse sprite for the A
        // button sprite.
        string keyActionIconUsed = "<sprite name=\"Controls_Mouse_LeftClick\">";
        if (ManageOnlyController.IsControllerActive())
        {
            keyActionIconUsed = "<sprite name=\"SteamDeck_Controls_A\">";
        }
        
        // A fresh LocalizedString for the same table entry carries the sprite as the leftClick
        // variable, so the serialized field is left unchanged; the result is prefixed with two
        // line breaks.
        LocalizedString suffix = new LocalizedString(artifactInDockDescriptionSuffix.TableReference, artifactInDockDescriptionSuffix.TableEntryReference)
        {
            {
                "leftClick", new StringVariable()
                {
                    Value = keyActionIconUsed
                }
            },
        };
        return "\n\n" + suffix.GetLocalizedString();
    }

    public void AddArtifact(Artifact artifact)
    {
        ArtifactSO artifactSO = artifact.GetArtifactSO();
        // A duplicate merges into the owned copy: it flies over, its copies are added when it
        // arrives, and the duplicate is destroyed just after. At max the owned artifact only
        // shakes and the duplicate is kept.
        if (GetSpecificArtifactCount(artifact.GetArtifactSO()) > 0)
        {
            foreach (Artifact artifactObtained in artifactsObtainedList)
            {
                if (artifactObtained.GetArtifactSO() == artifact.GetArtifactSO())
                {
                    if (!artifactObtained.IsMax())
                    {
                        // Example: a duplicate carrying 2 extra copies adds 3 to the stats counter
                        // and, below, schedules AddExtraCopy 3 times.
                        IncrementArtifactCE(artifactSO, 1 + artifact.GetExtraCopiesCount());

                        Vector2 posDeb = artifact.transform.position;
                        Vector2 posEnd = artifactObtained.transform.position;
                        Tween.Custom(posDeb, posEnd, 0.2f, onValueChange: newValue => artifact.transform.position = newValue, ease: Ease.InOutCubic);
                        // AddExtraCopy is called by name through Invoke, so renaming that method
                        // breaks merging silently. The duplicate's own stacked copies come along.
                        for (int i = 0; i <= artifact.GetExtraCopiesCount(); i++)
                        {
                            artifactObtained.Invoke("AddExtraCopy", 0.2f);
                        }
                        Destroy(artifact.gameObject, 0.22f);
                    }
                    else
                    {
                        Tween.ShakeLocalPosition(artifactObtained.transform, Vector2.one, 1f, 10);
                    }
                }
            }
        }
        else
        {
            // A new artifact is counted, flagged as docked and flown to the placeholder over 0.2
            // s. It joins the list at once, so counts and lookups see it before the coroutine
            // parents it.
            IncrementArtifactCE(artifactSO, 1 + artifact.GetExtraCopiesCount());
            artifact.inDock = true;
            Vector2 posDeb = artifact.transform.position;
            Vector2 posEnd = invisiblePosGridLayout.transform.position;
            Tween.Custom(posDeb, posEnd, 0.2f, onValueChange: newValue => artifact.transform.position = newValue, ease: Ease.InOutCubic);
            artifactsObtainedList.Add(artifact);
            artifact.SetArtifactCount();

            StartCoroutine(AddArtifactCoroutine(artifact));
        }
        
        // Refreshes the owned counters that depend on this SO's count; it runs for merges and new
        // artifacts alike, and also when the owned copy was at max.
        UpdateModifyCountValue(artifact.GetArtifactSO());
        if (rewardsManager != null)
        {
            rewardsManager.AddArtifactUpdate();
        }
    }

    /// <summary>
    /// A true result from globalStats shows the first-discovery popup with the artifact's icon,
    /// name and rarity.
    /// </summary>
    void IncrementArtifactCE(ArtifactSO artifactSO, int amount)
    {
        if (globalStats.IncrementArtifactCE(artifactSO, amount))
        {
            unlockPopupManager.CreatePopup(artifactSO.GetIcon(), ID_FirstDiscovery.GetLocalizedString(), artifactSO.GetName(), artifactSO.GetArtifactRarity());
        }
    }

    /// <summary>
    /// Redraws the counter of every owned artifact whose modify-count SO is the given one; owned
    /// artifacts without a counter are skipped.
    /// </summary>
    public void UpdateModifyCountValue(ArtifactSO artifactSO)
    {
        for (var i = 0; i < artifactsObtainedList.Count; i++)
        {
            var artifactObtained = artifactsObtainedList[i];
            if (artifactObtained.GetArtifactSO().GetModifyCountArtifactSO() == artifactSO)
            {
                ArtifactCount artifactCount = artifactObtained.GetArtifactCount();
                if (artifactCount != null)
                {
                    artifactCount.UpdateCount();
                }
            }
        }
    }
    
    /// <summary>
    /// Editor context-menu dump of all ArtifactSO assets as a pipe-separated table. It reloads from
    /// Resources, so artifacts dropped for missing localization are listed too; the last three
    /// columns are the x, y and z of the optional base/extra/max vector.
    /// </summary>
    [ContextMenu("Print Artifact List")]
    void PrintArtifactList()
    {
        List<Object> allArtifact = new();

        allArtifact.AddRange(Resources.LoadAll(artifactSODirectoryPath, typeof(ArtifactSO)));

        List<ArtifactSO> artifactSOList = new List<ArtifactSO>();
        foreach (var artifactObject in allArtifact)
        {
            artifactSOList.Add((ArtifactSO) artifactObject);
        }

        string allArtifactEff = "Name | Rarity | Effet | Valeur de base | Valeur supplementaire par copie | Nombre de copie max \n";
        foreach (ArtifactSO artifactSOToWrite in artifactSOList)
        {
            allArtifactEff += $"{artifactSOToWrite.GetName()} | {artifactSOToWrite.GetArtifactRarity()} | {artifactSOToWrite.GetDescription()} | {artifactSOToWrite.GetOptionalBaseExtraMaxValue().x} | {artifactSOToWrite.GetOptionalBaseExtraMaxValue().y} | {artifactSOToWrite.GetOptionalBaseExtraMaxValue().z}\n";
        }

        Debug.Log(allArtifactEff);
    }

    /// <summary>
    /// Adds copies to an owned artifact only, checking max before each one: amount 3 with room for
    /// one copy adds 1. An artifact that is not owned gets nothing.
    /// </summary>
    public void AddArtifactCopyWithSO(ArtifactSO artifactSO, int amount = 1)
    {
        if (GetSpecificArtifactCount(artifactSO) > 0)
        {
            foreach (Artifact artifactObtained in artifactsObtainedList)
            {
                if (artifactObtained.GetArtifactSO() == artifactSO)
                {
                    for (int i = 0; i < amount; i++)
                    {
                        if (!artifactObtained.IsMax())
                        {
                            artifactObtained.AddExtraCopy();
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns the live list, not a copy; changing it changes what the manager tracks.
    /// </summary>
    public List<Artifact> GetArtifactObtainedList()
    {
        return artifactsObtainedList;
    }

    private IEnumerator AddArtifactCoroutine(Artifact artifact)
    {
        // Waits out the 0.2 s flight started in AddArtifact before reparenting.
        yield return new WaitForSeconds(0.2f);
        // The placeholder is destroyed and recreated so it always stays the last child, after the
        // newly parented artifact. It goes at once, so the page count below does not include it.
        DestroyImmediate(invisiblePosGridLayout.gameObject);
        artifact.transform.parent = gridLayout.transform;
        selectableDock.AddSelectable(artifact.GetComponent<Selectable>());
        // StartAction runs only once the artifact sits in the dock, not at the moment AddArtifact
        // is called.
        artifact.GetArtifactSO().StartAction();

        invisiblePosGridLayout = Instantiate(invisiblePosGridLayoutPrefab, gridLayout.transform);
        ResetMoveArrow();
    }

    /// <summary>
    /// Owned count is the artifact plus its extra copies, so 2 extras give 3; 0 when not owned.
    /// Only the first matching entry is read.
    /// </summary>
    public int GetSpecificArtifactCount(ArtifactSO artifactSO)
    {
        foreach (Artifact artifactObtained in artifactsObtainedList)
        {
            if (artifactObtained.GetArtifactSO() == artifactSO)
            {
                return 1 + artifactObtained.GetExtraCopiesCount();
            }
        }

        return 0;
    }

    /// <summary>
    /// First owned artifact with this SO, or null; used for the prerequisite and max checks.
    /// </summary>
    public Artifact GetArtifactWithSO(ArtifactSO artifactSO)
    {
        foreach (Artifact artifactObtained in artifactsObtainedList)
        {
            if (artifactObtained.GetArtifactSO() == artifactSO)
            {
                return artifactObtained;
            }
        }

        return null;
    }
}
