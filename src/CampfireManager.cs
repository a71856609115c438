/*
 * Sets up a campfire screen in one of two modes, chosen by whether the HP dock reports full HP.
 * Below full, it offers a heal worth a percentage of the second value from hpDock.GetHP(). At
 * full, it places a random item from a fixed pool into an inventory case. SetCampfire must run
 * before GiveHP, because it caches both the mode and the heal amount that GiveHP applies after a
 * delay. Controller navigation is rewired for the mode before focus is redirected.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

public class CampfireManager : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI campfireText;
    [SerializeField]
    private LocalizedString ID_CampfireEffect;
    [SerializeField]
    private Button skipButton;
    [SerializeField]
    private GameObject basePart;
    [SerializeField]
    private GameObject maxHPPart;
    [SerializeField]
    private InventoryCase inventoryCase;
    [SerializeField]
    private HPDock hpDock;
    [SerializeField]
    private Main main;

    /// <summary>
    /// Heal percentage. When the ASO_KorRune artifact is owned, it is raised by the floor of that
    /// artifact's float value.
    /// </summary>
    [SerializeField]
    private int hpPorcent = 30;
    /// <summary>
    /// Computed in SetCampfire and adjusted by AmountWithArtifact only when GiveHPDelay applies it.
    /// </summary>
    private int hpToGive;

    private ArtifactManager artifactManager;
    private RewardsManager rewardsManager;
    [SerializeField]
    private ItemSO[] possibleHPMaxItemSO;

    [Header("Controller Navigation")]
    [SerializeField]
    private RedirectNavigation redirectNavigation;
    [SerializeField]
    private Selectable caseSelectable;
    [SerializeField]
    private Selectable skipButtonSelectable;
    [SerializeField]
    private Selectable artifactDockSelectable;

    [Header("Artifact SO")]
    [SerializeField]
    private ArtifactSO ASO_KorRune;

    /// <summary>
    /// Cached by SetCampfire so GiveHPDelay acts on the mode the screen was built for, without
    /// asking hpDock again.
    /// </summary>
    private bool maxHP;

    private void Awake()
    {
        artifactManager = FindFirstObjectByType<ArtifactManager>();
        rewardsManager = FindFirstObjectByType<RewardsManager>();
    }

    public void SetCampfire()
    {
        maxHP = hpDock.IsMaxHP();
        SetNavigation(maxHP);
        if (!maxHP)
        {
            basePart.SetActive(true);
            maxHPPart.SetActive(false);

            Artifact korRune = artifactManager.GetArtifactWithSO(ASO_KorRune);
            if (korRune != null)
            {
                // Integer math truncates. With GetHP()[1] = 50, hpPorcent = 30 and a rune value of
                // 10.7, the percent is 30 + 10 = 40, and 50 * 40 / 100 gives 20.
                hpToGive = (hpDock.GetHP()[1] * (hpPorcent + Mathf.FloorToInt(korRune.GetFloatValue()))) / 100;
                // The single argument is one string holding the boosted and the base percent, for
                // example "40% 30".
                ID_CampfireEffect.Arguments = new object[] { string.Format("{0}% {1}", hpPorcent + Mathf.FloorToInt(korRune.GetFloatValue()), hpPorcent) };
            }
            else
            {
                // Without the rune, 50 * 30 / 100 gives 15.
                hpToGive = (hpDock.GetHP()[1] * hpPorcent) / 100;
                ID_CampfireEffect.Arguments = new object[] { hpPorcent };
            }

            campfireText.text = ID_CampfireEffect.GetLocalizedString();

            if (korRune != null)
            {
                // Wraps each "30%" (the base percent) in strike-through tags, so the boosted value
                // reads as replacing it.
                campfireText.text = campfireText.text.Replace(string.Format("{0}%", hpPorcent), string.Format("<s>{0}%</s>", hpPorcent));
            }

            // Appends an |HP|amount| token, and the whole text is then handed to Main's
            // artifact-aware conversion.
            campfireText.text = string.Format("{0} |HP|{1}|.", campfireText.text, hpToGive);
            campfireText.text = main.ConvertAmountStringWithArtifact(campfireText.text);
        }
        else
        {
            basePart.SetActive(false);
            maxHPPart.SetActive(true);

            // Removes an item left from an earlier setup so the case holds only the new one.
            if (inventoryCase.GetInventoryItem() != null) inventoryCase.DestroyInventoryItem();
            GameObject itemGameObject = rewardsManager.GetNewRandomItem(100, possibleHPMaxItemSO);
            // A null result reruns all of SetCampfire, which checks hpDock again, so the mode can
            // change between attempts.
            if (itemGameObject == null)
            {
                SetCampfire();
                return;
            }
            InventoryItem item = itemGameObject.GetComponent<InventoryItem>();
            item.transform.position = inventoryCase.transform.position;
            inventoryCase.SetItem(item);
            item.transform.parent = inventoryCase.transform;
            item.SetInventoryCase(inventoryCase);
            item.transform.localScale = Vector3.one;
        }

        // Runs after SetNavigation picked the target, so focus lands on the case or the skip
        // button to match the mode.
        redirectNavigation.Redirect();
    }

    private void SetNavigation(bool isMaxHP)
    {
        // At full HP, focus goes to the item case and Up from the skip button reaches it.
        // Otherwise, the skip button is the target and Up leads to the artifact dock. Explicit
        // mode makes Unity use these neighbours instead of automatic navigation.
        Selectable redirectSelectable = isMaxHP ? caseSelectable : skipButtonSelectable;
        redirectNavigation.SetRedirectSelectable(redirectSelectable);

        Navigation nav = skipButtonSelectable.navigation;
        nav.mode = Navigation.Mode.Explicit;
        nav.selectOnUp = isMaxHP ? caseSelectable : artifactDockSelectable;
        skipButtonSelectable.navigation = nav;
    }

    public void GiveHP(float delay)
    {
        StartCoroutine(GiveHPDelay(delay));
        // Enabled at once, before the delayed effect fires.
        skipButton.interactable = true;
    }

    private System.Collections.IEnumerator GiveHPDelay(float delay)
    {
        yield return new WaitForSeconds(delay);

        if (!maxHP)
        {
            // Looked up again only to play its effect; the heal amount was fixed in SetCampfire.
            Artifact korRune = artifactManager.GetArtifactWithSO(ASO_KorRune);
            if (korRune != null) korRune.UseVFXEffect();
            hpDock.AddHP(hpDock.AmountWithArtifact(hpToGive, false), false);
        }
        else
        {
            InventoryItem inventoryItem = inventoryCase.GetInventoryItem();
            // No healing in this mode: the delay only precedes SetBasePos on the item placed in
            // the case.
            if (inventoryItem != null) inventoryItem.SetBasePos();
        }
    }
}
