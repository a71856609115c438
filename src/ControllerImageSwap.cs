/*
 * Swaps an Image between a keyboard-and-mouse sprite and a gamepad sprite, following the shared
 * controller flag. It checks again whenever the first PlayerInput found reports a control change,
 * and once each time it is enabled. The sprite is set at the end of the frame.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;

public class ControllerImageSwap : MonoBehaviour
{

    [SerializeField] private Sprite baseSprite;
    [SerializeField] private Sprite controllerSprite;
    private Image image;
    private PlayerInput playerInput;

    private void Awake()
    {
        image = GetComponent<Image>();
        playerInput = FindFirstObjectByType<PlayerInput>();
    }

    // Subscribe to the Auto-Switching event
    private void OnEnable()
    {
        if (playerInput != null)
        {
            playerInput.onControlsChanged += SetControllerSprite;
        }
        SetControllerSprite();
    }

    // Unsubscribe to avoid memory leaks
    private void OnDisable()
    {
        if (playerInput != null)
        {
            playerInput.onControlsChanged -= SetControllerSprite;
        }
        StopAllCoroutines();
    }

    /// <summary>
    /// The PlayerInput argument is ignored; its null default lets OnEnable call this method
    /// directly.
    /// </summary>
    public void SetControllerSprite(PlayerInput pi = null)
    {
        // Coroutines cannot start on an inactive object, so events that arrive while it is
        // inactive are skipped.
        if(gameObject.activeInHierarchy)
            StartCoroutine(SetControllerSpriteCoroutine());
    }

    IEnumerator SetControllerSpriteCoroutine()
    {
        yield return new WaitForEndOfFrame();

        if (image == null) yield break;

        bool isController = ManageOnlyController.IsControllerActive();

        image.sprite = isController ? controllerSprite : baseSprite;
    }
}
