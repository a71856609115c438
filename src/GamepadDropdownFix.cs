using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using System.Collections;

/// <summary>
/// Lets a gamepad confirm or cancel an open TMP_Dropdown list with the Submit and Cancel actions of
/// the first PlayerInput found.
/// </summary>
[RequireComponent(typeof(TMP_Dropdown))]
public class GamepadDropdownFix : MonoBehaviour
{
    TMP_Dropdown dropdown;
    private PlayerInput playerInput;
    private bool dropdownJustOpened; // To track when it opens
    private float openTimer;         // Timer for delay
    [SerializeField] private Selectable autoSelectableAfterToggle;
    private Toggle lastSelectedOption;

    void Awake()
    {
        dropdown = GetComponent<TMP_Dropdown>();
        playerInput = FindAnyObjectByType<PlayerInput>();
    }

    void Update()
    {
        // Find the Dropdown List if it exists (even if inactive)
        Transform dropdownList = dropdown.transform.Find("Dropdown List");

        // Detect if it just opened
        if (dropdownList != null && !dropdownJustOpened)
        {
            dropdownJustOpened = true;
            openTimer = 0f;
        }
        
        // ONLY RUN IF DROP-DOWN OPENED
        if(dropdownList != null)
        {
            // Wait for animation or gamepad delay
            openTimer += Time.unscaledDeltaTime;
            // For 0.2 s of unscaled time after opening, input is ignored, so the press that opened
            // the list does not also act on it.
            if (openTimer < 0.2f)
                return;

            GameObject selected = EventSystem.current.currentSelectedGameObject;
            if (selected == null)
                return;

            // Check if we are hovering an option
            Toggle toggle = selected.GetComponent<Toggle>();

            // If Enter is pressed, set dropdown value like mouse click
            if (playerInput.actions["Submit"].triggered && lastSelectedOption != null)
            {
                // lastSelectedOption is the toggle stored on the previous update. The -1 assumes
                // one child comes before the first option; for example, sibling index 2 maps to
                // option 1.
                int optionIndex = lastSelectedOption.transform.GetSiblingIndex() -1;
                if (dropdown.value != optionIndex)
                {
                    dropdown.value = optionIndex;
                    dropdown.onValueChanged.Invoke(optionIndex); // Update value for non-default callbacks
                    CloseDropdown(false);
                    // After a real change, focus goes to autoSelectableAfterToggle instead of back
                    // to the dropdown.
                    StartCoroutine(SelectAutoSelectCoroutine());
                }
                else
                    CloseDropdown();
                
                
            }


            // Close with Cancel
            if (playerInput.actions["Cancel"].triggered)
            {
                CloseDropdown();
            }
            lastSelectedOption = toggle; // Store last selected toggle
            return;
        }
        // Reset once the list is gone, so the next opening restarts the timer.
        dropdownJustOpened = false;
    }

    IEnumerator SelectAutoSelectCoroutine()
    {
        yield return new WaitForEndOfFrame();
        if(autoSelectableAfterToggle != null)
            FindFirstObjectByType<SelectIfController>().Select(autoSelectableAfterToggle);
    }

    void CloseDropdown(bool selectDropdown = true)
    {
        if(selectDropdown)
            EventSystem.current.SetSelectedGameObject(dropdown.gameObject);
        dropdown.Hide();
        dropdownJustOpened = false;
    }
}
