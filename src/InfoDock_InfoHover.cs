/*
 * Shows localized name, type and description text in the scene's InfoDock while the pointer is
 * over this object, and clears the dock when the pointer leaves.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization;

public class InfoDock_InfoHover : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    InfoDock infoDock;
    [SerializeField] private LocalizedString name;
    [SerializeField] private LocalizedString description;
    [SerializeField] private LocalizedString type;
    [SerializeField] private Color nameColor;
    [SerializeField] private Color typeColor;
    void Awake()
    {
        infoDock = FindFirstObjectByType<InfoDock>();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // Unset localized strings become empty text instead of being fetched.
        string type = this.type != null ? this.type.GetLocalizedString() : "";
        string name = this.name != null ? this.name.GetLocalizedString() : "";
        string description = this.description != null ? this.description.GetLocalizedString() : "";

        infoDock.ChangeTexts(gameObject, name, description, "", type, nameColor, typeColor);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        // Clears the dock only if it still shows this object, so moving straight onto another
        // hover element keeps that element's text.
        if(infoDock.GetCurrentShowGameObject() == gameObject)
            infoDock.ChangeTexts(null, "", "", "", "");
    }
}
