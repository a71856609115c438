/*
 * Keeps the SFX volume, the music volume and a low-HP continuous-sound flag in step across a
 * settings asset, UI sliders and labels, and two audio mixers. On start it waits frame by frame
 * until the asset reports its first load finished. It then applies the stored values through the
 * same public setters the UI calls. Each setter writes into cloudSettingsData and saves at once.
 * FixedUpdate saves as well when the volumes differ from the last values it recorded.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using TMPro;

public class AudioSettingsManager : MonoBehaviour
{
    [SerializeField] private SettingsSO settingsSO;
    [SerializeField] private AudioMixer sfxMasterMixer;
    [SerializeField] private AudioMixer musicMasterMixer;
    [SerializeField] private Slider sfxVolumeSlider;
    [SerializeField] private Slider musicVolumeSlider;
    [SerializeField] private TextMeshProUGUI sfxVolumeText;
    [SerializeField] private TextMeshProUGUI musicVolumeText;
    [SerializeField] private Toggle continousToggle;

    /// <summary>
    /// Top of the percentage range; values above 100 map to a boost above 0 dB.
    /// </summary>
    [SerializeField] private float maxVolume = 150f;
    [SerializeField] private float timeBetweenSave = 3f;

    private float lastSaveTime;
    private float lastSfxVolumeSave;
    private float lastMusicVolumeSave;

    private void Start()
    {
        StartCoroutine(StartCoroutine());
    }

    private IEnumerator StartCoroutine()
    {
        // Loading earlier would apply values before the asset has loaded its data.
        while (!settingsSO.GetIsFirstLoadFinished())
        {
            yield return new WaitForEndOfFrame();
        }

        LoadSettings();
    }

    private void LoadSettings()
    {
        SetSFXAudioVolume(settingsSO.cloudSettingsData.sfxVolume);
        SetMusicAudioVolume(settingsSO.cloudSettingsData.musicVolume);
        SetLowHPSoundContinuous(settingsSO.cloudSettingsData.continousLowSound);
    }

    private void FixedUpdate()
    {
        // Checks at most once per timeBetweenSave seconds after the last save made here (3 s by
        // default).
        if (Time.time >= timeBetweenSave + lastSaveTime)
        {
            if (settingsSO.cloudSettingsData.sfxVolume != lastSfxVolumeSave ||
            settingsSO.cloudSettingsData.musicVolume != lastMusicVolumeSave)
            {
                settingsSO.SaveJSON();
                lastSfxVolumeSave = settingsSO.cloudSettingsData.sfxVolume;
                lastMusicVolumeSave = settingsSO.cloudSettingsData.musicVolume;
                lastSaveTime = Time.time;
            }
        }
    }

    // val entre [0, maxVolume]
    public void SetSFXAudioVolume(float volume)
    {
        SetSpecificAudioVolume(volume, sfxMasterMixer, sfxVolumeSlider, sfxVolumeText, true);
    }

    // val entre [0, maxVolume]
    public void SetMusicAudioVolume(float volume)
    {
        SetSpecificAudioVolume(volume, musicMasterMixer, musicVolumeSlider, musicVolumeText, false);
    }

    // val entre [0, maxVolume]
    private void SetSpecificAudioVolume(float volume, AudioMixer audioMixer, Slider slider, TextMeshProUGUI text, bool isSFX)
    {
        if (isSFX)
        {
            settingsSO.cloudSettingsData.sfxVolume = volume;
        }
        else
        {
            settingsSO.cloudSettingsData.musicVolume = volume;
        }

        settingsSO.SaveJSON();

        if (slider != null)
        {
            slider.value = volume;
            text.text = string.Format("{0}%", Mathf.Round(volume));
        }

        float dbVolume;

        // En fonction des pourcentages, calculer les volumes en décibels
        if (volume <= 100)
        {
            // 50% gives log10(0.5)*20 ≈ -6 dB; 0% is clamped to 0.0001, giving -80 dB instead of
            // negative infinity.
            dbVolume = Mathf.Log10(Mathf.Max(volume / 100f, 0.0001f)) * 20f;
        }
        else
        {
            // With maxVolume 150, a value of 125 normalises to 0.5 and Lerp gives 3 dB; Lerp
            // clamps, so anything above maxVolume stays at 6 dB.
            float normalizedVolume = (volume - 100f) / (maxVolume - 100f);
            dbVolume = Mathf.Lerp(0f, 6f, normalizedVolume);
        }

        if (audioMixer != null)
        {
            // Writes to the exposed mixer parameter "mainVolume", which each mixer must define.
            audioMixer.SetFloat("mainVolume", dbVolume);
        }
    }

    public void SetLowHPSoundContinuous(bool active)
    {
        continousToggle.isOn = active;

        settingsSO.cloudSettingsData.continousLowSound = active;

        settingsSO.SaveJSON();
    }
}
