// Stand-in for UnityEngine.EventSystems (Unity UI package): EventSystem (current, selection), the handler interfaces, event data, ExecuteEvents, and PointerInput, the host's pointer.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler
    {
    }

    public interface IPointerEnterHandler : IEventSystemHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler : IEventSystemHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    public interface IPointerDownHandler : IEventSystemHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler : IEventSystemHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public interface ISelectHandler : IEventSystemHandler
    {
        void OnSelect(BaseEventData eventData);
    }

    public interface IDeselectHandler : IEventSystemHandler
    {
        void OnDeselect(BaseEventData eventData);
    }

    public interface ISubmitHandler : IEventSystemHandler
    {
        void OnSubmit(BaseEventData eventData);
    }

    /// <summary>
    /// Unlike Unity's UIBehaviour, this class is not abstract and has none of Unity's other
    /// members, such as IsDestroyed or the rect-transform callbacks.
    /// </summary>
    public class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive()
        {
            return isActiveAndEnabled;
        }
    }

    /// <summary>
    /// Unlike Unity's BaseEventData, this one exposes nothing: it has no selectedObject,
    /// currentInputModule, used flag, or Use and Reset methods, and only holds the event system it
    /// was made for.
    /// </summary>
    public class BaseEventData
    {
        private readonly EventSystem eventSystem;

        public BaseEventData(EventSystem eventSystem)
        {
            this.eventSystem = eventSystem;
        }
    }

    /// <summary>
    /// Carries only the button, position and enter and press objects, as plain fields; Unity's
    /// PointerEventData has these as properties alongside many more, such as pressPosition, delta,
    /// clickCount and the raycast results.
    /// </summary>
    public class PointerEventData : BaseEventData
    {
        public enum InputButton
        {
            Left,
            Right,
            Middle
        }

        public InputButton button;
        public Vector2 position;
        public GameObject pointerEnter;
        public GameObject pointerPress;

        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }
    }

    /// <summary>
    /// Keeps only the current system and the selection; Unity's EventSystem also offers
    /// firstSelectedGameObject, sendNavigationEvents, alreadySelecting and IsPointerOverGameObject,
    /// and hands input to its input modules.
    /// </summary>
    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> systems = new List<EventSystem>();

        [System.NonSerialized] private GameObject selected;
        [System.NonSerialized] private bool selecting;

        /// <summary>
        /// Here the most recently enabled system is current and the property cannot be set; in
        /// Unity the first system in its list is current, and assigning current moves that system
        /// to the front.
        /// </summary>
        public static EventSystem current
        {
            get { return systems.Count > 0 ? systems[systems.Count - 1] : null; }
        }

        public GameObject currentSelectedGameObject
        {
            get { return selected; }
        }

        protected virtual void OnEnable()
        {
            systems.Remove(this);
            systems.Add(this);
        }

        protected virtual void OnDisable()
        {
            systems.Remove(this);
        }

        // The UI input module's part: the pointer's raycast ends a hover, the PlayerInput's Navigate
        // moves the selection (a Slider takes left/right as steps) and Submit goes to the selected
        // object's submit handler.
        private void Update()
        {
            if (this == current)
            {
                PointerInput.Raycast();
            }
            UnityEngine.InputSystem.PlayerInput playerInput = FindFirstObjectByType<UnityEngine.InputSystem.PlayerInput>();
            if (this != current || playerInput == null || selected == null || !selected.activeInHierarchy)
            {
                return;
            }
            UnityEngine.InputSystem.InputAction navigate = playerInput.actions["Navigate"];
            if (navigate.enabled && navigate.triggered)
            {
                UnityEngine.UI.Selectable selectable = selected.GetComponent<UnityEngine.UI.Selectable>();
                Vector2 move = navigate.ReadValue<Vector2>();
                if (selectable != null)
                {
                    selectable.Move(move);
                }
            }
            UnityEngine.InputSystem.InputAction submit = playerInput.actions["Submit"];
            if (submit.enabled && submit.triggered)
            {
                ExecuteEvents.Execute(selected, new BaseEventData(this), ExecuteEvents.submitHandler);
            }
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            SetSelectedGameObject(selected, new BaseEventData(this));
        }

        // The old object gets IDeselectHandler, the new one ISelectHandler; a call made from
        // inside those handlers is refused.
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (selecting)
            {
                Debug.LogError("EventSystem: SetSelectedGameObject(" + selected + ") refused while a selection change runs.");
                return;
            }
            if (ReferenceEquals(selected, this.selected) || selected == null && this.selected == null)
            {
                return;
            }
            selecting = true;
            try
            {
                GameObject old = this.selected;
                if (old != null)
                {
                    ExecuteEvents.Execute(old, pointer, ExecuteEvents.deselectHandler);
                }
                this.selected = selected;
                if (selected != null)
                {
                    ExecuteEvents.Execute(selected, pointer, ExecuteEvents.selectHandler);
                }
            }
            finally
            {
                selecting = false;
            }
        }
    }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static EventFunction<IPointerEnterHandler> pointerEnterHandler
        {
            // Event data that is not a PointerEventData fails this cast with an
            // InvalidCastException, which Execute logs; in Unity the handler checks the type first
            // and throws an ArgumentException instead.
            get { return (h, d) => h.OnPointerEnter((PointerEventData)d); }
        }

        public static EventFunction<IPointerExitHandler> pointerExitHandler
        {
            get { return (h, d) => h.OnPointerExit((PointerEventData)d); }
        }

        public static EventFunction<IPointerDownHandler> pointerDownHandler
        {
            get { return (h, d) => h.OnPointerDown((PointerEventData)d); }
        }

        public static EventFunction<IPointerUpHandler> pointerUpHandler
        {
            get { return (h, d) => h.OnPointerUp((PointerEventData)d); }
        }

        public static EventFunction<IPointerClickHandler> pointerClickHandler
        {
            get { return (h, d) => h.OnPointerClick((PointerEventData)d); }
        }

        public static EventFunction<ISelectHandler> selectHandler
        {
            get { return (h, d) => h.OnSelect(d); }
        }

        public static EventFunction<IDeselectHandler> deselectHandler
        {
            get { return (h, d) => h.OnDeselect(d); }
        }

        public static EventFunction<ISubmitHandler> submitHandler
        {
            get { return (h, d) => h.OnSubmit(d); }
        }

        // The target's own components that handle T and are active and enabled.
        private static List<T> Handlers<T>(GameObject target) where T : IEventSystemHandler
        {
            List<T> result = new List<T>();
            if (target == null)
            {
                return result;
            }
            foreach (Component c in target.GetComponents<Component>())
            {
                if (c is T handler && (!(c is Behaviour b) || b.isActiveAndEnabled))
                {
                    result.Add(handler);
                }
            }
            return result;
        }

        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            List<T> handlers = Handlers<T>(target);
            foreach (T handler in handlers)
            {
                if (handler is Object o && o == null)
                {
                    continue;
                }
                try
                {
                    functor(handler, eventData);
                }
                catch (System.Exception e)
                {
                    Debug.LogException(e);
                }
            }
            return handlers.Count > 0;
        }

        public static bool CanHandleEvent<T>(GameObject go) where T : IEventSystemHandler
        {
            return Handlers<T>(go).Count > 0;
        }

        // The first object from root up through its parents that handles T.
        public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
        {
            for (Transform t = root != null ? root.transform : null; t != null; t = t.parent)
            {
                if (CanHandleEvent<T>(t.gameObject))
                {
                    return t.gameObject;
                }
            }
            return null;
        }

        public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler
        {
            GameObject handler = GetEventHandler<T>(root);
            if (handler != null)
            {
                Execute(handler, eventData, callbackFunction);
            }
            return handler;
        }
    }

    // For the host: one mouse pointer. Enter/exit go to the object under the pointer and its parents
    // (those it was not already over); down, up and click go up the hierarchy to the first handler.
    public static class PointerInput
    {
        private static GameObject hovered;
        private static GameObject pressed;
        private static GameObject clickTarget;
        private static PointerEventData.InputButton pressedButton;

        public static GameObject Hovered
        {
            get { return hovered; }
        }

        public static GameObject Pressed
        {
            get { return pressed; }
        }

        private static PointerEventData NewEventData(GameObject target, PointerEventData.InputButton button)
        {
            PointerEventData data = new PointerEventData(EventSystem.current);
            data.button = button;
            data.position = UnityEngine.InputSystem.Mouse.current.position.ReadValue();
            data.pointerEnter = hovered;
            data.pointerPress = pressed;
            return data;
        }

        private static List<GameObject> Chain(GameObject go)
        {
            List<GameObject> chain = new List<GameObject>();
            for (Transform t = go != null ? go.transform : null; t != null; t = t.parent)
            {
                chain.Add(t.gameObject);
            }
            return chain;
        }

        // Moves the pointer over target (null: over nothing).
        public static void Enter(GameObject target)
        {
            if (target == hovered && target != null)
            {
                return;
            }
            List<GameObject> oldChain = Chain(hovered);
            List<GameObject> newChain = Chain(target);
            PointerEventData data = NewEventData(target, PointerEventData.InputButton.Left);
            foreach (GameObject go in oldChain)
            {
                if (!newChain.Contains(go))
                {
                    ExecuteEvents.Execute(go, data, ExecuteEvents.pointerExitHandler);
                }
            }
            hovered = target;
            data.pointerEnter = target;
            for (int i = newChain.Count - 1; i >= 0; i--)
            {
                if (!oldChain.Contains(newChain[i]))
                {
                    ExecuteEvents.Execute(newChain[i], data, ExecuteEvents.pointerEnterHandler);
                }
            }
        }

        internal static void Exit()
        {
            Enter(null);
        }

        // Each frame: the hover ends once its object is switched off or no longer covers the
        // pointer (a screen slid over it or it slid away).
        internal static void Raycast()
        {
            if (hovered != null && !(hovered.activeInHierarchy && UnderPointer(hovered)))
            {
                Exit();
            }
        }

        private static bool UnderPointer(GameObject go)
        {
            Vector2 point = UnityEngine.InputSystem.Mouse.current.position.ReadValue();
            RectTransform rt = (RectTransform)go.transform;
            Vector2 bottomLeft = (Vector2)rt.position - new Vector2(rt.pivot.x * rt.sizeDelta.x, rt.pivot.y * rt.sizeDelta.y);
            Vector2 min = Camera.main.WorldToScreenPoint(bottomLeft);
            Vector2 max = Camera.main.WorldToScreenPoint(bottomLeft + rt.sizeDelta);
            return point.x >= min.x && point.x <= max.x && point.y >= min.y && point.y <= max.y;
        }

        // Presses a button over target: the selection is dropped unless target (or a parent)
        // takes it, then the first down handler up the hierarchy gets the press.
        public static void Down(GameObject target, PointerEventData.InputButton button)
        {
            Enter(target);
            PointerEventData data = NewEventData(target, button);
            EventSystem eventSystem = EventSystem.current;
            if (eventSystem != null && ExecuteEvents.GetEventHandler<ISelectHandler>(target) != eventSystem.currentSelectedGameObject)
            {
                eventSystem.SetSelectedGameObject(null, data);
            }
            GameObject handler = ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.pointerDownHandler);
            clickTarget = ExecuteEvents.GetEventHandler<IPointerClickHandler>(target);
            pressed = handler != null ? handler : clickTarget;
            pressedButton = button;
        }

        // Releases the button over target: up goes to the pressed object, click to the clickable
        // object of the press when the release is over it too.
        public static void Up(GameObject target, PointerEventData.InputButton button)
        {
            Enter(target);
            PointerEventData data = NewEventData(target, button);
            GameObject press = pressed;
            GameObject click = clickTarget;
            if (press == null || pressedButton != button)
            {
                return;
            }
            pressed = null;
            clickTarget = null;
            data.pointerPress = press;
            ExecuteEvents.Execute(press, data, ExecuteEvents.pointerUpHandler);
            if (click != null && ExecuteEvents.GetEventHandler<IPointerClickHandler>(target) == click)
            {
                ExecuteEvents.Execute(click, data, ExecuteEvents.pointerClickHandler);
            }
        }

        // Enter, down and up over target in one go.
        public static void Click(GameObject target, PointerEventData.InputButton button = PointerEventData.InputButton.Left)
        {
            Down(target, button);
            Up(target, button);
        }

        public static void Reset()
        {
            hovered = null;
            pressed = null;
            clickTarget = null;
        }
    }
}
