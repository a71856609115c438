/*
 * Shows the current local date and time, refreshed every frame.
 */
using System;
using TMPro;
using UnityEngine;

public class HourDock : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI hourText;

    private void Update()
    {
        hourText.text = DateTime.Now.ToString();
    }
}
