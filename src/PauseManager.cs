/*
 * Toggles pause by setting the time scale to 0 or 1, sliding a dock and fading a screen overlay
 * with unscaled-time tweens. Hiding deactivates both objects only after the one-second slide-out.
 * Start finds the HP dock and main component, then applies an instant unpause so the UI begins
 * hidden. Unpausing calls back into main. The home flow shows a confirmation panel before
 * restoring time and triggering defeat.
 */
using System.Collections;
using System.Collections.Generic;
using PrimeTween;
using TMPro;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PauseManager : MonoBehaviour
{
    [SerializeField] private Image pauseCache;
    [SerializeField] private RectTransform pauseDockRectTransform;
    [SerializeField] private Transform homeValidationPart;
    [SerializeField] private Button homeValidationButton;
    [SerializeField] private Selectable playSelectable;
    [SerializeField] private SelectIfController selectIfController;

    private bool isPausing;
    private Selectable selectableBeforePause;

    private Tween tweenPos;
    private Tween tweenColor;

    private Coroutine cacheCoroutine;
    private Coroutine pauseDockCoroutine;

    private HPDock hpDock;
    private Main main;

    private void Start()
    {
        hpDock = FindFirstObjectByType<HPDock>();
        main = FindFirstObjectByType<Main>();
        Pause(false, true);
    }

    public void PauseSwap()
    {
        Pause(!isPausing);
    }

    public void Pause(bool pause, bool instant = false)
    {
        isPausing = pause;

        // A time scale of 0 freezes scaled time, which is why the tweens and the delay coroutine
        // run on unscaled time.
        Time.timeScale = pause ? 0 : 1;

        // Stopping pending activation coroutines keeps an earlier one-second hide from
        // deactivating the dock after a quick re-pause.
        if (cacheCoroutine != null)
            StopCoroutine(cacheCoroutine);

        if (pauseDockCoroutine != null)
            StopCoroutine(pauseDockCoroutine);

        // Showing activates with no delay; hiding waits one real second (none when instant) so the
        // slide-out stays visible.
        pauseDockCoroutine = StartCoroutine(SetActiveWithDelay(pauseDockRectTransform.gameObject, isPausing, isPausing ? 0 : (instant ? 0 : 1)));
        cacheCoroutine = StartCoroutine(SetActiveWithDelay(pauseCache.gameObject, isPausing, isPausing ? 0 : (instant ? 0 : 1)));

        // Running tweens are stopped first so a half-finished animation does not fight the new
        // one.
        tweenColor.Stop();
        tweenPos.Stop();

        tweenColor = Tween.Color(pauseCache, pause ? Color.clear : Color.white, !pause ? Color.clear : Color.white, instant ? 0 : 1, Ease.InOutCubic, useUnscaledTime: true);
        // The dock moves between y -270 (hidden) and 0 (shown) over one second, or at once when
        // instant.
        tweenPos = Tween.Custom(pause ? -270 : 0, !pause ? -270 : 0, instant ? 0 : 1f, (newVal) => { pauseDockRectTransform.anchoredPosition = new Vector2(0, newVal); }, Ease.InOutCubic, useUnscaledTime: true);

        if (pause)
        {
            // The previous selection is stored only with a controller (none when nothing is
            // selected); it is restored on unpause.
            if(ManageOnlyController.IsControllerActive())
                selectableBeforePause = EventSystem.current.currentSelectedGameObject != null ? EventSystem.current.currentSelectedGameObject.GetComponent<Selectable>() : null;

            selectIfController.Select(playSelectable);

            homeValidationPart.gameObject.SetActive(false);
        }
        else
        {
            // main is set in Start, which itself unpauses instantly with no selection to restore.
            main.SetPausingDelay();
            if(!instant && selectableBeforePause != null)
                selectIfController.Select(selectableBeforePause);
        }
    }

    public void HomeButton()
    {
        homeValidationPart.gameObject.SetActive(true);
    }

    public void HomeValidationButton()
    {
        homeValidationButton.interactable = false;
        // Time must run again before defeat is triggered, because pausing set the time scale to 0.
        Time.timeScale = 1f;
        hpDock.Defeat();
    }

    /// <summary>
    /// Waits on real time so the delay still elapses while the time scale is zero.
    /// </summary>
    private IEnumerator SetActiveWithDelay(GameObject objectToActive, bool active, float delay)
    {
        yield return new WaitForSecondsRealtime(delay);
        objectToActive.SetActive(active);
    }
}
