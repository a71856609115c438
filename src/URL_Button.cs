/*
 * Opens the web address set in the inspector when OpenURL is called.
 */
using PrimeTween;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

public class URL_Button : MonoBehaviour
{
    [SerializeField] private string webURL;


    public void OpenURL(){
        Application.OpenURL(webURL);
    }
}
