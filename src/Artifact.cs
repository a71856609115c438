/*
 * Displays one relic icon for an ArtifactSO: its sprite, rarity tint, copy count, "new" badge and
 * tooltip, and lets the player claim it. Awake runs StartNewScene, which finds the scene's docks
 * and managers and gives the icon its own material. Whether an ArtifactManager was found decides
 * whether the icon can be claimed, and whether the badge and tooltip use run data or the global
 * collection stats. SetArtifactSO drives ASO_SetUP, which refreshes every visual. Hovering fills
 * the InfoDock, and a press routes through LeftClickCheck to AddArtifactToDock, which checks the
 * copy limit and the shop, then hands the icon to the ArtifactManager.
 */
using PrimeTween;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;

using UnityEngine.Localization.SmartFormat;
using UnityEngine.Localization.SmartFormat.PersistentVariables;
using UnityEngine.Localization;

using Unity.VisualScripting;
using UnityEngine.InputSystem;


public class Artifact : MonoBehaviour, IPointerExitHandler, IPointerEnterHandler, IPointerDownHandler
{
    /// <summary>
    /// Nearly every method reads this asset, so it must be assigned, in the Inspector or through
    /// SetArtifactSO, before any pointer event or setup call.
    /// </summary>
    [SerializeField] private ArtifactSO artifactSO;

    /// <summary>
    /// Created only by SetArtifactCount, and only when the asset needs a counter; StartCooldown and
    /// AddExtraCopy check the same condition before they touch it.
    /// </summary>
    private ArtifactCount artifactCount;
    [SerializeField] private TextMeshProUGUI extraCopiesText;
    [SerializeField] private Image extraCopiesShade;
    /// <summary>
    /// Counts copies beyond the first, so one owned copy is 0. ASO_SetUP resets it to 0 whenever
    /// the asset changes.
    /// </summary>
    [SerializeField] private int extraCopiesCount = 0;
    /// <summary>
    /// When true, this icon is the owned copy: GetObtainCount adds one for it, the "new" badge
    /// stays hidden and clicks never claim it again.
    /// </summary>
    [HideInInspector] public bool inDock = false;
    /// <summary>
    /// Gates LeftClickCheck. StartNewScene sets it from whether an ArtifactManager exists, and
    /// claiming or DisableArtifactFromPicking clears it.
    /// </summary>
    private bool canAdd=true;
    [SerializeField] private LocalizedString copyCountString;

    [SerializeField] private LocalizedString ID_Cooldown;


    private InfoDock infoDock;

    private ArtifactManager artifactManager;
    private RewardsManager rewardsManager;
    private InventoryDock inventoryDock;
    [SerializeField] private GameObject artifactCountPrefab;
    [SerializeField] private GameObject newTextGO;
    [SerializeField] private TextMeshProUGUI newText;
    [SerializeField] private Color valueColor;
    /// <summary>
    /// Stays true until DisableNewFunctionality. When false, the badge is hidden and, without an
    /// ArtifactManager, the tooltip shows full info with no collection checks.
    /// </summary>
    private bool isUsingNewFunctionality = true;
    private PlayerInput playerInput;
    /// <summary>
    /// Indexed 0 to 3 for Common, Uncommon, Rare and Legendary, so it needs four entries.
    /// </summary>
    [SerializeField] private Color[] rarityColor= new Color[4];
    [SerializeField] private LocalizedString ID_NotUnlocked;
    [SerializeField] private LocalizedString ID_NotFound;

    /// <summary>
    /// Uses the same rarity index as rarityColor, and its entries are localized for the tooltip.
    /// </summary>
    [SerializeField] private LocalizedString[] rarityName = new LocalizedString[4];
    [SerializeField] private GlobalStatsSO globalStats;


    private Material materialInstance;

    /// <summary>
    /// Gives this Image its own material copy, so the rarity colour and _BlendStep changes affect
    /// only this relic and not every relic sharing the asset. A copy made by an earlier call is
    /// destroyed, and OnDestroy destroys the last one.
    /// </summary>
    private void CreateMaterialInstance()
    {
        Image img = GetComponent<Image>();
        Material previousInstance = materialInstance;
        // On a repeat call, img.material is already the earlier copy, so the new copy keeps its
        // tint and _BlendStep.
        img.material = new Material(img.material);
        materialInstance = img.material;
        // The old copy is destroyed only after the image points at the new one, so the image never
        // references a destroyed material.
        if (previousInstance != null)
        {
            Destroy(previousInstance);
        }
    }

    private void OnDestroy()
    {
        Destroy(materialInstance);
    }

    public void SetShop(ArtifactShop artifactShop)
    {
        shop = artifactShop;
    }

    /// <summary>
    /// Writes the rarity colour into the material's _NewColor property; the instance made in
    /// StartNewScene keeps the change local. A rarity not listed falls back to index 0.
    /// </summary>
    private void UpdateRaritySpriteColor()
    {
        Image img = GetComponent<Image>();
        int RarityIndex = 0;
        switch(artifactSO.GetArtifactRarity())
        {
            case ArtifactRarity.Common: RarityIndex = 0; break;
            case ArtifactRarity.Uncommon: RarityIndex = 1; break;
            case ArtifactRarity.Rare: RarityIndex = 2; break;
            case ArtifactRarity.Legendary: RarityIndex = 3; break;
        }
        img.material.SetColor("_NewColor", rarityColor[RarityIndex]);
    }

    private void Awake()
    {
        StartNewScene();
    }

    /// <summary>
    /// Does nothing while a cooldown is running or when the asset's cooldown is 0. Otherwise it
    /// shows the cooldown on the counter, if one is needed, and starts the timer.
    /// </summary>
    public void StartCooldown()
    {
        if (!isInCooldown && artifactSO.GetCooldown()>0)
        {
            if (artifactSO.GetNeedArtifactCount())
            {
                artifactCount.SetCooldown(true, artifactSO);
            }
            StartCoroutine(CooldownCoroutine());
        }
    }
    private bool isInCooldown = false;
    private System.Collections.IEnumerator CooldownCoroutine()
    {
        isInCooldown = true;
        // WaitForSeconds runs on scaled time, so with a 90-second cooldown IsInCooldown reports
        // true for 90 seconds of game time.
        yield return new WaitForSeconds(artifactSO.GetCooldown());
        isInCooldown = false;
    }

    public bool IsInCooldown()
    {
        return isInCooldown;
    }

    /// <summary>
    /// Public so it can be called again to rebind scene references; each call also replaces the
    /// material copy.
    /// </summary>
    public void StartNewScene()
    {
        infoDock = FindFirstObjectByType<InfoDock>();
        artifactManager = FindFirstObjectByType<ArtifactManager>();

        rewardsManager = FindFirstObjectByType<RewardsManager>();

        inventoryDock = FindFirstObjectByType<InventoryDock>();

        playerInput = FindFirstObjectByType<PlayerInput>();

        CreateMaterialInstance();
        // Only a scene with an ArtifactManager lets icons be claimed; elsewhere, such as a
        // collection view, they are display only.
        if (artifactManager != null)
        {
            canAdd = true;
        }
        else
        {
            canAdd = false;
        }
    }



    /// <summary>
    /// Hides the badge first, then shows it only for an icon outside the dock. In a run, the icon
    /// must not be owned yet; otherwise its global stats entry must be flagged new in the
    /// collection.
    /// </summary>
    public void UpdateNewText()
    {
        if (!isUsingNewFunctionality)
        {
            newTextGO.SetActive(false);
            return;
        }
        newTextGO.SetActive(false);

        newText.color = GetRarityColor();
        if (!inDock)
        {
            if(artifactManager!=null)
            {
                
                // A null result means the run does not own this relic yet, which counts as new.
                if(artifactManager.GetArtifactWithSO(artifactSO) == null)
                {
                    newTextGO.SetActive(true);
                }

            }
            else
            {
                
                CountSOEntry artifactInfo = globalStats.GetArtifactCE_Entry(artifactSO);
                if(artifactInfo!=null)
                {
                    if (artifactInfo.isNewInCollection==true)
                    {
                        newTextGO.SetActive(true);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Selected at the end of the frame after a claim, so controller focus moves on from a claimed
    /// icon.
    /// </summary>
    private Selectable afterGetSelectable = null;
    public void SetAfterSelectable(Selectable selectable)
    {
        afterGetSelectable = selectable;
    }

    public ArtifactSO GetArtifactSO()
    {
        return artifactSO;
    }

    public void SetArtifactSO(ArtifactSO artifact)
    {
        artifactSO = artifact;
        ASO_SetUP();
    }

    public int GetExtraCopiesCount()
    {
        return extraCopiesCount;
    }

    /// <summary>
    /// Example: in the dock with 2 extras gives 3; outside the dock only the extras are returned.
    /// </summary>
    public int GetObtainCount()
    {
        int count = extraCopiesCount;
        if (inDock)
        {
            count++;
        }
        return count;
    }

    private void ASO_SetUP()
    {
        GetComponent<Image>().sprite = artifactSO.GetIcon();
        // Uses the localized name, which is null when the asset has no name entry.
        name = artifactSO.GetName();
        extraCopiesCount = 0;
        UpdateExtraCopiesText();
        UpdateRaritySpriteColor();
        UpdateNewText();
    }

    public TextMeshProUGUI GetExtraCopyText()
    {
        return extraCopiesText;
    }

    public void DesactiveCountText()
    {
        extraCopiesText.gameObject.SetActive(false);
    }

    /// <summary>
    /// Does nothing once IsMax holds. In a run, it refreshes the counter and tells the manager the
    /// count changed. With a RewardsManager present, it reruns the asset's start actions (heal,
    /// gold and so on) for the new copy.
    /// </summary>
    public void AddExtraCopy()
    {
        if(!IsMax())
        {
            extraCopiesCount++;
            UpdateExtraCopiesText();
            
            if(artifactManager != null)
            {
                if (artifactSO.GetNeedArtifactCount())
                {
                    artifactCount.UpdateCount();
                }
                artifactManager.UpdateModifyCountValue(artifactSO);
            }
            if (rewardsManager != null)
            {
                artifactSO.StartAction();
                rewardsManager.AddArtifactUpdate();
            }
        }
    }

    public void UpdateExtraCopiesText()
    {
        if(extraCopiesText != null)
        {
            // z holds the copy limit, and -1 means unlimited, which never matches copiesCount, so
            // the label shows xN.
            int max = Mathf.FloorToInt(artifactSO.GetOptionalBaseExtraMaxValue().z);
            int copiesCount = 1 + extraCopiesCount;

            // Example: with z = 3, 2 extras give 3 copies and the label "Max", 1 extra gives "x2",
            // and 0 extras give an empty label.
            if(max == copiesCount)
            {
                extraCopiesText.text = "Max";
            }
            else
            {
                extraCopiesText.text = extraCopiesCount > 0 ? $"x{copiesCount}" : "";
            }

            // Sizes the label's rect to match the icon's, so the text covers the whole icon.
            extraCopiesText.GetComponent<RectTransform>().sizeDelta = GetComponent<RectTransform>().sizeDelta;
            extraCopiesShade.gameObject.SetActive(extraCopiesCount > 0);
        }
    }
    

    public void UseVFXEffect()
    {
        // Grows to 1.5 times over 0.5 s. The second tween starts after 2 s and shrinks back over
        // 0.25 s.
        Tween.Scale(transform, Vector2.one, Vector2.one * 1.5f, 0.5f, Ease.InOutCubic);
        Tween.Scale(transform, Vector2.one * 1.5f, Vector2.one, 0.25f, Ease.InOutCubic, startDelay: 2);
    }

    /// <summary>
    /// The vector is x = base value, y = gain per extra copy, z = copy limit (-1 unlimited). Extras
    /// are capped at z - 1 because the first copy gives the base. Example (10, 5, 3) with 4 extras
    /// gives 10 + min(2, 4) * 5 = 20. With the flag set, it adds the value of the owned modifying
    /// relic.
    /// </summary>
    public float GetFloatValue(bool withModifyArtifactSO = false)
    {
        Vector3 baseExtraMax = artifactSO.GetOptionalBaseExtraMaxValue();

        float ModifyValue = 0;
        if (withModifyArtifactSO)
        {
            ArtifactSO modifyArtifactSO = artifactSO.GetModifyCountArtifactSO();
            if (modifyArtifactSO != null)
            {
                
                // Reads artifactManager, so pass the flag only in a scene that has one.
                Artifact ModifyArtifact = artifactManager.GetArtifactWithSO(modifyArtifactSO);
                if(ModifyArtifact != null)
                {
                    ModifyValue = ModifyArtifact.GetFloatValue();
                }

            }
        }


        return baseExtraMax.x + ((baseExtraMax.z==-1)? extraCopiesCount:Mathf.Min(baseExtraMax.z - 1f, extraCopiesCount)) * baseExtraMax.y+ ModifyValue;
    }

    private Color GetRarityColor()
    {
        return rarityColor[GetRarityIndex()];
    }

    private int GetRarityIndex()
    {

        int RarityIndex = 0;
        switch (artifactSO.GetArtifactRarity())
        {
            case ArtifactRarity.Common: RarityIndex = 0; break;
            case ArtifactRarity.Uncommon: RarityIndex = 1; break;
            case ArtifactRarity.Rare: RarityIndex = 2; break;
            case ArtifactRarity.Legendary: RarityIndex = 3; break;
        }

        return RarityIndex;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        string description = artifactSO.GetDescription();
        // Fills {value} with the uncombined value and colours every "%" sign in valueColor.
        description = description.Replace("{value}", $"<color=#{valueColor.ToHexString()}>{GetFloatValue()}</color>");
        description = description.Replace("%", "<color=#" + valueColor.ToHexString() + ">%</color>");
        float cooldown = artifactSO.GetCooldown();
        if (cooldown > 0)
        {
            // Formats the cooldown as minutes and padded seconds: 75 gives "1:15s".
            description += $"\n\n{ID_Cooldown.GetLocalizedString()} : {(int)(cooldown / 60)}:{ (cooldown % 60).ToString("00")}s";
        }


        int max = Mathf.FloorToInt(artifactSO.GetOptionalBaseExtraMaxValue().z);
        // A limit of -1 is shown as "Inf".
        string MaxText = (max == -1) ? string.Format("Inf") : string.Format("{0}", max);
        int obtainedCount = GetObtainCount();
        string rarityText = rarityName[GetRarityIndex()].GetLocalizedString() ?? "";


        // In a run, full info is always shown, and an icon outside the dock gets the manager's
        // extra suffix.
        if (artifactManager != null)
        {
            if (!inDock)
            {
                description += artifactManager.GetArtifactInDockDescriptionSuffix();
            }
            infoDock.ChangeTexts(gameObject, artifactSO.GetName(), description,
                (inDock) ? $"x{obtainedCount}/{MaxText}" : $"x{1 + GetExtraCopiesCount()}/{MaxText}",
                rarityText,
                GetRarityColor(),
                GetRarityColor());
        }
        else
        {
            if (!isUsingNewFunctionality)
            {

                infoDock.ChangeTexts(gameObject, artifactSO.GetName(), description,
                    (inDock) ? $"x{obtainedCount}/{MaxText}" : $"x{1 + GetExtraCopiesCount()}/{MaxText}",
                    rarityText,
                    GetRarityColor(),
                    GetRarityColor());
            }
            else
            {
                // Collection view: a locked relic shows "not unlocked" with its conditions. An
                // unlocked relic never obtained (no entry, or a count of 0) shows "not found" with
                // only its rarity. An obtained relic shows full info.
                if (artifactSO.CanUnlock(globalStats))
                {
                    bool found = false;
                    CountSOEntry artifactInfo = globalStats.GetArtifactCE_Entry(artifactSO);
                    if (artifactInfo != null)
                    {
                        if (artifactInfo.count > 0)
                        {
                            infoDock.ChangeTexts(gameObject, artifactSO.GetName(), description,
                                (inDock) ? $"x{obtainedCount}/{MaxText}" : $"x{1 + GetExtraCopiesCount()}/{MaxText}",
                                rarityText,
                                GetRarityColor(),
                                GetRarityColor());
                            found = true;
                        }
                        // Hovering counts as seeing the relic, so the new flag is cleared, the
                        // badge is refreshed and the CollectionSelector rechecks its new markers.
                        if (artifactInfo.isNewInCollection == true)
                        {
                            artifactInfo.isNewInCollection = false;
                            UpdateNewText();
                            FindFirstObjectByType<CollectionSelector>().CheckNewCollection();
                        }

                    }
                    if (!found)
                    {
                        infoDock.ChangeTexts(gameObject,
                            ID_NotFound.GetLocalizedString(),
                            "",
                            "",
                            rarityText,
                            GetRarityColor(),
                            GetRarityColor());
                    }
                }
                else
                {
                    infoDock.ChangeTexts(gameObject,
                        ID_NotUnlocked.GetLocalizedString(),
                        artifactSO.GetConditionDescription(),
                        "",
                        rarityText,
                        GetRarityColor(),
                        GetRarityColor());
                }
                

            }
        }
        
        // Checked on hover too, so dragging onto the icon with the button held or Submit pressed
        // also claims it.
        LeftClickCheck();
    }


    /// <summary>
    /// True when the obtained count reaches z; never true for z = -1. Example: z = 3, in the dock
    /// with 2 extras gives 3 ≥ 3, so the relic is at max.
    /// </summary>
    public bool IsMax()
    {
        return GetObtainCount() >= artifactSO.GetOptionalBaseExtraMaxValue().z && !(artifactSO.GetOptionalBaseExtraMaxValue().z == -1);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        // Clears the tooltip only while it still belongs to this icon, so leaving does not wipe
        // another icon's tooltip.
        if (infoDock.GetCurrentShowGameObject() == this.gameObject)
        {
            infoDock.ChangeTexts(null, "", "", "", "", new Color(), new Color());

        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        LeftClickCheck();
    }

    private ArtifactShop shop = null;

    /// <summary>
    /// Claims only when adding is allowed, no inventory item is held, the left mouse button or the
    /// Submit action is pressed, and the icon is not the docked copy.
    /// </summary>
    private void LeftClickCheck()
    {
        if (canAdd)
        {
            if (!inventoryDock.IsHoldingAnyItem())
            {
                if (((Mouse.current != null && Mouse.current.leftButton.isPressed) || playerInput.actions["Submit"].IsPressed()) && !inDock)
                {
                    AddArtifactToDock();
                }
            }
        }
    }

    public void DisableArtifactFromPicking(float delay = 0f)
    {
        // Ramps the material's _BlendStep from 0 to 1 and shrinks the icon to 0.8 over 1 s after
        // the delay; clicks are blocked at once, not after the animation.
        Tween.Custom(0f, 1f, 1f, newVal => GetComponent<Image>().material.SetFloat("_BlendStep", newVal), Ease.InOutQuad, startDelay: delay);
        Tween.Custom(1f, 0.8f, 1f, newVal => transform.localScale = Vector3.one * newVal, Ease.InOutQuad, startDelay: delay);
        canAdd = false;
    }

    public void SetCanAdd(bool active)
    {
        canAdd = active;
    }


    public void AddArtifactToDock(bool muteSound = false)
    {
        if (artifactManager == null)
        {
            artifactManager = FindFirstObjectByType<ArtifactManager>();
        }

        //check if max copies
        Artifact ownedArtifact = artifactManager.GetArtifactWithSO(artifactSO);
        if (ownedArtifact != null && ownedArtifact.IsMax())
        {
            return;
        }

        //Shop System
        if (shop != null)
        {
            // When the player can't buy, the shop shakes and the method returns with canAdd
            // unchanged, so the player can retry later.
            if (!shop.CanBuyArtifact())
            {
                shop.ErrorShake();
                return;
            }
            else
            {
                shop.BuyArtifact();
            }
        }
        // Cleared before the add, so repeated presses in the same interaction do not add the relic
        // twice.
        canAdd = false;

        if (!muteSound)
        {
            SoundManager.Instance.PlaySound2D("Artifact_Click");
        }

        if (rewardsManager == null)
        {
            rewardsManager = FindFirstObjectByType<RewardsManager>();
            artifactManager = FindFirstObjectByType<ArtifactManager>();
        }

        artifactManager.AddArtifact(this);


        // Reward verification runs only when this icon sits under the same root object as the
        // RewardsManager.
        if (rewardsManager != null && transform.root == rewardsManager.transform.root)
        {
            rewardsManager.UseArtifactVerification(this);
        }

        StartCoroutine(SelectAfterGetSelectableCoroutine());

        UpdateNewText();
    }

    private IEnumerator SelectAfterGetSelectableCoroutine()
    {
        yield return new WaitForEndOfFrame();
        if (afterGetSelectable != null)
        {
            SelectIfController.StaticSelect(afterGetSelectable);
        }
    }

    public void DisableNewFunctionality()
    {
        isUsingNewFunctionality = false;
        UpdateNewText();
    }
    /// <summary>
    /// Needs artifactManager for the layout parent. It spawns the counter there and pops it in with
    /// an elastic scale over 2 s.
    /// </summary>
    public void SetArtifactCount()
    {

        if (artifactSO.GetNeedArtifactCount())
        {
            artifactCount = Instantiate(artifactCountPrefab, Vector2.zero,Quaternion.identity, artifactManager.GetArtifactCountLayout()).GetComponent<ArtifactCount>();
            artifactCount.StartArtifactCount(this, GetRarityColor());
            Tween.Scale(artifactCount.transform, Vector3.zero, Vector3.one, 2, Ease.InOutElastic);
        }


    }
    public ArtifactCount GetArtifactCount()
    {
        return artifactCount;
    }

    public bool GetCanAdd()
    {
        return canAdd;
    }

}
