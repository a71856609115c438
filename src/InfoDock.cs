/*
 * Reveals a name, description and rarity for the GameObject last passed to ChangeTexts, growing
 * each string over textWritingDuration seconds. ChangeTexts stores the targets and a start time
 * only when the shown object changes by reference, and Update derives the visible length each
 * frame. Once that object is gone, Update clears everything through ChangeTexts with null. During
 * the reveal, markup tags are stripped from description and rarity, so they only take effect once
 * the full strings are set.
 */
using TMPro;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.UI;

public class InfoDock : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI nameText;
    [SerializeField] private TextMeshProUGUI descriptionText;
    [SerializeField] private TextMeshProUGUI countText;
    [SerializeField] private TextMeshProUGUI rarityText;
    [SerializeField] private float textWritingDuration = 1f;
    [SerializeField] private Color baseNameColor;
    [SerializeField] private Color baseRarityColor;

    private string targetNameText = "";
    private string targetDescriptionText = "";
    private string targetRarityText = "";
    private float startTime;
    private GameObject currentShowGameObject;

    void Start()
    {
        nameText.text = "";
        descriptionText.text = "";
    }

    void Update()
    {
        if (Time.time < startTime + textWritingDuration)
        {
            string targetDescriptionTextWithoutFeature = TextWithoutTextMeshProFeature(targetDescriptionText);
            string targetRarityTextWithoutFeature = TextWithoutTextMeshProFeature(targetRarityText);

            // The kept length is Length times elapsed over duration: with a duration of 1, 0.5
            // seconds elapsed and a 20-character name, 20 / (1 / 0.5) gives 10.
            nameText.text = targetNameText.Truncate((int)(targetNameText.Length / (textWritingDuration / (Time.time - startTime))), "...");
            descriptionText.text = targetDescriptionTextWithoutFeature.Truncate((int)(targetDescriptionTextWithoutFeature.Length / (textWritingDuration / (Time.time - startTime))), "...");
            rarityText.text = targetRarityTextWithoutFeature.Truncate((int)(targetRarityTextWithoutFeature.Length / (textWritingDuration / (Time.time - startTime))), "...");
        }
        else
        {
            nameText.text = targetNameText;
            descriptionText.text = targetDescriptionText;
            rarityText.text = targetRarityText;
        }

        // A destroyed or cleared object compares equal to null here, so the dock empties itself;
        // the check on empty targets skips the call once it has been cleared.
        if (currentShowGameObject == null)
        {
            if (targetNameText != "" || targetDescriptionText != "")
            {
                ChangeTexts(null, "", "", "", "");
            }
        }
    }

    /// <summary>
    /// Drops every span from a '&lt;' up to the next '&gt;', so "a&lt;b&gt;c&lt;/b&gt;" becomes
    /// "ac"; a '&lt;' with no closing '&gt;' drops the rest of the string.
    /// </summary>
    private string TextWithoutTextMeshProFeature(string preText)
    {
        string newText = "";
        bool isFeatureHere = false;
        for (int i = 0; i < preText.Length; i++)
        {
            char currentChar = preText[i];
            if (!isFeatureHere && currentChar != '<')
            {
                newText += currentChar.ToString();
            }
            else if (isFeatureHere && currentChar == '>')
            {
                isFeatureHere = false;
            }
            else if (currentChar == '<')
            {
                isFeatureHere = true;
            }
        }

        return newText;
    }

    public void ChangeTexts(GameObject go, string name, string description, string countString = "", string rarityString = "", Color nameColor = default, Color rarityColor = default)
    {
        // Compared by reference: a destroyed object equals null, which would skip the reset.
        if (!ReferenceEquals(go, currentShowGameObject))
        {
            // A default Color, transparent black, falls back to the serialized base colour, so
            // that exact colour cannot be passed explicitly.
            if (nameColor == default)
            {
                nameText.color = baseNameColor;
            }
            else
            {
                nameText.color = nameColor;
            }
            
            if (rarityColor == default)
            {
                rarityText.color = baseRarityColor;
            }
            else
            {
                rarityText.color = rarityColor;
            }
            
            targetDescriptionText = description;
            targetNameText = name;
            targetRarityText = rarityString;
            // Restarting the clock makes Update reveal the new strings from nothing, while the
            // count text is set at once, without a reveal.
            startTime = Time.time;
            countText.text = countString;
        }

        currentShowGameObject = go;
    }

    public GameObject GetCurrentShowGameObject()
    {
        return currentShowGameObject;
    }
}
