/*
 * Runs an altar screen where an item placed in a case can be burned for a random artifact reward.
 * SetUpAltar resets the case, prompt text and controller dock, and SetAltarCaseItem shows or hides
 * the sacrifice button and rewires navigation to match. SacrificeItem plays the flash and sound,
 * then its coroutine rolls for mercy, destroys the item and spawns the reward where the case
 * stood. spawnArtifact keeps that reward until the next SetUpAltar. Start must run before a
 * sacrifice, because the coroutine uses the references it caches.
 */
#region

using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

#endregion

public class AutelManager : MonoBehaviour
{
    [SerializeField] private InventoryCase altarCase;
    [SerializeField] private Animator eclairAnimator;
    [SerializeField] private GameObject sacrificeButton;
    [SerializeField] private SkipWindowButton skipWindowButton;
    [SerializeField] private TMPro.TextMeshProUGUI subText;
    [SerializeField] private LocalizedString ID_AltarText;
    [SerializeField] private LocalizedString ID_GodMercy;
    [SerializeField] private LocalizedString ID_NoGodMercy;

    [Header("Controller Navigation")]
    [SerializeField] private Selectable autelSelectable;

    [SerializeField] private Selectable caseSelectable;
    [SerializeField] private Selectable skipButtonSelectable;
    [SerializeField] private Selectable sacrificeSelectable;
    [SerializeField] private SelectableDock autelSelectableDock;

    [Header("Artifacts")]
    [SerializeField] private ArtifactSO ASO_AncientNecklace;

    [SerializeField] [Range(0, 1)] private float godMercyPercent = 0.5f;
    private Artifact spawnArtifact;
    private ArtifactManager artifactManager;
    private SelectIfController selectIfController;

    // Start is called before the first frame update
    private void Start()
    {
        // Both lookups take the first instance in the scene and are used later without null
        // checks.
        selectIfController = FindFirstObjectByType<SelectIfController>();
        artifactManager = FindFirstObjectByType<ArtifactManager>();
    }

    public void SacrificeItem()
    {
        eclairAnimator.SetTrigger("Eclair");
        sacrificeButton.SetActive(false);
        SoundManager.Instance.PlaySound2D("Burn");
        StartCoroutine(SacrificeCoroutine());
    }

    private IEnumerator SacrificeCoroutine()
    {
        // The wait is 0.4 seconds per clip entry playing on layer 0, so one clip gives 0.4 s.
        yield return new WaitForSeconds(
            eclairAnimator.GetCurrentAnimatorClipInfo(0).Length * 0.4f);
        // Random Spawn
        var randomValue = Random.Range(0f, 1f);

        // The necklace improves the odds by lowering the roll. A value of 20 subtracts 0.2, so a
        // roll of 0.6 becomes 0.4, which passes the default 0.5 threshold. The roll may go below
        // zero, which still counts as mercy.
        var necklace = artifactManager.GetArtifactWithSO(ASO_AncientNecklace);
        if (necklace != null)
        {
            necklace.UseVFXEffect();
            var chancePercentModifier = necklace.GetFloatValue() / 100;
            randomValue -= chancePercentModifier;
        }

        var godMercy = randomValue <= godMercyPercent;
        DeleteItemInAltar();
        altarCase.gameObject.SetActive(false);
        // With mercy, rarity is limited to Rare or Legendary. Without it, null leaves the choice
        // to InstantiateArtifact.
        var reward = artifactManager.InstantiateArtifact(specificRarity:
            godMercy
                ? new List<ArtifactRarity> { ArtifactRarity.Rare, ArtifactRarity.Legendary }
                : null);
        // The reward takes the hidden case's parent and position, and its scale is reset to one
        // after reparenting.
        reward.transform.parent = altarCase.transform.parent;
        reward.transform.position = altarCase.transform.position;
        reward.transform.localScale = Vector3.one;
        spawnArtifact = reward.GetComponent<Artifact>();
        spawnArtifact.SetAfterSelectable(autelSelectable);
        skipWindowButton.SwapToContinue();
        subText.text = godMercy ? ID_GodMercy.GetLocalizedString() : ID_NoGodMercy.GetLocalizedString();
        // The dock is rebuilt so that it holds only the reward.
        autelSelectableDock.ResetSelectable();
        autelSelectableDock.AddSelectable(reward.GetComponent<Selectable>());
        selectIfController.Select(autelSelectable);
        if (spawnArtifact.GetArtifactSO().GetArtifactRarity() == ArtifactRarity.Legendary)
        {
            SteamStatsManager.Instance.AddStat("ALTAR_LEGENDARY_GAINED");
        }
    }

    public void SetUpAltar()
    {
        DeleteItemInAltar();
        sacrificeButton.SetActive(false);
        skipWindowButton.SetInteractable(true);
        skipWindowButton.SwapToSkip(false);
        altarCase.gameObject.SetActive(true);
        subText.text = ID_AltarText.GetLocalizedString();
        // A previous reward is destroyed unless it was moved into the dock.
        if (spawnArtifact != null && !spawnArtifact.inDock) Destroy(spawnArtifact.gameObject);
        autelSelectableDock.ResetSelectable();
        autelSelectableDock.AddSelectable(caseSelectable);
    }

    private void DeleteItemInAltar()
    {
        altarCase.DestroyInventoryItem();
    }

    public void SetItemInCase()
    {
        // Does nothing when the case is empty.
        if (altarCase.hasItem())
            altarCase.GetInventoryItem().transform.parent = altarCase.transform;
    }

    public void SetAltarCaseItem(bool active)
    {
        sacrificeButton.SetActive(active);
        SetAutelNavigation(active);
    }

    /// <summary>
    /// Down from the altar leads to the sacrifice button when it is shown, otherwise to skip. Up
    /// from skip mirrors this, so the sacrifice button is reachable from both sides.
    /// </summary>
    private void SetAutelNavigation(bool isSacrificeActive)
    {
        var autelNavigation = autelSelectable.navigation;
        autelNavigation.mode = Navigation.Mode.Explicit;
        Debug.Log(isSacrificeActive ? sacrificeSelectable : skipButtonSelectable);
        autelNavigation.selectOnDown = isSacrificeActive ? sacrificeSelectable : skipButtonSelectable;
        autelSelectable.navigation = autelNavigation;

        var skipButtonNavigation = skipButtonSelectable.navigation;
        skipButtonNavigation.mode = Navigation.Mode.Explicit;
        skipButtonNavigation.selectOnUp = isSacrificeActive ? sacrificeSelectable : autelSelectable;
        skipButtonSelectable.navigation = skipButtonNavigation;
        autelSelectableDock.SetSelectableLink(true);
    }
}
