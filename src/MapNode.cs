/*
 * A map cell holding its grid position, a data asset, a scene object and links to following nodes;
 * SetIcon copies the asset's icon onto the scene object's UI Image.
 */
using UnityEngine;
using System.Collections.Generic;

public class MapNode
{
    public bool keep = false;

    public MapNodeSO mapNodeSO;
    public GameObject physicNode;
    public List<MapNode> nextNodes = new List<MapNode>();

    public Vector2Int mapPos = Vector2Int.zero;

    public MapNode(Vector2Int pos)
    {
        mapPos = pos;
    }

    public void SetIcon()
    {
        // Both references must be assigned first; otherwise an error is logged and the sprite is
        // left unchanged.
        if(mapNodeSO == null || physicNode == null)
        {
            Debug.LogError("Map Node Icon : No MNSO (" + mapNodeSO + ") or Physic Node (" + physicNode + ")");
            return;
        }

        physicNode.GetComponent<UnityEngine.UI.Image>().sprite = mapNodeSO.icon;
    }
}
