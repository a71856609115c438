/*
 * Holds two groups of settings in one asset and keeps each as JSON in its own file under the
 * persistent data path, named after the asset. LoadJSON has to run first: it reads each file, or
 * builds defaults where one is missing, marks the first load finished and then saves, so missing
 * files are created at once. Until then SaveJSON writes nothing.
 */
using UnityEngine;
using System.IO;

[CreateAssetMenu(fileName = "SettingsSO", menuName = "Scriptable Objects/SettingsSO")]
public class SettingsSO : ScriptableObject
{
    public CloudSettingsData cloudSettingsData = new CloudSettingsData();
    public LocalSettingsData localSettingsData = new LocalSettingsData();

    /// <summary>
    /// Kept out of Unity serialization, so the flag is not stored in the asset.
    /// </summary>
    [System.NonSerialized] private bool isFirstLoadFinished;

    /// <summary>
    /// Does nothing before the first load, so early changes never overwrite the saved files.
    /// </summary>
    public void SaveJSON()
    {
        if (!isFirstLoadFinished)
        {
            return;
        }

        File.WriteAllText(GetCloudPath(), JsonUtility.ToJson(cloudSettingsData));
        File.WriteAllText(GetLocalPath(), JsonUtility.ToJson(localSettingsData));
    }

    /// <summary>
    /// A missing file gets defaults (the local ones from the current screen) and is written
    /// straight away.
    /// </summary>
    public void LoadJSON()
    {
        if (File.Exists(GetCloudPath()))
        {
            cloudSettingsData = JsonUtility.FromJson<CloudSettingsData>(File.ReadAllText(GetCloudPath()));
        }
        else
        {
            cloudSettingsData = new CloudSettingsData();
        }

        if (File.Exists(GetLocalPath()))
        {
            localSettingsData = JsonUtility.FromJson<LocalSettingsData>(File.ReadAllText(GetLocalPath()));
        }
        else
        {
            localSettingsData = new LocalSettingsData();
            // A missing local file takes the display's current resolution, e.g. a 2560x1440
            // monitor gives (2560, 1440).
            localSettingsData.resolution = new Vector2Int(Screen.currentResolution.width, Screen.currentResolution.height);
            localSettingsData.fullscreen = Screen.fullScreen;
        }

        isFirstLoadFinished = true;
        // Runs after the flag is set, so both files are written, including any just filled with
        // defaults.
        SaveJSON();
    }

    public bool GetIsFirstLoadFinished()
    {
        return isFirstLoadFinished;
    }

    private string GetCloudPath()
    {
        return Application.persistentDataPath + "/" + name + "_Cloud.json";
    }

    private string GetLocalPath()
    {
        return Application.persistentDataPath + "/" + name + "_Local.json";
    }
}
