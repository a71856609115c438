/*
 * Animates a class's progress as a radial fill, a level counter and an XP counter, and lays out
 * per-level rewards on 20 points around a circle. SetProgressFill shows the stored progress. AddXP
 * grants the XP given by Main, animates it, shows rewards for each level crossed and saves.
 * lastLevel and lastXP carry the previous values between calls, serving as tween start values and
 * as the first level to reward. SetLevelRewards rebuilds the points and shows every level's
 * reward, dimmed where the level is not reached.
 */
using System.Collections.Generic;
using PrimeTween;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

public class ClassLevel : MonoBehaviour
{
    [SerializeField]
    private ClassSelector classSelector;
    [SerializeField]
    private Main main;

    [SerializeField]
    private Image progressMask;
    [SerializeField]
    private TextMeshProUGUI levelText;
    [SerializeField]
    private TextMeshProUGUI subLevelText;
    [SerializeField]
    private LocalizedString ID_ClassLevel;
    [SerializeField]
    private Ease fillEase;

    [Header("CreatePoints")]
    [SerializeField]
    private float radius;
    [SerializeField]
    private Transform rewardPointsTransform;
    [SerializeField]
    private GameObject textRewardPrefab;
    [SerializeField]
    private GameObject artifactPrefab;
    [SerializeField]
    private GameObject itemPrefab;
    [SerializeField]
    private LocalizedString ID_HP;
    [SerializeField]
    private LocalizedString ID_Minutes;
    [SerializeField]
    private LocalizedString ID_Seconds;

    /// <summary>
    /// Only ResetProgressFill stores its tween here. The Stop calls in the fill methods therefore
    /// halt a running reset, while fill and counter tweens are not kept.
    /// </summary>
    private Tween fillTween;
    /// <summary>
    /// Level shown after the last update. It starts the level counter tween and, in AddXP, is the
    /// first index of the reward loop.
    /// </summary>
    private int lastLevel;
    /// <summary>
    /// XP within the current level as last shown, reset to 0 once level 20 is reached.
    /// </summary>
    private int lastXP;

    /// <summary>
    /// Index i holds the point for level i + 1; filled only by CreateRadialPoint.
    /// </summary>
    private List<Transform> rewardsPointList = new List<Transform>();

    public void SetProgressFill(ClassSO classSO)
    {
        fillTween.Stop();

        int level = classSO.GetLevel();
        // Each level adds 0.0475 of the mask past a 0.07 base, with XP out of 1000 as the
        // fraction. Level 1 with 0 XP gives 0.07, level 5 with 500 XP gives 0.07 + 4.5 * 0.0475 =
        // 0.28375, and level 20 with 0 XP gives 0.9725.
        float fillTarget = 0.07f + (level - 1 + (classSO.GetXP() / 1000f)) * 0.0475f;
        Tween.Custom(progressMask.fillAmount, fillTarget, 1f, (newVal) => progressMask.fillAmount = newVal, fillEase);

        Tween.Custom(lastLevel, level, 1f, (newVal) =>
         {
             // Flooring makes the counter step through whole levels during the tween.
             levelText.text = string.Format("{0}{1}", ID_ClassLevel.GetLocalizedString(), Mathf.FloorToInt(newVal));
         }, fillEase);

        // Level 20 is treated as the cap, where "Max" replaces the XP counter.
        if (classSO.GetLevel() < 20)
        {
            Tween.Custom(lastXP, classSO.GetXP(), 1f, (newVal) =>
            {
                subLevelText.text = string.Format("{0}/1000", Mathf.FloorToInt(newVal));
            }, fillEase);
            lastXP = classSO.GetXP();
        }
        else
        {
            subLevelText.text = "Max";
            lastXP = 0;
        }

        lastLevel = classSO.GetLevel();
    }

    public void AddXP()
    {
        if (main != null)
        {
            ClassSO classSO = main.GetClassSO();

            int xpToGive = main.GetXPToGive();
            classSO.AddXP(xpToGive);

            fillTween.Stop();

            int level = classSO.GetLevel();
            float fillTarget = 0.07f + (level - 1 + (classSO.GetXP() / 1000f)) * 0.0475f;
            Tween.Custom(progressMask.fillAmount, fillTarget, 1.5f, (newVal) => progressMask.fillAmount = newVal, fillEase);

            Tween.Custom(lastLevel, level, 1.5f, (newVal) =>
            {
                levelText.text = string.Format("{0}{1}", ID_ClassLevel.GetLocalizedString(), Mathf.FloorToInt(newVal));
            }, fillEase);

            if (classSO.GetLevel() < 20)
            {
                // Copies the field before the lambda captures it, so later changes to lastXP do not
                // affect the running counter.
                int startXP = lastXP;
                // Counts only the granted XP on top of the previous value, wrapping at 1000. From
                // 900 with 300 granted, the display climbs to 999, then continues from 0 to 200.
                Tween.Custom(0, xpToGive, 1.5f, (newVal) =>
                {
                    subLevelText.text = string.Format("{0}/1000", Mathf.FloorToInt((startXP + newVal) % 1000));
                }, fillEase);
                lastXP = classSO.GetXP();
            }
            else
            {
                subLevelText.text = "Max";
                lastXP = 0;
            }

            if (lastLevel != classSO.GetLevel())
            {
                // levelRewards[i] is the reward for level i + 1. Going from level 3 to 5 visits i
                // = 3 and 4, showing the rewards of levels 4 and 5. lastLevel is updated only
                // after the loop, since the loop starts from it.
                for (int i = lastLevel; i < classSO.GetLevel(); i++)
                {
                    if (classSO.levelRewards[i].levelRewardType != ClassSO.LevelRewardType.None)
                    {
                        SoundManager.Instance.PlaySound2D("XP_Item");
                        CreateLevelReward(classSO, i + 1);
                    }
                }
                lastLevel = classSO.GetLevel();
            }

            // Persists the new XP after the animations have been started.
            classSO.SaveJSON();
        }
    }

    public void ResetProgressFill()
    {
        // Stored so that the next fill call can stop it instead of both tweens writing fillAmount.
        fillTween = Tween.Custom(progressMask.fillAmount, 0, 0.5f, (newVal) => progressMask.fillAmount = newVal, fillEase);
    }

    [ContextMenu("Create Radial Points")]
    private void CreateRadialPoint()
    {
        // Destroy is deferred to the end of the frame, but clearing the list makes all later
        // lookups use only the new points.
        foreach (Transform rewardPoint in rewardsPointList)
        {
            Destroy(rewardPoint.gameObject);
        }
        rewardsPointList.Clear();

        for (int i = 0; i < 20; i++)
        {
            // Angles step 17° clockwise, from -85° (just right of straight down) for level 1 to
            // -408°, that is -48°, for level 20. Together they span 323° of the circle.
            float angle = -Mathf.Deg2Rad * (17 * (i + 5));
            Vector2 offset = radius * Vector2.right * Mathf.Cos(angle) + radius * Vector2.up * Mathf.Sin(angle);
            GameObject newRewardPoint = new GameObject();
            newRewardPoint.transform.parent = rewardPointsTransform;
            newRewardPoint.transform.localPosition = offset;
            newRewardPoint.name = string.Format("RewardPos_Lvl{0}", i+1);
            // Zero scale keeps a point invisible until CreateLevelReward scales it up.
            newRewardPoint.transform.localScale = Vector3.zero;
            newRewardPoint.AddComponent<RectTransform>().sizeDelta = Vector2.one * 16;
            rewardsPointList.Add(newRewardPoint.transform);
        }
    }

    private void CreateLevelReward(ClassSO classSO, int level, float delay = 0f)
    {
        // Converts the 1-based level to the index shared by rewardsPointList and levelRewards.
        int i = level - 1;

        // Clears an earlier display at this point so repeated calls do not stack rewards.
        foreach (Transform child in rewardsPointList[i].transform) Destroy(child.gameObject);
        // When an ArtifactManager exists in the scene, reward images are made to ignore raycasts.
        bool finished = FindFirstObjectByType<ArtifactManager>() != null;

        // Pops the point from zero to full size after the optional staggered delay.
        Tween.Scale(rewardsPointList[i].transform, Vector2.zero, Vector2.one, 0.5f, Ease.OutBack, startDelay: delay);
        switch (classSO.levelRewards[i].levelRewardType)
        {
            case ClassSO.LevelRewardType.Artifact:
                GameObject artifactGo = Instantiate(artifactPrefab, Vector2.zero, Quaternion.identity, rewardsPointList[i]);
                artifactGo.transform.localPosition = Vector2.zero;
                Artifact artifact = artifactGo.GetComponent<Artifact>();
                artifact.SetArtifactSO(classSO.levelRewards[i].artifact);
                artifact.DisableNewFunctionality();
                if (finished) artifactGo.GetComponent<Image>().raycastTarget = false;
                // An unreached level is dimmed with Color.grey / 2, which also halves alpha:
                // (0.25, 0.25, 0.25, 0.5). A reached one is passed to the class selector,
                // staggered by 0.05 s per level.
                if (classSO.GetLevel() < i + 1)
                {
                    artifactGo.GetComponent<Image>().color = Color.grey / 2;
                }
                else if (classSelector != null)
                {
                    classSelector.AddArtifact(classSO.levelRewards[i].artifact, i * 0.05f);
                }
                break;
            case ClassSO.LevelRewardType.Item:
                GameObject itemGo = Instantiate(itemPrefab, Vector2.zero, Quaternion.identity, rewardsPointList[i]);
                itemGo.transform.localPosition = Vector2.zero;
                itemGo.GetComponent<InventoryItem>().SetItemSO(classSO.levelRewards[i].item);
                if (finished) itemGo.GetComponent<Image>().raycastTarget = false;
                if (classSO.GetLevel() < i + 1)
                {
                    itemGo.GetComponent<Image>().color = Color.grey / 2;
                }
                else if (classSelector != null)
                {
                    classSelector.AddItem(classSO.levelRewards[i].item, i * 0.05f);
                }
                break;
            case ClassSO.LevelRewardType.HP:
                GameObject hpGo = Instantiate(textRewardPrefab, Vector2.zero, Quaternion.identity, rewardsPointList[i].transform);
                hpGo.transform.localPosition = Vector2.zero;
                TextMeshProUGUI hpStat = hpGo.GetComponent<TextMeshProUGUI>();
                hpStat.text = string.Format("+ {0} {1}", classSO.levelRewards[i].amount, ID_HP.GetLocalizedString());
                if (classSO.GetLevel() < i + 1)
                {
                    // Multiplies the text's existing colour by the same grey, darkening it and
                    // halving its opacity.
                    hpStat.color *= Color.gray / 2;
                }
                else if (classSelector != null)
                {
                    classSelector.AddHP(classSO.levelRewards[i].amount, classSO, i * 0.05f);
                }
                break;
            case ClassSO.LevelRewardType.Time:
                GameObject minuteGo = Instantiate(textRewardPrefab, Vector2.zero, Quaternion.identity, rewardsPointList[i].transform);
                minuteGo.transform.localPosition = Vector2.zero;
                TextMeshProUGUI minuteStat = minuteGo.GetComponent<TextMeshProUGUI>();
                minuteStat.text = Main.ConvertAmountString(string.Format("+ |TIME|{0}|", classSO.levelRewards[i].amount), ID_HP, ID_Minutes, ID_Seconds);

                // Only the second space in the converted text becomes a non-breaking space
                // (U+00A0), so TextMeshPro cannot wrap there. Every other space is kept.
                int spaceCount = 0;
                string newText = "";
                foreach (char c in minuteStat.text)
                {
                    if (c == ' ')
                    {
                        spaceCount++;
                        if (spaceCount == 2)
                        {
                            newText += "\u00A0";
                        }
                        else
                        {
                            newText += c;
                        }
                    }
                    else
                    {
                        newText += c;
                    }
                }
                minuteStat.text = newText;

                if (classSO.GetLevel() < i + 1)
                {
                    minuteStat.color *= Color.gray / 2;
                }
                else if (classSelector != null)
                {
                    classSelector.AddTime(classSO.levelRewards[i].amount, classSO, i * 0.05f);
                }
                break;
        }
    }

    /// <summary>
    /// levelRewards must hold at least as many entries as the 20 points, since it is indexed for
    /// each one.
    /// </summary>
    public void SetLevelRewards(ClassSO classSO)
    {
        CreateRadialPoint();

        for (int i = 0; i < rewardsPointList.Count; i++)
        {
            // Each level's reward pops in 0.05 s after the previous one.
            if (classSO.levelRewards[i].levelRewardType != ClassSO.LevelRewardType.None) CreateLevelReward(classSO, i + 1, i * 0.05f);
        }
    }
}
