/*
 * Abstract base for unlock conditions. Each subclass supplies the met-check, the localized
 * description and the progress fill, and the base holds the description entry and the popup flag.
 */
using UnityEngine;
using UnityEngine.Localization;

public abstract class UnlockCondition : ScriptableObject
{
    [SerializeField] protected LocalizedString description;
    [SerializeField] private bool triggerPopup = true;

    public abstract bool IsMet(GlobalStatsSO stats);

    public abstract string GetDescription();

    public abstract float GetFillAmount();

    public bool GetTriggerPopup()
    {
        return triggerPopup;
    }
}
