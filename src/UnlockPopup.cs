/*
 * Shows one unlock notice: SetPopupContent fills in the icon, texts and rarity tint,
 * StartAutoClose runs a fill bar and schedules ClosePopup after autoCloseDelay seconds, and
 * ClosePopup hands the popup back to the UnlockPopupManager given to Initialize. The isShowing
 * flag links these, so a second StartAutoClose is ignored and ClosePopup acts once per showing.
 * MoveTweenX and MoveTweenY slide the popup along one anchored axis.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using PrimeTween;

public class UnlockPopup : MonoBehaviour
{
    [SerializeField]
    Image iconImage;
    [SerializeField]
    TextMeshProUGUI titleText;
    [SerializeField]
    TextMeshProUGUI descriptionText;
    [SerializeField]
    Image autoCloseFill;
    [SerializeField]
    float autoCloseDelay = 3;
    /// <summary>
    /// Indexed by rarity in SetImageMaterialColor, so it needs at least four entries before a
    /// Legendary popup is shown (index 3).
    /// </summary>
    [SerializeField]
    Color[] rarityColor = new Color[0];

    RectTransform rectTransform;

    UnlockPopupManager unlockPopupManager;

    bool isShowing;

    Tween fillTween;

    Material iconMaterialCopy;

    void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
    }

    /// <summary>
    /// Must run before the popup closes, since ClosePopup passes the popup to this manager.
    /// </summary>
    public void Initialize(UnlockPopupManager unlockPopupManager)
    {
        this.unlockPopupManager = unlockPopupManager;
    }

    public void SetPopupContent(Sprite icon, string title, string description, ArtifactRarity artifactRarity = ArtifactRarity.Common)
    {
        // Starts the bar empty for the next StartAutoClose.
        autoCloseFill.fillAmount = 0;

        iconImage.sprite = icon;
        titleText.text = title;
        descriptionText.text = description;

        SetImageMaterialColor(artifactRarity);
    }

    public void StartAutoClose()
    {
        // A popup already showing keeps its running timer.
        if (isShowing)
        {
            return;
        }

        isShowing = true;

        // With the default 3-second delay, the bar rises from 0 to 1 at a third per second and is
        // full just as the scheduled close fires.
        fillTween = Tween.Custom(0, 1, autoCloseDelay, (newVal) => autoCloseFill.fillAmount = newVal, Ease.Linear);

        Invoke(nameof(ClosePopup), autoCloseDelay);
    }

    public void ClosePopup()
    {
        if (isShowing)
        {
            isShowing = false;
            // Closing drops the pending auto-close calls and fill, so they cannot reach this
            // popup once it is reused.
            CancelInvoke(nameof(StartAutoClose));
            CancelInvoke(nameof(ClosePopup));
            fillTween.Stop();

            unlockPopupManager.ClosePopup(this);
        }
    }

    public void MoveTweenX(float targetX, float duration)
    {
        // Reads the current y at each step, so a MoveTweenY running at the same time is kept.
        Tween.Custom(rectTransform.anchoredPosition.x, targetX, duration, (newVal) => rectTransform.anchoredPosition = new Vector2(newVal, rectTransform.anchoredPosition.y),
            Ease.InOutQuad);
    }

    public void MoveTweenY(float targetY, float duration)
    {
        Tween.Custom(rectTransform.anchoredPosition.y, targetY, duration, (newVal) => rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, newVal),
            Ease.InOutQuad);
    }

    void SetImageMaterialColor(ArtifactRarity artifactRarity)
    {
        // Any rarity outside the four listed falls back to the Common color at index 0.
        int colorIndex = artifactRarity switch
        {
            ArtifactRarity.Common => 0,
            ArtifactRarity.Uncommon => 1,
            ArtifactRarity.Rare => 2,
            ArtifactRarity.Legendary => 3,
            _ => 0,
        };

        // Copy so the tint changes only this icon, not a material other images share; the copy
        // made for the previous content is destroyed.
        Material previousCopy = iconMaterialCopy;
        iconImage.material = iconMaterialCopy = new Material(iconImage.material);
        if (previousCopy != null)
        {
            Destroy(previousCopy);
        }
        iconImage.material.SetColor("_NewColor", rarityColor[colorIndex]);
    }
}
