using UnityEngine;

/// <summary>
/// An asset with a stable id, the key saved in the collection lists (CountSOEntry.itemID).
/// </summary>
public abstract class ScriptableObjectWithId : ScriptableObject
{
    /// <summary>
    /// Left empty, the asset's name is used as its id.
    /// </summary>
    [SerializeField] private string internalID;

    public string InternalID
    {
        get
        {
            return string.IsNullOrEmpty(internalID) ? name : internalID;
        }
    }
}
