using UnityEngine;

/// <summary>
/// The puzzle sizes (width, height) that belong to one difficulty.
/// </summary>
[System.Serializable]
public class DifficultyArray
{
    public Vector2Int[] sizeArray = new Vector2Int[0];
}
