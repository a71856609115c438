using System.Text;
using UnityEngine;

namespace Host
{
    /// <summary>Draws the puzzle grid as text: # filled, x crossed, o marked, . empty.</summary>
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
                    sb.Append('\n');
                }
            }
            return sb.ToString();
        }

        /// <summary>The tile at column x, row y of the grid on screen.</summary>
        public static GameObject Cell(int x, int y)
        {
            TableauUIManager tableau = Object.FindFirstObjectByType<TableauUIManager>();
            Main main = Object.FindFirstObjectByType<Main>();
            return tableau.casesList[y * main.GetDimensions().x + x].gameObject;
        }
    }
}
