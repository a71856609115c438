/*
 * Shows an icon and a running count as "Nx"; AddCount accumulates, so adding 2 then 3 displays
 * "5x".
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PuzzleCompletedPartDefeatStats : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI countText;
    [SerializeField] private Image icon;

    private int count;

    public void SetMNSO(MapNodeSO mapNodeSO)
    {
        icon.sprite = mapNodeSO.icon;
    }

    public void AddCount(int amount)
    {
        count += amount;

        countText.text = count + "x";
    }
}
