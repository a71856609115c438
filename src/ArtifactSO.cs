/*
 * Holds the data for one relic: its localized texts, icon, price, loot rules, rarity, counter type
 * and cooldown, unlock conditions and start actions. optionalBaseExtraMaxValue packs the base
 * value, the gain per extra copy and the copy limit, which Artifact reads to compute values,
 * maximums and labels. CanUnlock and GetConditionDescription walk the same condition array,
 * skipping null entries. StartAction pairs each action with the amount at the same index and looks
 * up the matching dock in the scene for each one.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;

[CreateAssetMenu(fileName = "ArtifactSO", menuName = "Scriptable Objects/ArtifactSO")]
public class ArtifactSO : ScriptableObjectWithId, IHasUnlockConditions
{
    [SerializeField] private string artifactName;
    [TextArea][SerializeField] private string description;

    [SerializeField] private LocalizedString nameID;
    [SerializeField] private LocalizedString descriptionID;
    [SerializeField] private LocalizedString ID_ArtifactCalcul;
    [SerializeField] private Sprite icon;
    /// <summary>
    /// Clamped in the Inspector to 0 or more.
    /// </summary>
    [SerializeField, Min(0)] private int price = 100;
    [SerializeField] private bool canBeLoot=true;
    [SerializeField] private ArtifactSO needArtifactToDrop;
    [SerializeField] private ArtifactCountType artifactCountType = ArtifactCountType.None;
    [SerializeField] private float artifactCountCooldown = 0;
    [SerializeField] private bool artifactCountInBossOnly = false;
    [SerializeField] private ArtifactSO modifyCountArtifactSO;
    /// <summary>
    /// The default of -1 means no fixed maximum; HasFixedCountMax is true only for values above 0.
    /// </summary>
    [SerializeField] private int fixedCountMax = -1;
    /// <summary>
    /// x = base value, y = value added per extra copy, z = copy limit, with -1 meaning unlimited.
    /// </summary>
    [SerializeField] private Vector3 optionalBaseExtraMaxValue;
    

    [Header("Probability")]
    [SerializeField] private ArtifactRarity rarity = ArtifactRarity.Common;

    [Header("Start Actions")]
    [SerializeField] private List<actionsItem> actions;
    /// <summary>
    /// Parallel to actions by index, so it needs at least as many entries as actions.
    /// </summary>
    [SerializeField] private List<float> actionsAmounts;

    public enum ArtifactCountType
    {
        None,CooldownOnly, FillBlock, FillCross, FillCell, Error, BoussoleTime, GoldGain, HPLose, FillCellWithoutError, CollectingGoldCell
    }
    /// <summary>
    /// Every type except None, including CooldownOnly, makes Artifact create a counter.
    /// </summary>
    public bool GetNeedArtifactCount()
    {
        return artifactCountType != ArtifactCountType.None;
    }

    /// <summary>
    /// Every non-null condition must be met; an empty array, or one holding only nulls, unlocks at
    /// once.
    /// </summary>
    public bool CanUnlock(GlobalStatsSO stats)
    {
        for (int i = 0; i < unlockConditions.Length; i++)
        {
            UnlockCondition condition = unlockConditions[i];
            if (condition != null && !condition.IsMet(stats))
                return false;
        }
        return true;
    }


    public float GetUnlockFill(int index)
    {
        // An index past the end returns 0 instead of throwing.
        if (unlockConditions.Length > index)
        {
            return unlockConditions[index].GetFillAmount();
        }
        return 0;
    }

    [Header("Conditions")]
    [SerializeField] private UnlockCondition[] unlockConditions = new UnlockCondition[0];
    public UnlockCondition[] GetUnlockConditions()
    {
        return unlockConditions;
    }

    /// <summary>
    /// Joins the descriptions of non-null conditions with line breaks, so the result has no leading
    /// or trailing break and is empty when none apply.
    /// </summary>
    public string GetConditionDescription()
    {
        string description = "";

        foreach (UnlockCondition condition in unlockConditions)
        {
            if (condition == null)
            {
                continue;
            }
            if(description!="")
            {
                description += "\n";
            }
            description += condition.GetDescription();
        }

        return description;
    }

    public bool GetArtifactCountInBossOnly()
    {
        return artifactCountInBossOnly;
    }

    public bool GetCanBeLoot()
    {
        return canBeLoot;
    }

    public ArtifactSO GetNeedArtifactSOToDrop()
    {
        return needArtifactToDrop;
    }

    public float GetCooldown()
    {
        return artifactCountCooldown;
    }
    public int GetFixedCountMax()
    {
        return fixedCountMax;
    }

    public bool HasFixedCountMax()
    {
        return fixedCountMax > 0;
    }

    public ArtifactCountType GetArtifactCountType()
    {
        return artifactCountType;
    }

    public string GetName()
    {
        if (nameID.IsEmpty)
        {
            return null;
        }
        return nameID.GetLocalizedString();
    }

    public ArtifactSO GetModifyCountArtifactSO()
    {
        return modifyCountArtifactSO;
    }

    /// <summary>
    /// Returns null without a description entry. Unless the copy limit is exactly 1, it appends the
    /// calculation text, then substitutes {opV.x}, {opV.y} and {opV.z} with the vector's parts.
    /// {value} is left for Artifact to fill.
    /// </summary>
    public string GetDescription()
    {
        if (descriptionID.IsEmpty)
        {
            return null;
        }
        string descriptionText = descriptionID.GetLocalizedString();

        if(optionalBaseExtraMaxValue.z!=1)
        {
            descriptionText += "\n\n" + ID_ArtifactCalcul.GetLocalizedString();
        }

        if (descriptionText.Contains("{opV.x}"))
        {
            descriptionText = descriptionText.Replace("{opV.x}", optionalBaseExtraMaxValue.x.ToString());
        }
        if (descriptionText.Contains("{opV.y}"))
        {
            descriptionText = descriptionText.Replace("{opV.y}", optionalBaseExtraMaxValue.y.ToString());
        }
        if (descriptionText.Contains("{opV.z}"))
        {
            descriptionText = descriptionText.Replace("{opV.z}", optionalBaseExtraMaxValue.z.ToString());
        }

        return descriptionText;
    }


    public void StartAction()
    {

        for (int i = 0; i < actions.Count; i++)
        {
            switch (actions[i])
            {
                case actionsItem.Heal:
                    // A negative amount shakes the camera and then goes to AddHP as damage.
                    if (actionsAmounts[i] < 0)
                    {
                        PrimeTween.Tween.ShakeCamera(Camera.main, 1.5f);
                    }

                    // Amounts are floored, so 2.7 heals 2 and -1.5 becomes -2.
                    Heal(Mathf.FloorToInt(actionsAmounts[i]));
                    break;
                case actionsItem.GoldGain:
                    GoldGain(Mathf.FloorToInt(actionsAmounts[i]));
                    break;
                case actionsItem.TimeGain:
                    TimeGain(Mathf.FloorToInt(actionsAmounts[i]));
                    break;
                // This action ignores its amount.
                case actionsItem.UpdateInventoryCases:
                    UpdateInventoryCases();
                    break;
            }
        }
    }
    #region ActionsFunction
    private void Heal(int amount)
    {
        HPDock hpDock = FindFirstObjectByType<HPDock>();

        hpDock.AddHP(amount, false);
    }
    private void GoldGain(int amount)
    {
        InventoryDock invdock = FindFirstObjectByType<InventoryDock>();
        invdock.AddMoney(amount, true, false);
    }
    private void UpdateInventoryCases()
    {
        InventoryDock invdock = FindFirstObjectByType<InventoryDock>();
        invdock.ChangeCaseAmount();
    }

    private void TimeGain(int amount)
    {
        TimeDock timeDock = FindFirstObjectByType<TimeDock>();
        timeDock.AddTime(amount);
    }


    private enum actionsItem
    {
        Heal, GoldGain, TimeGain, UpdateInventoryCases
    }
    #endregion
    public Sprite GetIcon()
    {
        return icon;
    }

    public int GetPrice()
    {
        return price;
    }

    public ArtifactRarity GetArtifactRarity()
    {
        return rarity;
    }

    public Vector3 GetOptionalBaseExtraMaxValue()
    {
        return optionalBaseExtraMaxValue;
    }
}
