/*
 * Builds a DropdownSample by hand from two dropdowns, a text and a button. The button is wired to
 * the sample's OnButtonClick, and pointer clicks drive it to check the text it writes.
 */
using Host;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class UITests : EngineTest
{
    private static TMP_Dropdown Dropdown(string name, Transform parent, params string[] options)
    {
        TMP_Dropdown dropdown = SceneKit.Obj<TMP_Dropdown>(name, parent);
        // Options are appended, so their indexes follow the order given.
        foreach (string option in options)
        {
            dropdown.options.Add(new TMP_Dropdown.OptionData(option));
        }
        return dropdown;
    }

    [Fact]
    public void ClickedSampleButtonShowsBothDropdownValuesOrTheError()
    {
        SceneKit.Obj<EventSystem>("EventSystem", null);
        DropdownSample sample = SceneKit.Obj<DropdownSample>("Sample", null);
        TextMeshProUGUI text = SceneKit.Text("Text", sample.transform);
        TMP_Dropdown plain = Dropdown("Plain", sample.transform, "a", "b", "c");
        TMP_Dropdown withPlaceholder = Dropdown("WithPlaceholder", sample.transform, "x", "y");
        withPlaceholder.placeholder = SceneKit.Obj<Image>("Placeholder", withPlaceholder.transform);
        // With a placeholder set, value -1 means no selection, which is why the first click below
        // writes the error text.
        withPlaceholder.value = -1;
        plain.value = 2;
        // The sample's fields are set by name, after the dropdowns are configured.
        SceneKit.Set(sample, "text", text);
        SceneKit.Set(sample, "dropdownWithoutPlaceholder", plain);
        SceneKit.Set(sample, "dropdownWithPlaceholder", withPlaceholder);
        Button button = SceneKit.Obj<Button>("Button", sample.transform);
        // A persistent listener calls OnButtonClick on sample by name when the button is clicked.
        button.onClick.AddPersistentListener(sample, "OnButtonClick");
        Engine.Step();

        PointerInput.Click(button.gameObject);
        Assert.Equal("Error: Please make a selection", text.text);

        PointerInput.Click(withPlaceholder.gameObject);
        // Clicking the dropdown opens its list, and the second toggle is option y, index 1.
        PointerInput.Click(withPlaceholder.GetComponentsInChildren<Toggle>()[1].gameObject);
        PointerInput.Click(button.gameObject);
        // The text shows the plain dropdown's 2, then the placeholder dropdown's 1.
        Assert.Equal("Selected values:\n2 - 1", text.text);
    }
}
