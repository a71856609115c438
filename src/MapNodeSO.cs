/*
 * Map node asset holding localized name and description texts, an icon and a list of unlock
 * conditions. Its unlock helpers combine those conditions the same way ItemSO's do.
 */
using UnityEngine;
using UnityEngine.Localization;

[CreateAssetMenu(fileName = "MapNodeSO", menuName = "Scriptable Objects/MapNodeSO")]
public class MapNodeSO : ScriptableObjectWithId, IHasUnlockConditions
{
    #region Fields
    [SerializeField] private UnlockCondition[] unlockConditions = new UnlockCondition[0];
    #endregion

    public LocalizedString nodeName;
    public LocalizedString description;
    public LocalizedString optionalMenuDescription;
    public bool useOptionalMenuDescription;

    public Sprite icon;

    /// <summary>
    /// Every non-null condition must pass; null entries are skipped and an empty array returns
    /// true.
    /// </summary>
    public bool CanUnlock(GlobalStatsSO stats)
    {
        for (int i = 0; i < unlockConditions.Length; i++)
        {
            UnlockCondition unlockCondition = unlockConditions[i];
            if (unlockCondition != null && !unlockCondition.IsMet(stats))
                return false;
        }

        return true;
    }
    /// <summary>
    /// Indices at or past the array length return 0; a valid index calls that entry's GetFillAmount
    /// directly.
    /// </summary>
    public float GetUnlockFill(int index)
    {
        if (unlockConditions.Length > index)
        {
            return unlockConditions[index].GetFillAmount();
        }

        return 0f;
    }

    public UnlockCondition[] GetUnlockConditions()
    {
        return unlockConditions;
    }

    /// <summary>
    /// Non-null condition texts are joined by newlines, with the separator added only after some
    /// text exists.
    /// </summary>
    public string GetConditionDescription()
    {
        string value = "";

        for (int i = 0; i < unlockConditions.Length; i++)
        {
            UnlockCondition unlockCondition = unlockConditions[i];
            if (unlockCondition != null)
            {
                if (value != "")
                    value += "\n";
                value += unlockCondition.GetDescription();
            }
        }

        return value;
    }
}
