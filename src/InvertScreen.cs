/*
 * Toggles an upside-down view by tweening the camera's local Z rotation between 0 and 180 degrees
 * over one second, and after that second switches UI navigation inversion on or off through
 * LookAxisInverter.
 */
using Unity.VisualScripting;
using UnityEngine;

public class InvertScreen : MonoBehaviour
{
    [SerializeField] private GameObject cameraGO;
    private bool isScreenInverted = false;
    
    private PrimeTween.Tween invertTween;
    private LookAxisInverter lookAxisInverter;

    private void Awake()
    {
        lookAxisInverter = FindFirstObjectByType<LookAxisInverter>();
    }

    public void SwapInvertScreen()
    {
        SetInvertScreen(!isScreenInverted);
    }
    
    public void SetInvertScreen(bool invert)
    {
        // Returning on an unchanged state avoids replaying the tween and the sound.
        if (invert == isScreenInverted) return;
        
        isScreenInverted = invert;

        // Stopping the running tween lets a quick toggle start from the current rotation instead
        // of competing with the old tween.
        invertTween.Stop();
        invertTween = PrimeTween.Tween.LocalRotation(cameraGO.transform, invert ? new Vector3(0, 0, 180) : Vector3.zero, 1, PrimeTween.Ease.InOutBack);
        if (invert)
        {
            // The one-second delay matches the tween duration.
            Invoke(nameof(InvertControllerNavigation), 1f);
        }
        else
        {
            Invoke(nameof(SetBackControllerNavigation), 1f);
        }
        string soundName = invert ? "InvertScreen_Enable" : "InvertScreen_Disable";
        SoundManager.Instance.PlaySound2D(soundName);
    }
    
    private void InvertControllerNavigation()
    {
        lookAxisInverter.SetInvertUINavigation(true, true);
    }
    
    private void SetBackControllerNavigation()
    {
        lookAxisInverter.SetInvertUINavigation(false, false);
    }

    // For Debug
    [ContextMenu("Test Invert")]
    public void TestInvert()
    {
        SetInvertScreen(true);
    }
    
    [ContextMenu("Test Invert Back")]
    public void TestInvertBack()
    {
        SetInvertScreen(false);
    }
}
