using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

namespace Host
{
    /// <summary>
    /// Draws the puzzle grid as text: # filled, x crossed, o marked, . empty; each row's clues at its
    /// right, then each column's clues (column: clues, top first); ? a clue under its veil.
    /// </summary>
    public static class GridView
    {
        public static string Draw(TableauUIManager tableau)
        {
            Main main = Object.FindFirstObjectByType<Main>();
            int width = main.GetDimensions().x;
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < tableau.casesList.Count; i++)
            {
                TilePicross tile = tableau.casesList[i];
                sb.Append(tile.block.activeSelf ? '#' : tile.cross.activeSelf ? 'x' : tile.mark.activeSelf ? 'o' : '.');
                if ((i + 1) % width == 0)
                {
                    sb.Append("  " + Clues(tableau, "indiceRowList", i / width) + '\n');
                }
            }
            for (int x = 0; x < width; x++)
            {
                sb.Append("col " + x + ": " + Clues(tableau, "indiceColList", x) + '\n');
            }
            return sb.ToString();
        }

        /// <summary>A line's clue numbers as shown, in their on-screen order; Indice's hide overlay covers one as "?".</summary>
        private static string Clues(TableauUIManager tableau, string listField, int index)
        {
            List<IndicesContainer> containers = (List<IndicesContainer>)SceneKit.Get(tableau, listField);
            if (index >= containers.Count)
            {
                return "";
            }
            return string.Join(" ", containers[index].GetComponentsInChildren<Indice>().Select(c => ((GameObject)SceneKit.Get(c, "hideGO")).activeSelf ? "?" : c.GetTextMeshProUGUI().text));
        }

        /// <summary>The tile at column x, row y of the grid on screen.</summary>
        public static GameObject Cell(int x, int y)
        {
            TableauUIManager tableau = Object.FindFirstObjectByType<TableauUIManager>();
            Main main = Object.FindFirstObjectByType<Main>();
            Vector2Int size = main == null ? Vector2Int.zero : main.GetDimensions();
            if (x < 0 || y < 0 || x >= size.x || y >= size.y)
            {
                throw new System.ArgumentException("no cell " + x + "," + y + " in the " + size.x + "x" + size.y + " grid");
            }
            return tableau.casesList[y * size.x + x].gameObject;
        }
    }
}
