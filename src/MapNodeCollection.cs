using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using UnityEngine.UI;

/// <summary>
/// A place or boss cell of the collection. Hover shows the node as Artifact and InventoryItem
/// show theirs: locked nodes show their unlock conditions, nodes never reached a "not found"
/// title, the others their name and description.
/// </summary>
public class MapNodeCollection : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField] private bool isBoss;
    [SerializeField] private GlobalStatsSO globalStats;
    [SerializeField] private LocalizedString ID_Place;
    [SerializeField] private LocalizedString ID_Boss;
    [SerializeField] private LocalizedString ID_NotFound;
    [SerializeField] private LocalizedString ID_NotUnlocked;

    private MapNodeSO mapNodeSO;
    private InfoDock infoDock;

    private void Awake()
    {
        infoDock = FindFirstObjectByType<InfoDock>();
    }

    public void SetMapNodeSO(MapNodeSO mapNodeSO)
    {
        this.mapNodeSO = mapNodeSO;
        GetComponent<Image>().sprite = mapNodeSO.icon;
        name = mapNodeSO.name;
    }

    public MapNodeSO GetMapNodeSO()
    {
        return mapNodeSO;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        string category = isBoss ? ID_Boss.GetLocalizedString() : ID_Place.GetLocalizedString();
        if (!mapNodeSO.CanUnlock(globalStats))
        {
            infoDock.ChangeTexts(gameObject, ID_NotUnlocked.GetLocalizedString(), mapNodeSO.GetConditionDescription(), "", category);
            return;
        }

        CountSOEntry entry = isBoss ? globalStats.GetBossCE_Entry(mapNodeSO) : globalStats.GetPlaceCE_Entry(mapNodeSO);
        if (entry != null && entry.count > 0)
        {
            // Puzzle places fill their description in a run; the menu uses the optional one.
            LocalizedString description = mapNodeSO.useOptionalMenuDescription ? mapNodeSO.optionalMenuDescription : mapNodeSO.description;
            infoDock.ChangeTexts(gameObject, mapNodeSO.nodeName.GetLocalizedString(), description.GetLocalizedString(), "", category);
        }
        else
        {
            infoDock.ChangeTexts(gameObject, ID_NotFound.GetLocalizedString(), "", "", category);
        }

        // The first hover clears the "new" flag and refreshes the collection badge.
        if (entry != null && entry.isNewInCollection)
        {
            entry.isNewInCollection = false;
            FindFirstObjectByType<CollectionSelector>().CheckNewCollection();
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (infoDock.GetCurrentShowGameObject() == gameObject)
        {
            infoDock.ChangeTexts(null, "", "", "", "", new Color(), new Color());
        }
    }
}
