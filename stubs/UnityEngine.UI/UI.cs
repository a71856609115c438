// Stand-in for UnityEngine.UI (Unity UI package): Graphic, MaskableGraphic, Image, Selectable with Navigation/ColorBlock/SpriteState, Button, Toggle, Slider.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        private static Material defaultMaterial;

        private Color colorValue = Color.white;
        private Material materialValue;
        private bool raycastTargetValue = true;

        // The shared material of graphics that were given none.
        public static Material defaultGraphicMaterial
        {
            get
            {
                if (defaultMaterial == null)
                {
                    defaultMaterial = new Material();
                    defaultMaterial.name = "Default UI Material";
                }
                return defaultMaterial;
            }
        }

        /// <summary>
        /// Colour and material are only stored here; Unity's graphic also marks itself dirty so
        /// that it is redrawn.
        /// </summary>
        public virtual Color color
        {
            get { return colorValue; }
            set { colorValue = value; }
        }

        public virtual Material material
        {
            get { return materialValue != null ? materialValue : defaultGraphicMaterial; }
            set { materialValue = value; }
        }

        public virtual bool raycastTarget
        {
            get { return raycastTargetValue; }
            set { raycastTargetValue = value; }
        }

        public RectTransform rectTransform
        {
            get { return (RectTransform)transform; }
        }
    }

    public class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        private Sprite spriteValue;
        private float fillAmountValue = 1f;

        public Sprite sprite
        {
            get { return spriteValue; }
            set { spriteValue = value; }
        }

        public float fillAmount
        {
            get { return fillAmountValue; }
            set { fillAmountValue = Mathf.Clamp01(value); }
        }
    }

    [Serializable]
    public struct Navigation
    {
        public enum Mode
        {
            None = 0,
            Horizontal = 1,
            Vertical = 2,
            Automatic = 3,
            Explicit = 4
        }

        public Mode mode;
        public Selectable selectOnUp;
        public Selectable selectOnDown;
        public Selectable selectOnLeft;
        public Selectable selectOnRight;
    }

    [Serializable]
    public struct ColorBlock
    {
        public Color selectedColor;
    }

    [Serializable]
    public struct SpriteState
    {
        public Sprite selectedSprite;
    }

    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        public enum Transition
        {
            None,
            ColorTint,
            SpriteSwap,
            Animation
        }

        // Enabled selectables, the candidates of automatic navigation.
        private static readonly List<Selectable> selectables = new List<Selectable>();

        private bool interactableValue = true;
        private Navigation navigationValue = new Navigation { mode = Navigation.Mode.Automatic };
        private Transition transitionValue = Transition.ColorTint;
        private ColorBlock colorsValue = new ColorBlock { selectedColor = Color.white };
        private SpriteState spriteStateValue;

        public bool interactable
        {
            get { return interactableValue; }
            set
            {
                if (interactableValue == value)
                {
                    return;
                }
                interactableValue = value;
                // A selectable that stops being interactable gives up the selection.
                if (!value && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
                {
                    EventSystem.current.SetSelectedGameObject(null);
                }
            }
        }

        public Navigation navigation
        {
            get { return navigationValue; }
            set { navigationValue = value; }
        }

        public Transition transition
        {
            get { return transitionValue; }
            set { transitionValue = value; }
        }

        public ColorBlock colors
        {
            get { return colorsValue; }
            set { colorsValue = value; }
        }

        public SpriteState spriteState
        {
            get { return spriteStateValue; }
            set { spriteStateValue = value; }
        }

        protected virtual void OnEnable()
        {
            selectables.Add(this);
        }

        protected virtual void OnDisable()
        {
            selectables.Remove(this);
        }

        public virtual bool IsInteractable()
        {
            return interactableValue;
        }

        public virtual void Select()
        {
            if (EventSystem.current != null)
            {
                EventSystem.current.SetSelectedGameObject(gameObject);
            }
        }

        // A navigation move: to the selectable found on the move's main axis; one that is switched
        // off keeps the focus where it is.
        public virtual void Move(Vector2 move)
        {
            // Unity's selectable does this in OnMove from an AxisEventData; this stub is not an
            // IMoveHandler and takes the move vector directly.
            Selectable next = Mathf.Abs(move.x) > Mathf.Abs(move.y)
                ? (move.x > 0f ? FindSelectableOnRight() : FindSelectableOnLeft())
                : (move.y > 0f ? FindSelectableOnUp() : FindSelectableOnDown());
            if (next != null && next.IsActive())
            {
                next.Select();
            }
        }

        public Selectable FindSelectableOnUp()
        {
            return FindSelectableOn(navigationValue.selectOnUp, Navigation.Mode.Vertical, Vector2.up);
        }

        public Selectable FindSelectableOnDown()
        {
            return FindSelectableOn(navigationValue.selectOnDown, Navigation.Mode.Vertical, Vector2.down);
        }

        public Selectable FindSelectableOnLeft()
        {
            return FindSelectableOn(navigationValue.selectOnLeft, Navigation.Mode.Horizontal, Vector2.left);
        }

        public Selectable FindSelectableOnRight()
        {
            return FindSelectableOn(navigationValue.selectOnRight, Navigation.Mode.Horizontal, Vector2.right);
        }

        private Selectable FindSelectableOn(Selectable explicitTarget, Navigation.Mode axis, Vector2 direction)
        {
            Navigation.Mode mode = navigationValue.mode;
            if (mode == Navigation.Mode.Explicit)
            {
                return explicitTarget;
            }
            if (mode != Navigation.Mode.Automatic && mode != axis)
            {
                return null;
            }
            // The nearest active, interactable selectable on that side; being in line counts more
            // than being close.
            Vector2 origin = transform.position;
            Selectable best = null;
            float bestScore = 0f;
            foreach (Selectable s in selectables)
            {
                if (s == null || s == this || !s.isActiveAndEnabled || !s.IsInteractable() || s.navigationValue.mode == Navigation.Mode.None)
                {
                    continue;
                }
                Vector2 offset = (Vector2)s.transform.position - origin;
                float along = Vector2.Dot(direction, offset);
                if (along <= 0f)
                {
                    continue;
                }
                float score = along / offset.sqrMagnitude;
                if (score > bestScore)
                {
                    bestScore = score;
                    best = s;
                }
            }
            return best;
        }

        // A left press on an interactable selectable selects it.
        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }
            if (IsInteractable() && navigationValue.mode != Navigation.Mode.None && EventSystem.current != null)
            {
                EventSystem.current.SetSelectedGameObject(gameObject, eventData);
            }
        }

        // The other handlers only change how a selectable looks; nothing is drawn here.
        public virtual void OnPointerUp(PointerEventData eventData)
        {
        }

        public virtual void OnPointerEnter(PointerEventData eventData)
        {
        }

        public virtual void OnPointerExit(PointerEventData eventData)
        {
        }

        public virtual void OnSelect(BaseEventData eventData)
        {
        }

        public virtual void OnDeselect(BaseEventData eventData)
        {
        }
    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        private ButtonClickedEvent onClickValue = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get { return onClickValue; }
            set { onClickValue = value; }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                Press();
            }
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            Press();
        }

        private void Press()
        {
            if (IsActive() && IsInteractable())
            {
                onClickValue.Invoke();
            }
        }
    }

    public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        public ToggleEvent onValueChanged = new ToggleEvent();

        private bool isOnValue;

        public bool isOn
        {
            get { return isOnValue; }
            set { Set(value, true); }
        }

        public void SetIsOnWithoutNotify(bool value)
        {
            Set(value, false);
        }

        /// <summary>
        /// No ToggleGroup or checkmark graphic is involved here; Unity's toggle also updates its
        /// group and fades its graphic.
        /// </summary>
        private void Set(bool value, bool notify)
        {
            if (isOnValue == value)
            {
                return;
            }
            isOnValue = value;
            if (notify)
            {
                onValueChanged.Invoke(value);
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                InternalToggle();
            }
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            InternalToggle();
        }

        private void InternalToggle()
        {
            if (IsActive() && IsInteractable())
            {
                isOn = !isOn;
            }
        }
    }

    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }

        public SliderEvent onValueChanged = new SliderEvent();

        private float minValueField;
        private float maxValueField = 1f;
        private float valueField;

        public float minValue
        {
            get { return minValueField; }
            set
            {
                minValueField = value;
                Set(valueField);
            }
        }

        public float maxValue
        {
            get { return maxValueField; }
            set
            {
                maxValueField = value;
                Set(valueField);
            }
        }

        // A press sets the value from the pointer's place across the slider's width.
        public override void OnPointerDown(PointerEventData eventData)
        {
            base.OnPointerDown(eventData);
            // Unity's slider measures against its handle or fill area, honours its direction and
            // also follows drags; here only a press counts, across the slider's own width, from
            // left to right.
            RectTransform rt = (RectTransform)transform;
            float left = rt.position.x - rt.sizeDelta.x * rt.pivot.x;
            value = minValueField + (maxValueField - minValueField) * Mathf.Clamp01((eventData.position.x - left) / rt.sizeDelta.x);
        }

        // Left and right step the value by a tenth of its range; up and down navigate.
        public override void Move(Vector2 move)
        {
            // Unlike Unity, this slider steps even when it is inactive or not interactable, and
            // there is no whole-number step of 1 or direction setting, so left always lowers the
            // value: with min 0, max 1 and value 0.5, right gives 0.6.
            if (Mathf.Abs(move.x) > Mathf.Abs(move.y))
            {
                value += Mathf.Sign(move.x) * (maxValueField - minValueField) * 0.1f;
                return;
            }
            base.Move(move);
        }

        // Kept between minValue and maxValue; onValueChanged fires only on a change.
        public float value
        {
            get { return valueField; }
            set { Set(value); }
        }

        private void Set(float input)
        {
            float clamped = Mathf.Clamp(input, minValueField, maxValueField);
            if (valueField == clamped)
            {
                return;
            }
            valueField = clamped;
            onValueChanged.Invoke(clamped);
        }
    }
}
