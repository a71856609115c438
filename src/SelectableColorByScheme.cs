/*
 * Switches the look a Selectable shows when selected between a mouse look and a controller look,
 * using a colour or a sprite depending on its transition mode. It refreshes on enable and each
 * time the PlayerInput found in Awake reports a control change, and it applies the change at frame
 * end through a coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;


public class SelectableColorByScheme : MonoBehaviour
{
    [SerializeField] private Color baseSelectColor = Color.white;
    [SerializeField] private Color controllerSelectColor = new Color(1f, 0.9725491f, 0.3137255f, 1);
    [SerializeField] private Sprite baseSelectSprite;
    [SerializeField] private Sprite controllerSelectSprite;
    private Selectable selectable;
    private PlayerInput playerInput;

    private void Awake()
    {
        selectable = GetComponent<Selectable>();
        playerInput = FindFirstObjectByType<PlayerInput>();
    }
    private void OnEnable()
    {
        playerInput.onControlsChanged += SetControllerColors;
        SetControllerColors();
    }
    private void OnDisable()
    {
        playerInput.onControlsChanged -= SetControllerColors;
    }

    /// <summary>
    /// The PlayerInput argument only matches the onControlsChanged signature and is not used.
    /// </summary>
    public void SetControllerColors(PlayerInput playerInput = null)
    {
        StartCoroutine(SetControllerColorsCoroutine());
    }

    private IEnumerator SetControllerColorsCoroutine()
    {
        yield return new WaitForEndOfFrame();

        bool isController = ManageOnlyController.IsControllerActive();

        if(selectable == null) {
            yield break;
        }

        // With no controller active, OnDeselect drops the selected visuals of the focused object,
        // but the EventSystem selection itself is left as it is.
        if ((isController == false) && EventSystem.current.currentSelectedGameObject == selectable.gameObject)
        {
            selectable.OnDeselect(new BaseEventData(EventSystem.current));
        }

        if (selectable.transition == Selectable.Transition.SpriteSwap)
        {
            // SpriteState and ColorBlock are structs, so each is copied, edited and assigned back.
            SpriteState spriteState = selectable.spriteState;
            spriteState.selectedSprite = (isController) ? controllerSelectSprite : baseSelectSprite;
            selectable.spriteState = spriteState;
        }
        else
        {
            ColorBlock colorBlock = selectable.colors;
            colorBlock.selectedColor = (isController) ? controllerSelectColor : baseSelectColor;
            selectable.colors = colorBlock;
        }
    }
}
