/*
 * Fills a text field with the application version, prefixed by a localized demo label and a space
 * in demo builds.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Localization;

public class VersionText : MonoBehaviour
{
    [SerializeField] private LocalizedString ID_Demo;

    [SerializeField] private TextMeshProUGUI text;
    private void Awake()
    {
        text.text = "";
        if(BuildInfo.IsDemo == true){
            text.text = ID_Demo.GetLocalizedString() + " ";
        }
        text.text += Application.version;
    }
}
