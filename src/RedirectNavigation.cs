/*
 * While the gamepad scheme is active, forwards selection from this object to another Selectable
 * through SelectIfController. This happens when the object is selected and on any frame it is
 * still the selected object.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class RedirectNavigation : MonoBehaviour, ISelectHandler
{
    [SerializeField] private Selectable redirectSelectable;
    SelectIfController selectIfController;

    private void Awake()
    {
        selectIfController = FindFirstObjectByType<SelectIfController>();
    }
    public void SetRedirectSelectable(Selectable selectable)
    {
        redirectSelectable = selectable;
    }


    public void Redirect()
    {
        if (ManageOnlyController.IsControllerActive() && redirectSelectable != null)
        {
            selectIfController.Select(redirectSelectable);
        }
    }

    public void OnSelect(BaseEventData eventData)
    {
        Redirect();
    }

    private void Update()
    {
        // This also catches a selection made before controller mode was switched on, when OnSelect
        // did not redirect.
        if (ManageOnlyController.IsControllerActive() && EventSystem.current.currentSelectedGameObject == gameObject)
        {
            Redirect();
        }
    }
}
