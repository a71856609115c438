/// <summary>
/// Settings that follow the player between machines. Volumes are percentages from 0 to 150.
/// </summary>
[System.Serializable]
public class CloudSettingsData
{
    public float sfxVolume = 100;
    public float musicVolume = 100;
    public bool continousLowSound;

    /// <summary>
    /// Empty until a language is chosen; the current locale is used then.
    /// </summary>
    public string localeCode;
}
