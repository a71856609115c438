using UnityEngine;

/// <summary>
/// Settings that belong to this machine's screen.
/// </summary>
[System.Serializable]
public class LocalSettingsData
{
    public Vector2Int resolution;
    public bool fullscreen;
}
