using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// On each node of the floor map: a click goes to the node, hover or selection shows its info.
/// </summary>
public class MapNodeButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
{
    private MapNode mapNode;
    private NodeMap nodeMap;

    private void Awake()
    {
        // Button only calls onClick while interactable, so only reachable nodes can be chosen.
        GetComponent<Button>().onClick.AddListener(OnClick);
    }

    public void SetUp(MapNode mapNode, NodeMap nodeMap)
    {
        this.mapNode = mapNode;
        this.nodeMap = nodeMap;
    }

    /// <summary>
    /// Removes the node's icon once the node is hidden.
    /// </summary>
    public void DestroyImage()
    {
        Destroy(GetComponent<Image>());
    }

    private void OnClick()
    {
        nodeMap.SelectNode(mapNode);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        nodeMap.InfoDockHover(gameObject, mapNode, true);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        nodeMap.InfoDockHover(gameObject, mapNode, false);
    }

    public void OnSelect(BaseEventData eventData)
    {
        nodeMap.InfoDockHover(gameObject, mapNode, true);
    }

    public void OnDeselect(BaseEventData eventData)
    {
        nodeMap.InfoDockHover(gameObject, mapNode, false);
    }
}
