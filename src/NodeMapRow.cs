/*
 * Builds one row of map nodes where node i sits at (i, heightPos); longueur 3 gives x values 0, 1
 * and 2.
 */
using System.Collections.Generic;
using UnityEngine;

public class NodeMapRow
{
    public List<MapNode> row = new List<MapNode>();

    public NodeMapRow(int longueur, int heightPos)
    {
        row = new List<MapNode>();

        for(int i = 0; i < longueur; i++)
        {
            row.Add(new MapNode(new Vector2Int(i, heightPos)));
        }
    }
}
