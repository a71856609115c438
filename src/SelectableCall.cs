/*
 * Lets keyboard or controller selection drive the same pointer handlers a mouse would. Awake picks
 * each of the four handlers either from a chosen component, when one is set and that handler's
 * manual flag is on, or from a matching component on this object. Selecting and deselecting then
 * fire enter and exit. While the element is selected and a controller is active, Update turns each
 * listed input action's press and release into down and up calls.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

public class SelectableCall : MonoBehaviour, ISelectHandler, IDeselectHandler
{
    [SerializeField]
    private string[] inputDownActionsStringArray = new string[] { "Submit", "X", "Y", "B" };

    private bool isSelected;

    /// <summary>
    /// Actions currently seen as pressed. Membership in this list turns a held button into a single
    /// down call and a single up call.
    /// </summary>
    private List<string> actionsHold = new();
    private PlayerInput playerInput;

    [Header("Manual IPointer SetUp")]
    [SerializeField]
    private MonoBehaviour monoBehaviourInterface = null;

    [SerializeField]
    private bool manualEnterHandler = false;

    [SerializeField]
    private bool manualExitHandler = false;

    [SerializeField]
    private bool manualDownHandler = false;

    [SerializeField]
    private bool manualUpHandler = false;
    private IPointerEnterHandler pointerEnterHandler = null;
    private IPointerExitHandler pointerExitHandler = null;
    private IPointerDownHandler pointerDownHandler = null;
    private IPointerUpHandler pointerUpHandler = null;

    private void Awake()
    {
        playerInput = FindFirstObjectByType<PlayerInput>();

        // A manual flag requires monoBehaviourInterface to implement that interface, or the cast
        // throws InvalidCastException in Awake. With no component set, the flags are ignored.
        bool useInterface = monoBehaviourInterface != null;
        pointerEnterHandler = (
            useInterface && manualEnterHandler
                ? (IPointerEnterHandler)monoBehaviourInterface
                : this.GetComponent<IPointerEnterHandler>()
        );
        pointerExitHandler = (
            useInterface && manualExitHandler
                ? (IPointerExitHandler)monoBehaviourInterface
                : this.GetComponent<IPointerExitHandler>()
        );
        pointerDownHandler = (
            useInterface && manualDownHandler
                ? (IPointerDownHandler)monoBehaviourInterface
                : this.GetComponent<IPointerDownHandler>()
        );
        pointerUpHandler = (
            useInterface && manualUpHandler
                ? (IPointerUpHandler)monoBehaviourInterface
                : this.GetComponent<IPointerUpHandler>()
        );
    }

    public void OnSelect(BaseEventData eventData)
    {
        isSelected = true;

        //Fire event generally called by "IPointerEnterHandler" when element is selected
        if (pointerEnterHandler != null)
        {
            // A fresh PointerEventData carries only the current EventSystem, so handlers receive
            // no pointer position.
            PointerEventData pointerEventData = new PointerEventData(EventSystem.current);
            pointerEnterHandler.OnPointerEnter(pointerEventData);
        }
    }

    public void OnDeselect(BaseEventData eventData)
    {
        isSelected = false;

        //Fire event generally called by "IPointerExitHandler" when element has just be unselected
        if (pointerExitHandler != null)
        {
            PointerEventData pointerEventData = new PointerEventData(EventSystem.current);
            pointerExitHandler.OnPointerExit(pointerEventData);
        }
    }

    /// <summary>
    /// An action still held at deselection stays in actionsHold, so its up call comes only after
    /// the element is selected again and the action reads as released.
    /// </summary>
    void Update()
    {
        if (isSelected && ManageOnlyController.IsControllerActive())
        {
            for (int i = 0; i < inputDownActionsStringArray.Length; i++)
            {
                var actionString = inputDownActionsStringArray[i];
                var isPressed = playerInput.actions[actionString].IsPressed();
                var containsAction = actionsHold.Contains(actionString);
                //Down events
                if (isPressed && !containsAction)
                {
                    actionsHold.Add(actionString);

                    //Fire event generally called by "IPointerDownHandler" when down Event is triggered
                    if (pointerDownHandler != null)
                    {
                        PointerEventData pointerEventData = new PointerEventData(
                            EventSystem.current
                        );
                        pointerDownHandler.OnPointerDown(pointerEventData);
                    }
                }
                //Up events
                else if (!isPressed && containsAction)
                {
                    actionsHold.Remove(actionString);

                    //Fire event generally called by "IPointerUpHandler" when up Event is triggered
                    if (pointerUpHandler != null)
                    {
                        PointerEventData pointerEventData = new PointerEventData(
                            EventSystem.current
                        );
                        pointerUpHandler.OnPointerUp(pointerEventData);
                    }
                }
            }
        }
    }
}
