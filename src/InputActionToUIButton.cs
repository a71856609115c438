/*
 * Lets an input action press this UI element. When the referenced action is performed while the
 * object is on screen, it sends a pointer-down to any IPointerDownHandler and invokes an
 * interactable Button's onClick. It then either keeps the previous selection or selects this
 * element through SelectIfController. It can also add a child Image showing a gamepad hint sprite,
 * placed using the inspector anchors, size and offset.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class InputActionToUIButton : MonoBehaviour
{
    [SerializeField] private InputActionReference actionReference;
    [SerializeField] private bool selectOnAction = true;
    [SerializeField] private bool doAction = true;
    [Header("Gamepad Key UI")]
    [SerializeField] private Sprite gamepadHintSprite; // assign in inspector
    [SerializeField] private Vector3 hintOffset = new Vector3(0f, 0f, 0f);
    [SerializeField] private Vector2 hintAnchorMin = new Vector2(0f,0f);
    [SerializeField] private Vector2 hintAnchorMax = new Vector2(0f, 0f);
    [SerializeField] private Vector2 hintSize = new Vector2(8, 8);

    private IPointerDownHandler pointerDownHandler;
    private SelectIfController selectIfController;
    private Button button;
    private GameObject hintInstance;
    private Image hintImage;

    private bool usingGamepad;

    Selectable selectable;
    private void Awake()
    {
        pointerDownHandler = GetComponent<IPointerDownHandler>();
        selectIfController = FindFirstObjectByType<SelectIfController>();
        button = GetComponent<Button>();
        selectable = GetComponent<Selectable>();
        // usingGamepad starts false, so this builds the hint hidden; nothing is created when no
        // sprite is assigned.
        ShowGamepadHint();

    }

    private void OnEnable()
    {
        if(actionReference != null && actionReference.action != null)
        {
            // The handler is subscribed only while enabled, and OnDisable removes it.
            actionReference.action.performed += OnActionPerformed;
        }
    }

    private void OnDisable()
    {
        if (actionReference != null && actionReference.action != null)
        {
            actionReference.action.performed -= OnActionPerformed;
        }
    }

    private void OnActionPerformed(InputAction.CallbackContext context)
    {
        if(StaticUIMethods.IsOnScreen(gameObject))
        {
            // The current selection is stored before the click so it can be restored when
            // selectOnAction is off.
            GameObject previusGo = EventSystem.current.currentSelectedGameObject;

            // For IPointerDownHandler
            if (pointerDownHandler != null && doAction)
            {
                PointerEventData pointerData = new PointerEventData(EventSystem.current);
                pointerDownHandler.OnPointerDown(pointerData);
            }

            // For Button.onClick
            if (button != null && button.IsInteractable())
            {
                if(doAction)
                    button.onClick.Invoke();
                // Selection handling runs even when doAction is false, so the action can be used
                // just to move focus.
                if(!selectOnAction)
                    EventSystem.current.SetSelectedGameObject(previusGo);
                else
                    selectIfController.Select(selectable);

            }
        }
            
    }

    private void OnAnyInput(InputControl control)
    {
        // Check if the input came from a gamepad
        if (control.device is Gamepad)
        {
            if (!usingGamepad)
            {
                usingGamepad = true;
                ShowGamepadHint();
            }
        }
        // Check if the input came from keyboard or mouse
        else if (control.device is Mouse || control.device is Keyboard)
        {
            if (usingGamepad)
            {
                usingGamepad = false;
                HideGamepadHint();
            }
        }
    }


    private void ShowGamepadHint()
    {
        if (gamepadHintSprite == null) return;

        // The hint object is created once and reused; later calls only toggle its active state.
        if (hintInstance == null)
        {

            hintInstance = new GameObject("GamepadHint");
            // Passing false for worldPositionStays keeps the new object's local values, so the
            // anchors and offset set below are relative to this element.
            hintInstance.transform.SetParent(transform, false);
            hintImage = hintInstance.AddComponent<Image>();
            hintImage.rectTransform.sizeDelta = hintSize;
            hintImage.sprite = gamepadHintSprite;
            hintImage.rectTransform.anchorMin = hintAnchorMin;
            hintImage.rectTransform.anchorMax = hintAnchorMax;
            // The Vector3 offset is converted to a Vector2, which drops z.
            hintImage.rectTransform.anchoredPosition = hintOffset;
            hintImage.gameObject.AddComponent<SetActiveOnControllerOnly>();

        }

        // Show only if using gamepad
        hintInstance.SetActive(usingGamepad);
    }

    private void HideGamepadHint()
    {
        if (hintInstance != null)
        {
            hintInstance.SetActive(false);
        }
    }
}
