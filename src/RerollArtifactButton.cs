/*
 * Drives a lever button that first pulls an artifact and afterwards rerolls rewards for a price.
 * SetFirstPull(true) resets it to the first-pull state, shows the pull label and starts a scale
 * wiggle that repeats every two seconds until the first pull. Pull asks the rewards manager to act
 * and, on success, plays particles, a sound and a down-then-up lever animation. Hovering shows a
 * description in the info dock, and each frame recolours the price from the inventory's ability to
 * pay.
 */
using PrimeTween;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using UnityEngine.UI;

public class RerollArtifactButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField] private TextMeshProUGUI priceText;
    [SerializeField] private Color basePriceColor;
    [SerializeField] private Color expensiveColor;

    [Space]

    [SerializeField] private LocalizedString ID_Reroll;
    [SerializeField] private LocalizedString ID_RerollRewards_Description;
    [SerializeField] private LocalizedString ID_PullArtifact;
    [SerializeField] private LocalizedString ID_PullArtifact_Description;
    [SerializeField] private LocalizedString ID_Price;
    [SerializeField] private LocalizedString ID_Pull;


    [SerializeField] private RectTransform leverRectTransform;
    [SerializeField] private RectTransform leverBarRectTransform;
    [SerializeField] private RectTransform rectTransform;
    [SerializeField] private float pullTweenDuration = 1;
    [SerializeField] private ParticleSystem particleSystem;
    [SerializeField] private RedirectNavigation redirectNavigation;

    private InventoryDock inventoryDock;
    private RewardsManager rewardsManager;
    private Button button;
    private InfoDock infoDock;

    private int price = 30;
    private bool firstPull = true;

    private float baseLeverY;
    private float baseBarY;
    private float basePosY;

    private bool isLeverWiggling;

    private void Awake()
    {
        infoDock = FindFirstObjectByType<InfoDock>();
        inventoryDock = FindFirstObjectByType<InventoryDock>();
        rewardsManager = FindFirstObjectByType<RewardsManager>();
        button = GetComponent<Button>();

        // Resting y values are captured once; the pull tweens swing between these and their
        // negatives, and SetFirstPull restores the button's y from basePosY.
        baseLeverY = leverRectTransform.anchoredPosition.y;
        baseBarY = leverBarRectTransform.anchoredPosition.y;
        basePosY = rectTransform.anchoredPosition.y;
    }

    public void SetFirstPull(bool active)
    {
        firstPull = active;

        // Passing false only clears the flag; nothing visual changes.
        if (active)
        {
            Debug.Log("Reset Position 1");
            // WiggleLever guards itself with isLeverWiggling, so calling it while a cycle runs
            // does nothing.
            StartCoroutine(WiggleLever());
            Debug.Log("Reset Position 2");

            priceText.color = basePriceColor;
            rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, basePosY);

            button.interactable = true;

            SetActivePriceText(true);
            priceText.text = ID_Pull.GetLocalizedString();

            SetInteractableLever();
        }
    }

    public void SetActivePriceText(bool active)
    {
        priceText.gameObject.SetActive(active);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // The reroll highlight needs an interactable button, but the info text is shown either
        // way.
        if (button.interactable)
            rewardsManager.HighlightReroll(true);

        // Built on every hover; on the first pull the pull description replaces it, and a null
        // localized string becomes empty.
        string text = string.Format("{0}\n\n{1} : {2} <sprite name=\"MoneySymbol\">", ID_RerollRewards_Description.GetLocalizedString(), ID_Price.GetLocalizedString(), price);

        if (firstPull)
            text = ID_PullArtifact_Description.GetLocalizedString() ?? "";


        infoDock.ChangeTexts(gameObject, firstPull ? ID_PullArtifact.GetLocalizedString() : ID_Reroll.GetLocalizedString(), text, "", "");
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        rewardsManager.HighlightReroll(false);

        // Clears only if this object is still the info dock's current source, so text set by
        // another element in the meantime survives.
        if (infoDock.GetCurrentShowGameObject() == gameObject)
            infoDock.ChangeTexts(null, "", "", "", "");
    }

    private void Update()
    {
        UpdatePriceText();
    }

    private void UpdatePriceText()
    {
        // Runs only while the root sits at world y 0 and after the first pull; before that, the
        // pull label set by SetFirstPull stays.
        if(transform.root.position.y == 0 && !firstPull)
        {
            // The colour reflects affordability every frame, e.g. a price of 30 with too little
            // money shows expensiveColor.
            priceText.color = inventoryDock.CanBuy(price) ? basePriceColor : expensiveColor;
            priceText.text = string.Format("{0} <sprite name=\"MoneySymbol\">", price);
        }
    }

    public void SetPrice(int amount)
    {
        price = amount;
    }

    public void Pull()
    {
        // Nothing happens until the rewards manager reports it is set up.
        if(!rewardsManager.IsSetUp())
            return;

        // The first pull always animates; a reroll animates only when Reroll returns true.
        bool fluxMade = true;

        if (firstPull)
        {
            rewardsManager.StartFirstArtifactPull();
            firstPull = false;
        }
        else
        {
            fluxMade = rewardsManager.Reroll();
        }

        if (fluxMade)
        {
            particleSystem.Play();

            SoundManager.Instance.PlaySound2D("Lever_Pull");

            // The first tween takes the bar from its current y to minus its rest y; the second
            // starts after the same duration and brings it back, e.g. rest 40 goes to -40 and then
            // back to 40 across two durations.
            Tween.Custom(leverBarRectTransform.anchoredPosition.y, -baseBarY, pullTweenDuration, (newVal) => leverBarRectTransform.anchoredPosition = new Vector2(leverBarRectTransform.anchoredPosition.x, newVal), Ease.InQuart);
            Tween.Custom(-baseBarY, baseBarY, pullTweenDuration, (newVal) => leverBarRectTransform.anchoredPosition = new Vector2(leverBarRectTransform.anchoredPosition.x, newVal), Ease.InOutQuint, startDelay: pullTweenDuration);

            Tween.Custom(leverRectTransform.anchoredPosition.y, -baseLeverY, pullTweenDuration, (newVal) => leverRectTransform.anchoredPosition = new Vector2(leverRectTransform.anchoredPosition.x, newVal), Ease.InQuart);
            Tween.Custom(-baseLeverY, baseLeverY, pullTweenDuration, (newVal) => leverRectTransform.anchoredPosition = new Vector2(leverRectTransform.anchoredPosition.x, newVal), Ease.InOutQuint, startDelay: pullTweenDuration);
        }
    }

    private void SetInteractableLever()
    {
        button.interactable = true;
        redirectNavigation.enabled = false;
    }

    public void DisableLever()
    {
        Debug.Log("Disable Lever");
        // Slides the button to y 75 over one second and hands navigation to the redirect
        // component.
        Tween.Custom(rectTransform.anchoredPosition.y, 75, 1, (newVal) => rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, newVal), Ease.InOutCubic);

        redirectNavigation.enabled = true;
    }

    private System.Collections.IEnumerator WiggleLever()
    {
        if (!isLeverWiggling)
        {
            isLeverWiggling = true;

            // Two punches 0.2 s apart, followed by a two-second scaled-time wait before the flag
            // clears.
            Tween.PunchScale(transform, Vector2.one * .4f, 0.3f, 10);

            Tween.PunchScale(transform, Vector2.one * .4f, 0.3f, 10, startDelay: .2f);

            yield return new WaitForSeconds(2);

            isLeverWiggling = false;

            // Restarts itself while still on the first pull, so the wiggle repeats until Pull
            // clears firstPull.
            if (firstPull)
                StartCoroutine(WiggleLever());
        }
    }
}
