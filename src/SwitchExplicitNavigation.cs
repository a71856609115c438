/*
 * Swaps a selectable's explicit navigation to a preset chosen by index and tells the dock to
 * relink.
 */
using UnityEngine;
using UnityEngine.UI;

public class SwitchExplicitNavigation : MonoBehaviour
{
    [SerializeField] private Selectable selectable;
    [SerializeField] private SelectableDock selectableDock;
    [SerializeField] private Navigation[] navigationArray;

    private int currentNavigationIndex;

    public void SetNavigationIndex(int index)
    {
        // Indices past the array end are ignored, e.g. 3 with three presets.
        if(navigationArray.Length > index)
        {
            selectable.navigation = navigationArray[index];

            if(selectableDock != null)
            {
                selectableDock.SetSelectableLink(true);
            }
        }
    }
}
