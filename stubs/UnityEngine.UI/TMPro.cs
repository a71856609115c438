// Stand-in for TMPro (TextMesh Pro package): TMP_Text and TextMeshProUGUI (text, font size bound, font material), TMP_Dropdown (options, value, onValueChanged, the open list).
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Text : MaskableGraphic
    {
        private static Material defaultFontMaterial;

        private string textValue = "";
        private float fontSizeMaxValue = 72f;
        [NonSerialized] private Material fontMaterialInstance;

        public string text
        {
            get { return textValue; }
            set { textValue = value; }
        }

        public float fontSizeMax
        {
            get { return fontSizeMaxValue; }
            set { fontSizeMaxValue = value; }
        }

        // This text's own copy of the shared font material, made on first use.
        public Material fontMaterial
        {
            get
            {
                // A single plain material stands in for the font's material here; Unity's text
                // copies its font asset's shared material.
                if (defaultFontMaterial == null)
                {
                    defaultFontMaterial = new Material();
                    defaultFontMaterial.name = "Default Font Material";
                }
                if (fontMaterialInstance == null)
                {
                    fontMaterialInstance = new Material(defaultFontMaterial);
                }
                return fontMaterialInstance;
            }
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    // A click or submit opens the list: a child "Dropdown List" holding one hidden "Item" then a
    // Toggle per option, in a column below; choosing one sets the value and closes the list.
    public class TMP_Dropdown : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable]
        public class OptionData
        {
            public string text;

            public OptionData()
            {
            }

            public OptionData(string text)
            {
                this.text = text;
            }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int>
        {
        }

        // Shows the chosen option's text; a dropdown with a placeholder may have value -1 (no choice).
        public TMP_Text captionText;
        public Graphic placeholder;

        private List<OptionData> optionsValue = new List<OptionData>();
        private int valueField;
        private DropdownEvent onValueChangedValue = new DropdownEvent();
        [NonSerialized] private GameObject dropdownList;

        public List<OptionData> options
        {
            get { return optionsValue; }
            set
            {
                optionsValue = value;
                RefreshShownValue();
            }
        }

        public DropdownEvent onValueChanged
        {
            get { return onValueChangedValue; }
            set { onValueChangedValue = value; }
        }

        // Kept within the options (from -1 with a placeholder); onValueChanged fires on a change.
        public int value
        {
            get { return valueField; }
            set
            {
                if (optionsValue.Count == 0)
                {
                    return;
                }
                int min = placeholder != null ? -1 : 0;
                int clamped = Mathf.Clamp(value, min, optionsValue.Count - 1);
                if (clamped == valueField)
                {
                    return;
                }
                valueField = clamped;
                RefreshShownValue();
                onValueChangedValue.Invoke(valueField);
            }
        }

        public void ClearOptions()
        {
            optionsValue.Clear();
            valueField = 0;
            RefreshShownValue();
        }

        public void RefreshShownValue()
        {
            if (captionText != null)
            {
                captionText.text = valueField >= 0 && valueField < optionsValue.Count ? optionsValue[valueField].text : "";
            }
            if (placeholder != null)
            {
                placeholder.enabled = valueField < 0;
            }
        }

        public void Show()
        {
            if (!IsActive() || !IsInteractable() || dropdownList != null)
            {
                return;
            }
            // The list is built from scratch, with no "Template" child, blocker, canvas or scroll
            // view, all of which Unity's TMP_Dropdown uses; items sit one dropdown height apart,
            // and clicking outside the list does not close it.
            float itemHeight = ((RectTransform)transform).sizeDelta.y;
            dropdownList = new GameObject("Dropdown List");
            dropdownList.transform.SetParent(transform, false);
            GameObject template = new GameObject("Item");
            template.SetActive(false);
            template.transform.SetParent(dropdownList.transform, false);
            Toggle current = null;
            Toggle previous = null;
            for (int i = 0; i < optionsValue.Count; i++)
            {
                GameObject item = new GameObject("Item " + i + ": " + optionsValue[i].text);
                item.transform.SetParent(dropdownList.transform, false);
                ((RectTransform)item.transform).anchoredPosition = new Vector2(0f, -(i + 1) * itemHeight);
                Toggle toggle = item.AddComponent<Toggle>();
                toggle.SetIsOnWithoutNotify(i == valueField);
                int index = i;
                toggle.onValueChanged.AddListener(on => OnSelectItem(index));
                // Up and down go from option to option; no move leaves the open list.
                toggle.navigation = new Navigation { mode = Navigation.Mode.Explicit, selectOnUp = previous };
                if (previous != null)
                {
                    Navigation previousNavigation = previous.navigation;
                    previousNavigation.selectOnDown = toggle;
                    previous.navigation = previousNavigation;
                }
                previous = toggle;
                GameObject label = new GameObject("Item Label");
                label.transform.SetParent(item.transform, false);
                label.AddComponent<TextMeshProUGUI>().text = optionsValue[i].text;
                if (i == valueField)
                {
                    current = toggle;
                }
            }
            if (current != null)
            {
                current.Select();
            }
        }

        /// <summary>
        /// The list is destroyed at once, while Unity's dropdown fades it out and destroys it after
        /// a short delay.
        /// </summary>
        public void Hide()
        {
            if (dropdownList != null)
            {
                Destroy(dropdownList);
                dropdownList = null;
            }
        }

        private void OnSelectItem(int index)
        {
            value = index;
            Hide();
            Select();
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                Show();
            }
        }

        /// <summary>
        /// Unlike Unity's TMP_Dropdown, this stub has no cancel handler, so a cancel input does not
        /// close an open list.
        /// </summary>
        public virtual void OnSubmit(BaseEventData eventData)
        {
            Show();
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            Hide();
        }
    }
}
