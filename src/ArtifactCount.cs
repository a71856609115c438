/*
 * Shows one artifact's copy counter or its cooldown countdown. StartArtifactCount must run first:
 * it finds Main and ArtifactManager, reads the artifact's ScriptableObject and gives both images
 * their own tinted material copies, which OnDestroy later frees. UpdateCount draws count over max
 * as text and as the icon's fill. SetCooldown fades the material's _BlendStep and, when turned on,
 * runs a countdown that swaps the count text for the remaining seconds and restores it afterwards.
 * Pointer hover is passed on to the artifact.
 */
using System.Collections;
using System.Collections.Generic;
using PrimeTween;
using TMPro;
using Unity.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ArtifactCount : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField] private TextMeshProUGUI countText;
    [SerializeField] private TextMeshProUGUI cooldownText;
    [SerializeField] private GameObject countShadow;
    [SerializeField] private Image icon;
    [SerializeField] private Image backgroundImage;
    private ArtifactSO artifactSO;
    private Artifact artifact;

    private Main main;
    private ArtifactManager artifactManager;
    /// <summary>
    /// Set once from the SO's count type; when true, the count text and shadow stay hidden,
    /// including after each cooldown.
    /// </summary>
    private bool cooldownOnly = false;

    public void StartArtifactCount(Artifact artifact, Color color)
    {
        artifactManager = FindFirstObjectByType<ArtifactManager>();
        main = FindFirstObjectByType<Main>();
        countText.gameObject.SetActive(true);
        cooldownText.gameObject.SetActive(false);
        countShadow.SetActive(true);
        this.artifact = artifact;
        artifactSO = artifact.GetArtifactSO();
        cooldownOnly = (artifactSO.GetArtifactCountType() == ArtifactSO.ArtifactCountType.CooldownOnly);
        UpdateCount();
        icon.sprite = artifactSO.GetIcon();
        // The background reuses the icon sprite and differs only by its material, which
        // CreateMaterialInstance sets to _BlendStep 1.
        backgroundImage.sprite = icon.sprite;
        CreateMaterialInstance(color);
    }

    public void UpdateCount()
    {
        if (!cooldownOnly)
        {
            int count = main.GetArtifactCountByName(artifactSO.name);
            SetCountText(count);
        }
        else
        {
            countText.gameObject.SetActive(false);
            countShadow.SetActive(false);
            // Cooldown-only artifacts have no count, so the icon is drawn full.
            icon.fillAmount = 1f;
        }
        
    }

    private void SetCountText(int count)
    {
        Artifact ownedArtifact = artifactManager.GetArtifactWithSO(artifactSO);
        int max;
        if (artifactSO.HasFixedCountMax())
        {
            max = artifactSO.GetFixedCountMax();
        }
        else
        {
            // Without a fixed max, the max comes from the owned artifact's float value, truncated:
            // 4.7 gives 4.
            max = (int)ownedArtifact.GetFloatValue(true);
        }
        // Example: 3 of max 5 shows "3" over "/5" and fills the icon to 0.6.
        countText.text = $"{count}\n/{max}";
        icon.fillAmount = (float)count / max;
    }

    public void SetCooldown(bool active, ArtifactSO artifactSO)
    {
        // Fades _BlendStep from its current value to 1 when active or to 0 when not, over 0.5 s,
        // so a fade already under way continues from where it is.
        Tween.Custom(icon.material.GetFloat("_BlendStep"), active ? 1f : 0f, 0.5f, newVal =>
        {
            icon.material.SetFloat("_BlendStep", newVal);
        },ease: Ease.InOutQuad, cycles: 1, cycleMode: CycleMode.Restart);
        
        if (active)
        {
            StartCoroutine(CooldownTextCoroutine());
        }
    }

    private IEnumerator CooldownTextCoroutine()
    {
        float cooldown = artifactSO.GetCooldown();
        countText.gameObject.SetActive(false);
        cooldownText.gameObject.SetActive(true);
        countShadow.SetActive(false);
        // Counts the shown number down linearly over the cooldown; the int cast truncates, so a 5
        // s cooldown shows 5 only at the start, then 4 down to 0.
        Tween.Custom(cooldown, 0, cooldown, newVal =>
        {
            cooldownText.text = $"{(int)newVal}";
        }, Ease.Linear, 1, cycleMode: CycleMode.Restart);
        yield return new WaitForSeconds(cooldown);
        // After the wait, the count view comes back unless cooldown-only, _BlendStep fades back to
        // 0 and the count is redrawn.
        yield return new WaitForEndOfFrame();
        countText.gameObject.SetActive(!cooldownOnly);
        cooldownText.gameObject.SetActive(false);
        countShadow.SetActive(!cooldownOnly);
        Tween.Custom(icon.material.GetFloat("_BlendStep"), 0, 0.5f, newVal =>
        {
            icon.material.SetFloat("_BlendStep", newVal);
        },ease: Ease.InOutQuad, cycles: 1, cycleMode: CycleMode.Restart);
        UpdateCount();
    }

    private void CreateMaterialInstance(Color color)
    {
        // Copies the material so the tint and blend tweens change only this counter and not the
        // shared asset; the background copy is taken from the already tinted icon copy.
        icon.material = new Material(icon.material);
        icon.material.SetColor("_NewColor", color);
        backgroundImage.material = new Material(icon.material);
        backgroundImage.material.SetColor("_NewColor", color);
        backgroundImage.material.SetFloat("_BlendStep", 1f);
    }

    /// <summary>
    /// Destroys the two material copies that StartArtifactCount made; before it runs (artifactSO
    /// unset) the images still hold the shared asset material, which stays.
    /// </summary>
    private void OnDestroy()
    {
        if (artifactSO != null)
        {
            Destroy(icon.material);
            Destroy(backgroundImage.material);
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        artifact.OnPointerEnter(eventData);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        artifact.OnPointerExit(eventData);
    }
}
