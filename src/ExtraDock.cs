/*
 * Types out a name and a description. ChangeTexts stores the target texts and restarts the clock.
 * Update shows a growing prefix of each until textWritingDuration has passed, then the full texts.
 */
using TMPro;
using Unity.VisualScripting;
using UnityEngine;

public class ExtraDock : MonoBehaviour
{
    [SerializeField]
    private float textWritingDuration = 1f;

    [SerializeField]
    private TextMeshProUGUI nameText;
    [SerializeField]
    private TextMeshProUGUI descriptionText;

    private string targetNameText = "";
    private string targetDescriptionText = "";

    private float startTime;

    private void Start()
    {
        nameText.text = "";
        descriptionText.text = "";
    }

    private void Update()
    {
        if(Time.time < startTime + textWritingDuration)
        {
            // Visible length is Length × elapsed / duration, so 20 characters halfway through a 1
            // second write show 10.
            nameText.text = StringUtility.Truncate(targetNameText, (int)(targetNameText.Length / (textWritingDuration / (Time.time - startTime))), "...");
            descriptionText.text = StringUtility.Truncate(targetDescriptionText, (int)(targetDescriptionText.Length / (textWritingDuration / (Time.time - startTime))), "...");
        }
        else
        {
            nameText.text = targetNameText;
            descriptionText.text = targetDescriptionText;
        }
    }

    public void ChangeTexts(string name, string description)
    {
        targetDescriptionText = description;
        targetNameText = name;

        startTime = Time.time;
    }
}
