/*
 * Fills a dropdown with resolutions, adding the current screen resolution if absent, then waits
 * for the settings asset's first load to select and apply the saved resolution and fullscreen
 * mode. Choosing a new entry applies it at once and opens a confirmation with a countdown. If it
 * is not confirmed within timeToConfirm seconds, LateUpdate reverts to the last confirmed index.
 * Confirming saves the resolution to the settings asset, while fullscreen changes are saved
 * immediately.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

public class ResolutionDropdown : MonoBehaviour
{
    [SerializeField] private SettingsSO settingsSO;

    [Space]

    [SerializeField] private Transform confirmTransform;
    [SerializeField] private TextMeshProUGUI confirmText;
    [SerializeField] private LocalizedString ID_Confirm;
    [SerializeField] private GameObject blackScreen;

    [Space]

    [SerializeField] private Toggle fullscreenToggle;

    [Space]

    [SerializeField] private List<Vector2Int> resolutionList = new List<Vector2Int>();
    [SerializeField] private float timeToConfirm = 5;

    private TMP_Dropdown dropdown;
    [SerializeField] private Selectable confirmSelectable;

    private bool changeMade;
    private float lastChangeTime;

    private int lastResolutionIndex;

    private void Start()
    {
        dropdown = GetComponent<TMP_Dropdown>();

        Vector2Int defaultResolution = new Vector2Int(Screen.currentResolution.width, Screen.currentResolution.height);

        if(!resolutionList.Contains(defaultResolution))
            resolutionList.Add(defaultResolution);

        // The current monitor's resolution is the revert target until the saved settings load.
        lastResolutionIndex = resolutionList.IndexOf(defaultResolution);

        dropdown.options.Clear();

        for(int i = 0; i < resolutionList.Count; i++)
        {
            dropdown.options.Add(new TMP_Dropdown.OptionData($"{resolutionList[i].x}x{resolutionList[i].y}"));

            if (defaultResolution == resolutionList[i])
            {
                dropdown.value = i;
                dropdown.RefreshShownValue();
            }
        }

        // Settings may not be loaded yet at Start, so applying them is deferred to the coroutine.
        StartCoroutine(StartCoroutine());
    }

    private IEnumerator StartCoroutine()
    {
        // Polls once per frame until the settings asset reports its first load finished.
        while (!settingsSO.GetIsFirstLoadFinished())
            yield return new WaitForEndOfFrame();

        LoadSettings();
    }

    private void LoadSettings()
    {
        Vector2Int localResolution = settingsSO.localSettingsData.resolution;

        // Adds a saved resolution missing from the list (one saved on another monitor) with its
        // label, so IndexOf below finds it.
        if (!resolutionList.Contains(localResolution))
        {
            resolutionList.Add(localResolution);
            dropdown.options.Add(new TMP_Dropdown.OptionData($"{localResolution.x}x{localResolution.y}"));
        }

        dropdown.value = resolutionList.IndexOf(localResolution);
        dropdown.RefreshShownValue();

        // The loaded resolution becomes the revert target for later changes.
        lastResolutionIndex = dropdown.value;

        ChangeFullscreen(settingsSO.localSettingsData.fullscreen);
    }

    private void LateUpdate()
    {
        if (changeMade)
        {
            // Once the deadline passes, the change is reverted as if declined, e.g. with
            // timeToConfirm 5 and a change at 12.0, it reverts after 17.0.
            if (Time.time > lastChangeTime + timeToConfirm)
                ChangeResolution(true);


            // Shows the seconds left rounded, e.g. 2.6 seconds left displays 3.
            confirmText.text = $"{ID_Confirm.GetLocalizedString()} ({Mathf.RoundToInt(lastChangeTime + timeToConfirm - Time.time)})";
        }
    }

    public void ChangeResolution(bool back = false)
    {
        // Nothing happens when the chosen entry matches the last confirmed one, unless reverting.
        if(back || resolutionList[lastResolutionIndex] != resolutionList[dropdown.value])
        {
            if (!back)
            {
                // The confirmation flow starts only while the root is at the origin; otherwise the
                // resolution is applied below with no prompt and no revert timer.
                if ((Vector2)transform.root.position == Vector2.zero)
                {
                    // The revert target is the saved resolution, not the previous dropdown value,
                    // so repeated unconfirmed changes all revert to the saved one.
                    lastResolutionIndex = resolutionList.IndexOf(settingsSO.localSettingsData.resolution);

                    changeMade = true;
                    blackScreen.SetActive(true);

                    lastChangeTime = Time.time;
                    confirmTransform.gameObject.SetActive(true);
                    FindFirstObjectByType<SelectIfController>().Select(confirmSelectable);
                }
            }
            else
            {
                dropdown.value = lastResolutionIndex;
                dropdown.RefreshShownValue();

                changeMade = false;
                blackScreen.SetActive(false);
                confirmTransform.gameObject.SetActive(false);
            }

            Vector2Int resolution = resolutionList[dropdown.value];
            // Keeps the current fullscreen mode while changing the size.
            Screen.SetResolution(resolution.x, resolution.y, Screen.fullScreen);
        }
    }

    public void ConfirmResolution(bool confirm)
    {
        // The prompt is cleared before reverting or saving so LateUpdate stops counting down.
        changeMade = false;
        blackScreen.SetActive(false);
        confirmTransform.gameObject.SetActive(false);

        if (!confirm)
        {
            // ChangeResolution(true) resets the dropdown to lastResolutionIndex and reapplies that
            // resolution.
            ChangeResolution(true);
        }
        else
        {
            // The confirmed index becomes the new revert target and is saved.
            lastResolutionIndex = dropdown.value;

            settingsSO.localSettingsData.resolution = resolutionList[dropdown.value];
            settingsSO.SaveJSON();
        }

        StartCoroutine(SelectAutoSelectCoroutine());
    }

    private IEnumerator SelectAutoSelectCoroutine()
    {
        // Waits until the frame ends, after the confirm panel is hidden, before returning
        // selection to the dropdown.
        yield return new WaitForEndOfFrame();
        FindFirstObjectByType<SelectIfController>().Select(dropdown);
    }

    public void ChangeFullscreen(bool fullscreen)
    {
        fullscreenToggle.isOn = fullscreen;

        // Reapplies the current dropdown resolution with the new mode and saves the choice at
        // once, with no confirmation step.
        Vector2Int resolution = resolutionList[dropdown.value];
        Screen.SetResolution(resolution.x, resolution.y, fullscreen);

        settingsSO.localSettingsData.fullscreen = fullscreen;
        settingsSO.SaveJSON();
    }
}
